/*
 * Decays a snapshot's score by wall-clock time with a half-life, then optionally pulls it toward 1
 * by a fixed factor or a step-based one, clamped to a floor. Every public method first runs the
 * time decay, which rewrites both the snapshot's score and its timestamp.
 */
using System;

using ZaldaVik.Stats;

public sealed class HalfLifeDecay
{
	public readonly double HalfLifeTicks;
	public readonly double StepSize;
	public readonly double FloorValue;
	private readonly double stepFactor;

	public HalfLifeDecay(double halfLifeTicks, double stepSize, double floorValue)
	{
		HalfLifeTicks = halfLifeTicks;
		StepSize = stepSize;
		FloorValue = floorValue;
		// A step size of 2 gives 1 / 2^(1/2) ≈ 0.707.
		stepFactor = 1d / Math.Pow(2d, 1d / stepSize);
	}

	public double DecayByElapsedTime(StatisticSnapshot snapshot)
	{
		DateTime now = DateTime.Now;
		// Timestamp is subtracted as a tick count, so it must share the basis of
		// DateTime.Now.Ticks; a score of 8 after two half-lives becomes 2.
		double elapsed = (double)now.Ticks - (double)snapshot.Timestamp;
		// The score halves once per HalfLifeTicks of elapsed time and is written back into the
		// snapshot, stamped with the time it was decayed to.
		snapshot.Score = snapshot.Score / Math.Pow(2d, elapsed / HalfLifeTicks);
		snapshot.Timestamp = now.Ticks;
		return snapshot.Score;
	}

	public double DecayByTime(StatisticSnapshot snapshot)
	{
		return DecayByElapsedTime(snapshot);
	}

	public double DecayByFactor(StatisticSnapshot snapshot)
	{
		// Shrinks the gap to 1: a time-decayed 0.5 with a factor of 0.707 becomes 1 − 0.5 × 0.707
		// ≈ 0.646.
		snapshot.Score = 1d - (1d - DecayByElapsedTime(snapshot)) * stepFactor;
		return snapshot.Score;
	}

	public double DecayWithClamp(StatisticSnapshot snapshot, double steps)
	{
		// With steps equal to StepSize the gap halves, so 0.2 becomes 1 − 0.8 / 2 = 0.6, and a
		// result below FloorValue is raised to it.
		snapshot.Score = 1d - (1d - DecayByElapsedTime(snapshot)) / Math.Pow(2d, steps / StepSize);
		if (snapshot.Score < FloorValue)
		{
			snapshot.Score = FloorValue;
		}
		return snapshot.Score;
	}
}
