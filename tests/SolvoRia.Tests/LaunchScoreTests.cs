using System;
using SolvoRia;
using Xunit;

public class LaunchScoreTests
{
    [Fact]
    public void NewEntryStartsAtTheFloorAndOneLaunchRaisesIt()
    {
        var stats = new StatistiqueLancementsApplication();
        Assert.Equal(0.5, stats.ComputeEstimate(), 6);
        stats.RecordLaunch();
        Assert.Equal(1 - 0.5 * Math.Pow(2, -1d / 3), stats.ComputeEstimate(), 6);
    }
}
