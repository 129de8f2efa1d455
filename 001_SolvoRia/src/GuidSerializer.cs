using System;

    /// <summary>
    /// Construct a Guid object from binary data.
    /// </summary>
    sealed class GuidSerializer<T> : IByteCodec<Guid> {
        public byte[] Serialize(Guid value) {
            return value.ToByteArray();
        }
        public Guid Deserialize(byte[] buffer, int offset, int length) {
            var bytes = new byte[16];
            // Always copies exactly 16 bytes from offset, whatever length says.
            Buffer.BlockCopy(buffer, offset, bytes, 0, 16);
            return new Guid(bytes);
        }
    }
