/*
 * Wraps functions of one, two, three or an array of arguments so that a repeated argument set
 * returns the stored result instead of calling the source again. Each call creates a fresh
 * dictionary captured by the returned delegate, so caching is per wrapper and not shared between
 * wrappers. Arguments are folded into a key type whose equality decides hits, and a result is
 * stored only after the source returns, so an exception leaves nothing cached.
 */
using System;
using System.Collections.Generic;

internal static class Memoize
{
	internal static Func<A, R> MemoizeUnary<A, R>(this Func<A, R> source)
	{
		Func<A, R> memoized = null;
		// For a reference type A, a null argument makes the dictionary lookup throw
		// ArgumentNullException.
		Dictionary<A, R> cache = new Dictionary<A, R>();
		lock (cache)
		{
			if (memoized == null)
			{
				memoized = argument =>
				{
					R result;
					if (cache.TryGetValue(argument, out result))
						return result;
					result = source(argument);
					cache.Add(argument, result);
					return result;
				};
			}
			return memoized;
		}
	}

	internal static Func<A1, A2, R> MemoizeBinary<A1, A2, R>(this Func<A1, A2, R> source)
	{
		Func<A1, A2, R> memoized = null;
		Dictionary<Pair<A1, A2>, R> cache = new Dictionary<Pair<A1, A2>, R>();
		lock (cache)
		{
			if (memoized == null)
			{
				memoized = (first, second) =>
				{
					// Two calls share one entry only when their Pair keys compare equal.
					Pair<A1, A2> key = new Pair<A1, A2>(first, second);
					R result;
					if (cache.TryGetValue(key, out result))
						return result;
					result = source(first, second);
					cache.Add(key, result);
					return result;
				};
			}
			return memoized;
		}
	}

	internal static Func<A1, A2, A3, R> MemoizeTernary<A1, A2, A3, R>(this Func<A1, A2, A3, R> source)
	{
		Func<A1, A2, A3, R> memoized = null;
		Dictionary<MemoTripleKey<A1, A2, A3>, R> cache = new Dictionary<MemoTripleKey<A1, A2, A3>, R>();
		lock (cache)
		{
			if (memoized == null)
			{
				memoized = (first, second, third) =>
				{
					MemoTripleKey<A1, A2, A3> key = new MemoTripleKey<A1, A2, A3>(first, second, third);
					R result;
					if (cache.TryGetValue(key, out result))
						return result;
					result = source(first, second, third);
					cache.Add(key, result);
					return result;
				};
			}
			return memoized;
		}
	}

	internal static Func<ObjectList, R> MemoizeKeyed<R>(this Func<ObjectList, R> source)
	{
		Func<ObjectList, R> memoized = null;
		Dictionary<ObjectList, R> cache = new Dictionary<ObjectList, R>();
		lock (cache)
		{
			if (memoized == null)
			{
				memoized = list =>
				{
					// The key wraps the incoming list as the single element of a new ObjectList,
					// while the source still receives the original list.
					ObjectList key = new ObjectList(new object[] { list });
					R result;
					if (cache.TryGetValue(key, out result))
						return result;
					result = source(list);
					cache.Add(key, result);
					return result;
				};
			}
			return memoized;
		}
	}

	internal static Func<object[], R> MemoizeArray<R>(this Func<object[], R> source)
	{
		Func<object[], R> memoized = null;
		Dictionary<ObjectList, R> cache = new Dictionary<ObjectList, R>();
		lock (cache)
		{
			if (memoized == null)
			{
				memoized = arguments =>
				{
					// The key is built from the argument array that is also passed to the source.
					ObjectList key = new ObjectList(arguments);
					R result;
					if (cache.TryGetValue(key, out result))
						return result;
					result = source(arguments);
					cache.Add(key, result);
					return result;
				};
			}
			return memoized;
		}
	}
}
