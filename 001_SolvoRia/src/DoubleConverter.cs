/*
 * Converts a double to its eight bytes and back with BitConverter, in the machine's byte order.
 */
using System;

sealed class DoubleConverter<T0> : IByteCodec<double>
{
	public byte[] Serialize(double elt)
	{
		return BitConverter.GetBytes(elt);
	}
	public double Deserialize(byte[] MonTab, int départTab, int tailleTab)
	{
		return BitConverter.ToDouble(MonTab, départTab);
	}
}
