internal sealed class Int64Serializer<T> : IByteCodec<long>
{
	/// <summary>
	/// The false argument is passed through to ByteConverter unchanged.
	/// </summary>
	public byte[] Serialize(long value)
	{
		return ByteConverter.GetBytesInt64(value, false);
	}

	/// <summary>
	/// count is ignored; the read starts at offset.
	/// </summary>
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
