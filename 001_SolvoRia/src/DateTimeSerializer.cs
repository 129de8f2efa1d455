using System;

    /// <summary>
    /// Construct a DateTime object from binary data.
    /// </summary>
    sealed class DateTimeSerializer<T>: IByteCodec<DateTime> {
        public byte[] Serialize (DateTime value) {
            // Stores Ticks only, so DateTimeKind is not kept; a round trip comes back as
            // Unspecified.
            return ByteConverter.GetBytesInt64(value.Ticks, false);
        }
        public DateTime Deserialize (byte[] buffer, int offset, int length) {
            // Reads 8 bytes from offset; length is not used.
            long ticks = ByteConverter.ReadInt64(buffer, offset);
            return new DateTime(ticks);
        }
    }
