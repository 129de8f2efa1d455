/*
 * Stores byte or text values under Guid keys in an IndexBase<int>, keyed by a hash of the Guid
 * bytes rather than by the Guid itself. Each record holds a four-byte key length, then the Guid
 * bytes, then the value, which is how SplitRecord recovers both parts. Different Guids can share a
 * hash, so TryGetBytes compares the stored key and, on a mismatch, scans the other offsets for
 * that hash. MarkDeleted appends a record with the key and no value through AppendBytes, which
 * flags it deleted and drops the hash from the index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

sealed internal class GuidStore:IDisposable
{
  public GuidStore(string path)
  {
    index=IndexBase<int>.Open(path,true);
  }

  bool SplitRecord(byte[] record,out byte[] value,out byte[] key)
  {
    // Bytes 0-3 hold the key length, read with the same endian flag (false) that SetBytes and
    // MarkDeleted use to write it. For example, a 30-byte record with key length 16 splits into
    // key bytes 4-19 and a 10-byte value starting at byte 20.
    int keyLength=ByteConverter.ReadInt32Endian(record,0,false);
    key=new byte[keyLength];
    System.Buffer.BlockCopy(record,4,key,0,keyLength);
    value=new byte[record.Length-4-keyLength];
    System.Buffer.BlockCopy(record,4+keyLength,value,0,record.Length-4-keyLength);
    return true;
  }

  internal byte[] ReadKey(int position,out Guid id)
  {
    bool deleted=false;
    return ReadRecord(position,out id,out deleted);
  }

  internal int GetCount()
  {
    return index.GetCount();
  }

  public void SetText(Guid id,string text)
  {
    SetBytes(id,Encoding.Unicode.GetBytes(text));
  }

  public bool MarkDeleted(Guid id)
  {
    byte[] key=id.ToByteArray();
    int hash=(int)ByteConverter.Shared.ComputeHash(key);
    System.IO.MemoryStream stream=new System.IO.MemoryStream();
    stream.Write(ByteConverter.GetBytesInt32(key.Length,false),0,4);
    stream.Write(key,0,key.Length);
    return index.AppendBytes(hash,stream.ToArray());
  }

  internal byte[] ReadRecord(int position,out Guid id,out bool deleted)
  {
    id=Guid.Empty;
    byte[] record=index.ReadRaw(position,out deleted);
    if (null==record)
    {
      return null;
    }

    // An empty record yields null and leaves id as Guid.Empty, the same result as a missing
    // record.
    if (0==record.Length)
    {
      return null;
    }

    byte[] value;
    byte[] key;
    SplitRecord(record,out value,out key);
    id=new Guid(key);
    return value;
  }

  public int SetBytes(Guid id,byte[] value)
  {
    byte[] key=id.ToByteArray();
    int hash=(int)ByteConverter.Shared.ComputeHash(key);
    MemoryStream stream=new MemoryStream();
    stream.Write(ByteConverter.GetBytesInt32(key.Length,false),0,4);
    stream.Write(key,0,key.Length);
    stream.Write(value,0,value.Length);
    return index.SetBytes(hash,stream.ToArray());
  }

  public bool TryGetText(Guid id,out string text)
  {
    text=null;
    byte[] bytes;
    bool found=TryGetBytes(id,out bytes);
    if (found)
    {
      text=System.Text.Encoding.Unicode.GetString(bytes);
    }

    return found;
  }

  public bool TryGetBytes(Guid id,out byte[] value)
  {
    value=null;
    byte[] key=id.ToByteArray();
    int hash=(int)ByteConverter.Shared.ComputeHash(key);
    if (index.TryGetBytes(hash,out value))
    {
      byte[] storedKey=null;
      if (SplitRecord(value,out value,out storedKey))
      {
        // A hash hit whose stored key differs is a collision. The other offsets for the same hash
        // are then checked in reverse order of FindOffsets until one holds this exact Guid.
        if (0!=ByteConverter.CompareBytes(key,storedKey))
        {
          List<int> positions=new List<int>(index.FindOffsets(hash));
          positions.Reverse();
          foreach(int position in positions)
          {
            byte[] record=index.ReadBytes(position);
            if (SplitRecord(record,out value,out storedKey))
            {
              if (0==ByteConverter.CompareBytes(key,storedKey))
              {
                return true;
              }
            }
          }

          return false;
        }

        return true;
      }
    }

    return false;
  }

  public void Flush()
  {
    index.Flush();
  }

  public void Close()
  {
    index.Close();
  }

  public void Dispose()
  {
    index.Close();
  }

  public byte[] ReadAt(int position)
  {
    return index.ReadBytes(position);
  }

  public int CountWastedBytes()
  {
    return (int)index.GetWastedSpace();
  }
  IndexBase<int> index;
}
