/*
 * Small holder types: Optional pairs a value with a set flag, StructKeyedPair hands its factory to
 * the base, and two lists fix an element type.
 */
using System.Collections.Generic;

sealed class Optional<T0>
{
	internal readonly bool IsSet;
	internal readonly T0 Value;

	internal Optional(bool isSet, T0 value)
	{
		IsSet = isSet;
		Value = value;
	}
}
sealed class StructKeyedPair<T0, T1> : StructKeyedBase<T0, T1> where T0 : struct
{
	internal StructKeyedPair(
		  StructKeyedBase<T0, T1>.ValueFactory factory
		) : base(factory)
	{
	}
}
sealed class FdList : List<ITreeNode>
{
}
sealed class BindingList : List<ITreeContainer>
{
}
