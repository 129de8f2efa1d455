/*
 * Stores string-keyed values in an IndexBase<int> file, keyed by a hash of the name's UTF-16
 * bytes, which are lowercased first when the store is case-insensitive. Each record holds a 4-byte
 * length, the key bytes, and then the value bytes. The stored key lets a lookup tell apart
 * different names that share a hash. Remove appends a record holding only the key, under the same
 * hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

internal sealed class DiskCache : IDisposable
{
    bool caseInsensitive;
    IndexBase<int> _FILE;

    public DiskCache(string file, bool caseInsensitive)
    {
        _FILE = IndexBase<int>.Open(file, true);
        this.caseInsensitive = caseInsensitive;
    }

    public void Set(string chaine, string chaine2)
    {
        // String values are stored as UTF-16 bytes, matching the decoding in the string overload
        // of TryGet.
        Set(chaine, Encoding.Unicode.GetBytes(chaine2));
    }

    public void Set(string nom, byte[] data)
    {
        string cased;

        if (caseInsensitive)
            cased = nom.ToLower();
        else
            cased = nom;

        byte[] cased_bytes = Encoding.Unicode.GetBytes(cased);

        // The uint hash is cast to int for the index key, so a hash above int.MaxValue becomes a
        // negative key.
        int hash = (int)ByteConverter.Shared.ComputeHash(cased_bytes);

        MemoryStream ms_file = new MemoryStream();

        // The false flag here must match the one ReadInt32Endian uses in _Lire, or stored lengths
        // would be read back wrong.
        ms_file.Write(ByteConverter.GetBytesInt32(cased_bytes.Length, false), 0, 4);
        ms_file.Write(cased_bytes, 0, cased_bytes.Length);
        ms_file.Write(data, 0, data.Length);

        _FILE.SetBytes(hash, ms_file.ToArray());
    }

    public bool TryGet(string nom, out string data)
    {
        data = null;

        byte[] bytes;

        bool result = TryGet(nom, out bytes);

        if (result)
            data = Encoding.Unicode.GetString(bytes);

        return result;
    }

    public bool TryGet(string nom, out byte[] data)
    {
        string cased;

        if (caseInsensitive)
            cased = nom.ToLower();
        else
            cased = nom;

        data = null;

        byte[] cased_bytes = Encoding.Unicode.GetBytes(cased);

        int hash = (int)ByteConverter.Shared.ComputeHash(cased_bytes);
        if (_FILE.TryGetBytes(hash, out data))
        {
            byte[] temp = null;
            if (_Lire(data, out data, out temp))
            {
                // A stored key that differs from the requested one means another name shares the
                // hash, so every offset recorded for that hash is scanned.
                int result = ByteConverter.CompareBytes(cased_bytes, temp);

                if (result == 0)
                    return true;
                else
                {
                    // The offsets are tried in the reverse of FindOffsets' order, and the first
                    // record whose key matches wins.
                    List<int> listeAL = new List<int>(_FILE.FindOffsets(hash));
                    listeAL.Reverse();
                    foreach (int i in listeAL)
                    {
                        byte[] sousData = _FILE.ReadBytes(i);

                        if (_Lire(sousData, out data, out temp) && ByteConverter.CompareBytes(cased_bytes, temp) == 0)
                            return true;
                    }

                    return false;
                }
            }
        }

        return false;
    }

    public int Count()
    {
        return (int)_FILE.GetWastedSpace();
    }

    public bool Remove(string nom)
    {
        byte[] cased_bytes = Encoding.Unicode.GetBytes(caseInsensitive ? nom.ToLower() : nom);

        int hash = (int)ByteConverter.Shared.ComputeHash(cased_bytes);

        MemoryStream ms_file = new MemoryStream();

        ms_file.Write(ByteConverter.GetBytesInt32(cased_bytes.Length, false), 0, 4);
        ms_file.Write(cased_bytes, 0, cased_bytes.Length);

        return _FILE.AppendBytes(hash, ms_file.ToArray());
    }

    public void Compact()
    {
        _FILE.Flush();
    }

    public void Flush()
    {
        _FILE.Flush();
    }

    public void Dispose()
    {
        _FILE.Close();
    }

    /// <summary>
    /// For a two-character key, taille is 4, the key takes bytes 4 to 7, and the value is
    /// everything after byte 7. A length field longer than the buffer makes BlockCopy throw.
    /// </summary>
    private bool _Lire(byte[] bytes, out byte[] data, out byte[] caseOnlyString)
    {
        int taille = ByteConverter.ReadInt32Endian(bytes, 0, false);

        caseOnlyString = new byte[taille];
        Buffer.BlockCopy(bytes, 4, caseOnlyString, 0, taille);

        data = new byte[bytes.Length - 4 - taille];
        Buffer.BlockCopy(bytes, 4 + taille, data, 0, bytes.Length - 4 - taille);

        return true;
    }
}
