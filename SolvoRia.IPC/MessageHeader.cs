/*
 * Lays out the pipe message header as 16 bytes: Id, Sequence and PayloadLength as 32-bit values at
 * offsets 0, 4 and 8, and Flags and Command as 16-bit values at 12 and 14. PayloadLength bytes of
 * payload follow it. Write and TryRead stream the same field order, and ParseHeader decodes it
 * from a byte array.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal struct MessageHeader
{
    [FieldOffset(0)]
    internal int Id;

    [FieldOffset(4)]
    internal int Sequence;

    [FieldOffset(8)]
    internal int PayloadLength;

    [FieldOffset(12)]
    internal short Flags;

    [FieldOffset(14)]
    internal short Command;

    [FieldOffset(16)]
    internal byte[] Payload;

    /// <summary>
    /// Payload is written whole only when PayloadLength is positive, so its length must match
    /// PayloadLength.
    /// </summary>
    internal void Write(System.IO.BinaryWriter bw)
    {
        bw.Write(Id);
        bw.Write(Sequence);
        bw.Write(PayloadLength);
        bw.Write(Flags);
        bw.Write(Command);
        if (PayloadLength > 0)
            bw.Write(Payload);
    }

    /// <summary>
    /// Returns false on any read failure, possibly with some fields already set.
    /// </summary>
    internal bool TryRead(System.IO.BinaryReader br)
    {
        try
        {
            Id = br.ReadInt32();
            Sequence = br.ReadInt32();
            PayloadLength = br.ReadInt32();
            Flags = br.ReadInt16();
            Command = br.ReadInt16();
            if (PayloadLength > 0)
                Payload = br.ReadBytes(PayloadLength);

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Needs at least 16 bytes and decodes only the header fields, leaving Payload unchanged.
    /// </summary>
    internal void ParseHeader(byte[] data)
    {
        Id = System.BitConverter.ToInt32(data, 0);
        Sequence = System.BitConverter.ToInt32(data, 4);
        PayloadLength = System.BitConverter.ToInt32(data, 8);
        Flags = System.BitConverter.ToInt16(data, 12);
        Command = System.BitConverter.ToInt16(data, 14);
    }
}

/// <summary>
/// Marked serializable so that a single string can travel as a message value.
/// </summary>
[System.Serializable]
internal struct TextValue
{
    internal readonly string Value;
    internal TextValue(string value_)
    {
        Value = value_;
    }
}
