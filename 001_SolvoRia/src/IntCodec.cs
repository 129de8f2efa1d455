/// <summary>
/// Converts ints to and from four bytes; Deserialize reads at offset and ignores count.
/// </summary>
internal sealed class IntCodec<T> : IByteCodec<int>
{
    public byte[] Serialize(int value)
    {
        return ByteConverter.GetBytesInt32(value, false);
    }

    public int Deserialize(byte[] bytes, int offset, int count)
    {
        return ByteConverter.ReadInt32(bytes, offset);
    }
}
