/*
 * Runs a delegate at most once per guard: the first call to switch state from 0 to 1 runs it, and
 * every later call does nothing or returns default. Because this is a struct, each copy has its
 * own state.
 */
using System;
using System.Threading;

internal struct OnceGuard
{
	internal void RunOnce(Action action)
	{
		int previous = Interlocked.CompareExchange(ref this.state, 1, 0);
		if (previous == 0)
		{
			action();
		}
	}

	internal T TryRunOnce<T>(Func<T> func)
	{
		int previous = Interlocked.CompareExchange(ref this.state, 1, 0);
		if (previous == 0)
		{
			return func();
		}
		return default(T);
	}

	private int state;

	internal sealed class Box<T0> where T0 : struct
	{
		internal Box()
		{
		}

		internal Box(T0 value)
		{
			this.Value = value;
		}

		internal T0 Value;
	}
}
