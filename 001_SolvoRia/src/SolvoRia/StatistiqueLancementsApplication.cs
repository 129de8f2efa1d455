/*
 * Tracks application launches as a decaying score. RecordLaunch passes the stored snapshot to a
 * shared HalfLifeDecay, and ComputeEstimate asks the same object for the value decayed by elapsed
 * time.
 */
using System;
using ZaldaVik.Stats;

namespace SolvoRia
{
    [Serializable]
    public sealed class StatistiqueLancementsApplication
    {
        public StatisticSnapshot stat = new(ms);

        internal StatistiqueLancementsApplication()
        {
        }

        static HalfLifeDecay ms = new(6.048E+12, 3, 0.5);
        internal void RecordLaunch()
        {
            ms.DecayByFactor(stat);
        }

        internal double ComputeEstimate()
        {
            return ms.DecayByElapsedTime(stat);
        }
    }

}
