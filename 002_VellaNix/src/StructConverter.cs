/// <summary>
/// Delegate that converts one value type into another.
/// </summary>
internal delegate T1 StructConverter<T0, T1>(T0 p0) where T0 : struct where T1 : struct;
