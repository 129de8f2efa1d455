using System;

internal sealed class BufferPool
{
    /// <summary>
    /// The fixed seed keeps hashes stable across runs, which matters where hashes are stored on
    /// disk, as in DiskCache.
    /// </summary>
    public uint ComputeHash(byte[] data)
    {
        return ComputeHash(data, 0xc58f1a7b);
    }

    public unsafe uint ComputeHash(byte[] data, uint seed)
    {
        const uint m = 0x5bd1e995;
        int r = 24;

        int len = data.Length;
        // Empty input returns 0 whatever the seed. This also avoids taking &data[0] on an empty
        // array.
        if (len == 0)
            return 0;

        uint h = seed ^ (uint)len;

        // Mix 4 bytes at a time into the hash
        int nblocks = len >> 2;

        fixed (byte* dataFixed = &data[0])
        {
            // Blocks are read as native-order uints, so the hash depends on the machine's byte
            // order.
            uint* d = (uint*)dataFixed;

            //Aller chercher le bloc de 4, mixer avec l'emplacement correspondant dans data, puis avancer de 4 pour le suivant
            while (nblocks-- != 0)
            {
                uint k = *d;
                k *= m;
                k ^= k >> r;
                k *= m;

                h *= m;
                h ^= k;

                d += 1;
            }

            // Handle the last few bytes of the input array
            int remainder = len & 0x3;
            // Mixes the 1 to 3 trailing bytes. For 7 bytes, one block is mixed above and remainder
            // is 3.
            switch (remainder)
            {
                case 3:
                    h ^= (UInt16)(*d);
                    h ^= ((UInt32)(*((Byte*)d + 2))) << 16;
                    h *= m;
                    break;
                case 2:
                    h ^= (UInt16)(*d);
                    h *= m;
                    break;
                case 1:
                    h ^= *((Byte*)d);
                    h *= m;
                    break;
                default:
                    break;
            }
        }

        // Do a few final mixes of the hash to ensure the last few
        // bytes are well-incorporated.
        h ^= h >> 13;
        h *= m;
        h ^= h >> 15;

        return h;
    }
}
