/*
 * Covers three small pieces of list behaviour: case-insensitive and wildcard name matching, the
 * launch score and its decay over time, and reading a .url shortcut as an INI file with
 * case-insensitive section and key names.
 */
using System;
using System.IO;
using SolvoRia;
using Xunit;

public class ListRulesTests
{
    [Fact]
    public void FilterMatchesTextAndWildcardsWithoutCase()
    {
        Assert.True(Matcher.ContainsIgnoreCase("Bloc-notes", "NOTE"));
        Assert.False(Matcher.ContainsIgnoreCase("Bloc-notes", "paint"));
        Assert.True(Matcher.MatchesWildcard("Lawyer", "l?w*"));
        Assert.True(Matcher.MatchesWildcard("Calculatrice", "*cul*"));
        // Wildcard matching covers the whole text. A pattern without a trailing * fails on a
        // longer name, and a longer pattern fails on a shorter one.
        Assert.False(Matcher.MatchesWildcard("Lawyer", "Law"));
        Assert.False(Matcher.MatchesWildcard("Law", "Lawyer"));
    }

    [Fact]
    public void LaunchScoreStartsAtTheFloorAndRisesWithALaunch()
    {
        var stats = new StatistiqueLancementsApplication();
        // A new statistic estimates 0.5, and one launch lifts the estimate to 1 - 0.5 * 2^(-1/3),
        // about 0.603.
        Assert.Equal(0.5, stats.ComputeEstimate(), 6);
        stats.RecordLaunch();
        Assert.Equal(1 - 0.5 * Math.Pow(2, -1d / 3), stats.ComputeEstimate(), 6);
    }

    [Fact]
    public void LaunchScoreDecaysOnceForTheTimeThatPassed()
    {
        var stats = new StatistiqueLancementsApplication();
        stats.stat.Score = 1;
        stats.stat.Timestamp = DateTime.Now.AddDays(-7).Ticks;
        // A score of 1 last touched seven days ago estimates 0.5. The second call gives the same
        // value, so the decay is not applied a second time.
        Assert.Equal(0.5, stats.ComputeEstimate(), 4);
        Assert.Equal(0.5, stats.ComputeEstimate(), 4);
    }

    [Fact]
    public void UrlFileIsReadAsIniWithoutCase()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "[InternetShortcut]\nURL=http://localhost/\nIconIndex=3\n");
            var ini = new IniFile(path);
            Assert.Equal("http://localhost/", ini.GetValue("internetshortcut", "url"));
            Assert.Equal("3", ini.GetValue("InternetShortcut", "IconIndex"));
            Assert.Null(ini.GetValue("InternetShortcut", "IconFile"));
        }
        finally
        {
            File.Delete(path);
        }
        // Once the file is deleted, the constructor throws FileNotFoundException.
        Assert.Throws<FileNotFoundException>(() => new IniFile(path));
    }
}
