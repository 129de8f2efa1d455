/*
 * Typed wrapper over IndexBase that requires a comparable element type; its constructors and both
 * factory methods only pass the name, optional byte limit and flag to the base.
 */
using System;

internal sealed class SortedIndex<T0> : IndexBase<T0> where T0 : IComparable<T0>
{
	public SortedIndex(string name, byte limit, bool option) : base(name, limit, option)
	{
	}

	public SortedIndex(string name, bool option) : base(name, option)
	{
	}

	public static SortedIndex<T0> Create(string name, bool option)
	{
		return new SortedIndex<T0>(name, option);
	}

	public static SortedIndex<T0> CreateWithLimit(string name, byte limit, bool option)
	{
		return new SortedIndex<T0>(name, limit, option);
	}
}
