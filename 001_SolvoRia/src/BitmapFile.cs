using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

/// <summary>
/// Manager for files saving a compressed bitmap.
/// </summary>
internal sealed class BitmapFile
{
    CompressedBitmap _bits = new CompressedBitmap();
    string file;
    string path;
    bool _readOnly = false;
    object _lock = new object();

    /// <summary>
    /// Create or open a bitmap file.
    /// </summary>
    /// <param name="folder">Path where we read and write the file</param>
    /// <param name="file">Name of file and extension</param>
    public BitmapFile(string folder, string file)
    {
        // A suffix from the string table is appended when the name lacks the checked text. A
        // trailing separator is ensured, so path + file forms a full path.
        this.file = file;
        if (!this.file.Contains(StringResources.ResolveString(916789412)))
            this.file += StringResources.ResolveString(916786432);
        this.path = folder;
        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            path = path + Path.DirectorySeparatorChar;

        // An existing file is loaded; otherwise the bitmap starts empty.
        if (File.Exists(path + this.file))
            _LireTout();
    }

    /// <summary>
    /// Get a copy of the bitmap.
    /// </summary>
    public CompressedBitmap GetBitmap()
    {
        // Returns a copy, so callers cannot change the held bitmap.
        return _bits.Copy();
    }

    /// <summary>
    /// Set an entry.
    /// </summary>
    /// <param name="data">Object</param>
    /// <param name="A">Entry</param>
    public void SetBit(object data, int A)
    {
        // data must be a boxed bool; anything else throws InvalidCastException.
        _bits.Set(A, (bool)data);
    }

    public void Compact()
    {
        _bits.Compact();
    }

    /// <summary>
    /// Write the bitmap to the file.
    /// </summary>
    public void Save()
    {
        if (!_readOnly)
            AjouterMaintenant();
    }

    /// <summary>
    /// Write the bitmap to the file.
    /// </summary>
    public void Flush()
    {
        if (!_readOnly)
            AjouterMaintenant();
    }

    public void Merge(CompressedBitmap other)
    {
        _bits = _bits.Or(other);
    }

    /// <summary>
    /// File layout: an optional type byte, then 4-byte words. A length not divisible by 4 means the
    /// byte is present; otherwise WAH is assumed. Example: 9 bytes give a type from byte 0 and two
    /// words at offsets 1 and 5.
    /// </summary>
    private void _LireTout()
    {
        byte[] bytes = File.ReadAllBytes(path + file);

        CompressedBitmap.TYPE _type = CompressedBitmap.TYPE.WAH;

        int index = 0;

        if (bytes.Length % 4 > 0)
        {
            _type = (CompressedBitmap.TYPE)bytes[0];
            index = 1;
        }

        List<uint> _data = new List<uint>();

        for (int i = 0; i < bytes.Length / 4; i++)
        {
            _data.Add((UInt32)ByteConverter.ReadInt32(bytes, i * 4 + index));
        }

        _bits = new CompressedBitmap(_type, _data.ToArray());
    }

    /// <summary>
    /// The type byte is always written, so saved files have length 4n + 1, which _LireTout detects.
    /// BinaryWriter writes the words little-endian.
    /// </summary>
    private void AjouterMaintenant()
    {
        CompressedBitmap.TYPE type;

        uint[] words = _bits.GetCompressedWords(out type);

        MemoryStream ms = new MemoryStream();

        BinaryWriter breader = new BinaryWriter(ms);

        breader.Write((byte)type);

        foreach (uint word in words)
        {
            breader.Write(word);
        }

        File.WriteAllBytes(path + file, ms.ToArray());
    }

    internal void RemoveBit(int index)
    {
        _bits.Remove(index);
    }
}
