namespace SolvoRia
{
    /// <summary>
    /// An entry of the recent apps, with its launch statistics.
    /// </summary>
    internal sealed class RecentApp : LaunchEntry
    {
        internal readonly StatistiqueLancementsApplication Statistics;

        internal RecentApp(StatistiqueLancementsApplication statistics, string path, string text) : base(path, text)
        {
            Statistics = statistics;
        }
    }
}
