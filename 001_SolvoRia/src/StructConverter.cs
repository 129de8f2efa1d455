/// <summary>
/// Declares a conversion delegate restricted to value types on both sides.
/// </summary>
internal delegate T1 StructConverter<T0, T1>(T0 input)
	where T0 : struct
	where T1 : struct;
