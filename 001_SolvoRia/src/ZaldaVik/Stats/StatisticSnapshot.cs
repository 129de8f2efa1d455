/*
 * Serializable pair of a score and a timestamp; a new snapshot starts at the decay's floor value
 * and is stamped with the current local time in ticks.
 */
using System;

namespace ZaldaVik.Stats
{
    [Serializable]
    public sealed class StatisticSnapshot
    {
        public double Score;
        public long Timestamp;

        public StatisticSnapshot(HalfLifeDecay points_et_DDT)
        {
            Score = points_et_DDT.FloorValue;
            Timestamp = DateTime.Now.Ticks;
        }
    }
}
