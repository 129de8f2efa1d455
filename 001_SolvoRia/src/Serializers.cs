/// <summary>
/// Four codecs turn long, short, uint and string values into bytes and back through ByteConverter
/// and UTF-8 helpers. The integer codecs read a fixed width from the offset and ignore count; the
/// string codec copies exactly count bytes before decoding them.
/// </summary>
internal sealed class Int64Serializer<T> : IByteCodec<long>
{
	public byte[] Serialize(long value)
	{
		return ByteConverter.GetBytesInt64(value, false);
	}

	public long Deserialize(byte[] bytes, int offset, int count)
	{
		return ByteConverter.ReadInt64(bytes, offset);
	}
}

internal sealed class Int16Serializer<T> : IByteCodec<short>
{
	public byte[] Serialize(short value)
	{
		return ByteConverter.GetBytesInt16(value, false);
	}

	public short Deserialize(byte[] bytes, int offset, int count)
	{
		return ByteConverter.ReadInt16(bytes, offset);
	}
}

internal sealed class UInt32Serializer<T> : IByteCodec<uint>
{
	public byte[] Serialize(uint value)
	{
		// The cast keeps the bits: 4294967295 is written as -1 and read back as 4294967295.
		return ByteConverter.GetBytesInt32((int)value, false);
	}

	public uint Deserialize(byte[] bytes, int offset, int count)
	{
		return (uint)ByteConverter.ReadInt32(bytes, offset);
	}
}

internal sealed class StringSerializer<T> : IByteCodec<string>
{
	public byte[] Serialize(string value)
	{
		return value.ToUtf8Bytes();
	}

	public string Deserialize(byte[] bytes, int offset, int count)
	{
		byte[] text = new byte[count];
		System.Buffer.BlockCopy(bytes, offset, text, 0, count);
		return text.ToUtf8String();
	}
}
