/// <summary>
/// Masks a byte array in place, XOR-ing each byte with a header-seeded linear congruential stream,
/// a header byte and the previous input byte, then returns that same array.
/// </summary>
internal static class ByteMixer
{
	public static byte[] ApplyStreamMask(byte[] header, byte[] data)
	{
		byte seedByte = header[1];
		int length = data.Length;
		// For 5 bytes and header[1] = 2 this gives (5 + 11) ^ (2 + 7) = 16 ^ 9 = 25.
		byte previous = (byte)((length + 11) ^ (seedByte + 7));
		uint state = (header[0] | ((uint)header[2] << 8)) + ((uint)previous << 3);
		ushort bits = 0;
		for (int i = 0; i < length; i++)
		{
			if ((i & 1) == 0)
			{
				state = state * 214013u + 2531011u;
				bits = (ushort)(state >> 16);
			}
			byte maskByte = (byte)bits;
			bits >>= 8;
			byte original = data[i];
			data[i] = (byte)(original ^ seedByte ^ (previous + 3) ^ maskByte);
			previous = original;
		}
		return data;
	}
}
