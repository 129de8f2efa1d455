/*
 * Turns a decimal into 16 bytes and back. decimal.GetBits gives four ints, and each is written in
 * order as four little-endian bytes. Deserialize reads the four ints back starting at départTab
 * and rebuilds the value from them.
 */
using System;

sealed class DecimalConverter<T0> : IByteCodec<decimal>
{
	public byte[] Serialize(decimal elt)
	{
		var MonTabByte = new byte[16];
		var MonTabInt = decimal.GetBits(elt);
		int décomp = 0;
		foreach (var e in MonTabInt)
		{
			var MonTabByte2 = ByteConverter.GetBytesInt32(e, false);
			Buffer.BlockCopy(MonTabByte2, 0, MonTabByte, décomp, 4);
			décomp += 4;
		}
		return MonTabByte;
	}
	public decimal Deserialize(byte[] MonTab, int départTab, int tailleTab)
	{
		var MonTabInt = new int[4];
		MonTabInt[0] = ByteConverter.ReadInt32(MonTab, départTab);
		départTab += 4;
		MonTabInt[1] = ByteConverter.ReadInt32(MonTab, départTab);
		départTab += 4;
		MonTabInt[2] = ByteConverter.ReadInt32(MonTab, départTab);
		départTab += 4;
		MonTabInt[3] = ByteConverter.ReadInt32(MonTab, départTab);
		départTab += 4;
		// The decimal constructor throws when the fourth int does not hold a valid sign and scale.
		return new decimal(MonTabInt);
	}
}
