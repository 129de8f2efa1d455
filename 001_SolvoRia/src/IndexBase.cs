/*
 * Disk key-value store that pairs a DataFile of records with a DiskIndex mapping each key to a
 * record position, plus a BitmapFile flagging deleted positions. SetBytes writes a record and then
 * points the key at it. AppendBytes writes a deletion record, sets its bit and removes the key. On
 * open, Initialize brings the index up to date with records written after its last indexed
 * position, then starts a timer that flushes index and bitmap under flushLock. Close flushes,
 * stores the data count as the last indexed position, and saves everything before releasing the
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Timer=System.Timers.Timer;
// ReSharper disable PossibleUnintendedReferenceComparison
// ReSharper disable StaticFieldInitializersReferesToNonStaticField

internal class IndexBase<T0>:IDisposable
where T0 : IComparable<T0>
{
  public IndexBase(string path,byte requestedKeySize,bool flag)
  {
    Initialize(path,requestedKeySize,flag);
  }

  /// <summary>
  /// Defaults.KeySize is passed as the requested key size. GetKeySize uses it only for
  /// string keys.
  /// </summary>
  public IndexBase(string path,bool flag)
  {
    Initialize(path,Defaults.KeySize,flag);
  }

  public static IndexBase<T0> Open(string path,bool flag)
  {
    return new IndexBase<T0>(path,flag);
  }

  public static IndexBase<T0> OpenWithKeySize(string path,byte requestedKeySize,bool flag)
  {
    return new IndexBase<T0>(path,requestedKeySize,flag);
  }

  public void Flush()
  {
    // flushLock serializes timer-driven flushes with Close. After Close sets index to null, a late
    // timer tick returns here without touching the files.
    lock (flushLock)
    {
      if (null==index)
      {
        return;
      }

      logger.RaiseChanged(StringResources.ResolveString(916783732),new object[0]);
      index.Flush();
      deletedBits.Flush();
      logger.RaiseChanged(StringResources.ResolveString(916783721),new object[0]);
    }
  }

  public IEnumerable<int> FindOffsets(T0 key)
  {
    return index.GetPositions(key);
  }

  public byte[] ReadBytes(int position)
  {
    return dataFile.Read(position);
  }

  public string ReadString(int position)
  {
    byte[] bytes=dataFile.Read(position);
    return Encoding.Unicode.GetString(bytes);
  }

  public IEnumerable<StoredRecord> ReadAllRecords()
  {
    return dataFile.ReadAll();
  }

  public IEnumerable<KeyValuePair<T0,int>> CountsByKey(T0 key)
  {
    return index.GetEntries(key);
  }

  public bool AppendKey(T0 key)
  {
    byte[] keyBytes=codec.Serialize(key);
    MemoryStream stream=new MemoryStream();
    stream.Write(ByteConverter.GetBytesInt32(keyBytes.Length,false),0,4);
    stream.Write(keyBytes,0,keyBytes.Length);
    return AppendBytes(key,stream.ToArray());
  }

  public long GetWastedSpace()
  {
    int count=dataFile.GetCount();
    return count-(deletedBits.GetBitmap().CountSetBits()*2L);
  }

  public bool TryGetString(T0 key,out string value)
  {
    byte[] bytes=null;
    value=string.Empty;
    bool found=TryGetBytes(key,out bytes);
    if (found)
    {
      value=System.Text.Encoding.Unicode.GetString(bytes);
    }

    return found;
  }

  public bool TryGetBytes(T0 key,out byte[] value)
  {
    value=null;
    T0 lookupKey=key;
    int position;
    // The index holds only the position; the bytes are read from the data file at that position.
    bool ret=index.TryGetValue(lookupKey,out position);
    if (ret)
    {
      value=dataFile.Read(position);
      return true;
    }

    return false;
  }

  public int SetString(T0 key,string value)
  {
    return SetBytes(key,System.Text.Encoding.Unicode.GetBytes(value));
  }

  public int SetBytes(T0 key,byte[] value)
  {
    int position=-1;
    // The record is written first so that its position exists before the index points to it. The
    // last argument false marks the record live, unlike the true passed by AppendBytes.
    position=dataFile.Write(key,value,false);
    index.Put(key,position);
    return position;
  }

  public void Close()
  {
    lock (flushLock)
    {
      if (null!=index)
      {
        logger.RaiseChanged(StringResources.ResolveString(916783711),new object[0]);
      }
      else
      {
        return;
      }

      // The order matters: flush pending writes, store the data count as the last indexed
      // position, then save the bitmap and the index, so the next open's RebuildIndex has nothing
      // to replay.
      Flush();
      TrimIndex();
      if (null!=deletedBits)
      {
        deletedBits.Save();
      }

      if (null!=index)
      {
        index.Save();
      }

      if (null!=dataFile)
      {
        dataFile.Close();
      }

      flushTimer.Dispose();
      index=null;
      dataFile=null;
      deletedBits=null;
      logger.RaiseChanged(StringResources.ResolveString(916783795),new object[0]);
      LogFactory.Shutdown();
    }
  }

  public void Dispose()
  {
    Close();
  }

  void TrimIndex()
  {
    index.SetLastIndex(dataFile.GetCount());
  }

  void Initialize(string path,byte requestedKeySize,bool flag)
  {
    // Key width comes from the key type, and requestedKeySize matters only for string keys; Guid
    // keys, for example, always get 16.
    keySize=SerializerFactory<T0>.GetKeySize(requestedKeySize);
    codec=SerializerFactory<T0>.CreateSerializer();
    folder=Path.GetDirectoryName(path);
    Directory.CreateDirectory(folder);
    baseName=Path.GetFileNameWithoutExtension(path);
    string dataPath=folder+Path.DirectorySeparatorChar+baseName+dataExtension;
    string logPath=folder+Path.DirectorySeparatorChar+baseName+StringResources.ResolveString(916785349);
    LogFactory.Configure(logPath,500,false);
    index=new DiskIndex<T0>(folder,baseName+indexExtension,keySize,Defaults.PageSize,flag);
    dataFile=new DataFile<T0>(dataPath);
    deletedBits=new BitmapFile(folder,StringResources.ResolveString(916783787));
    dataFile.AutoFlush=true;
    // GetCount reads dataFile, so this log line must come after dataFile is created.
    logger.RaiseChanged(StringResources.ResolveString(916783774)+GetCount().ToString(StringResources.ResolveString(916783857)),new object[0]);
    // Replay runs before the flush timer starts, so no timed flush overlaps it.
    RebuildIndex();
    logger.RaiseChanged(StringResources.ResolveString(916783871),new object[0]);
    flushTimer=new Timer();
    flushTimer.Elapsed+=(sender,args) => Flush();
    // Defaults.FlushSeconds is converted to the milliseconds that Timer.Interval expects, and
    // AutoReset keeps the flush repeating.
    flushTimer.Interval=Defaults.FlushSeconds*1000;
    flushTimer.AutoReset=true;
    flushTimer.Start();
  }

  void RebuildIndex()
  {
    logger.RaiseChanged(StringResources.ResolveString(916783829),new object[0]);
    int lastIndexed=index.GetLastIndex();
    int count=dataFile.GetCount();
    // Positions from the last indexed one up to the data count were written after the index was
    // last saved. Each live record is put back into the index and each deleted one is removed, so
    // the index ends up matching the data file. Example: a last index of 90 with a count of 100
    // replays positions 90 to 99.
    if (lastIndexed<count)
    {
      logger.RaiseChanged(StringResources.ResolveString(916783927),new object[0]);
      logger.RaiseChanged(StringResources.ResolveString(916783917)+lastIndexed,new object[0]);
      logger.RaiseChanged(StringResources.ResolveString(916783886)+count,new object[0]);
      for(int position=lastIndexed;position<count;position++)
      {
        bool deleted=false;
        T0 key=dataFile.ReadKey(position,out deleted);
        if (!deleted)
        {
          index.Put(key,position);
        }
        else
        {
          index.Delete(key);
        }

        if (0==position%100000)
        {
          logger.RaiseChanged(StringResources.ResolveString(916783979),new object[0]);
        }
      }

      logger.RaiseChanged(StringResources.ResolveString(916783946),new object[0]);
    }
  }

  internal int GetCount()
  {
    return dataFile.GetCount();
  }

  internal byte[] ReadRaw(int position,out bool deleted)
  {
    return dataFile.ReadRaw(position,out deleted);
  }

  internal bool AppendBytes(T0 key,byte[] value)
  {
    // Writes a record flagged deleted (last argument true), marks its position in the bitmap, and
    // returns whether Delete removed the key from the index.
    int position=dataFile.Write(key,value,true);
    deletedBits.SetBit(true,position);
    return index.Delete(key);
  }
  IMemberInvoker logger=LogFactory.GetLogger(typeof(IndexBase<T0>));
  string folder=string.Empty;
  string baseName=string.Empty;
  byte keySize;
  DiskIndex<T0> index;
  string dataExtension=StringResources.ResolveString(916783646);
  string indexExtension=StringResources.ResolveString(916783627);
  DataFile<T0> dataFile;
  IByteCodec<T0> codec;
  Timer flushTimer;
  object flushLock=new object();
  BitmapFile deletedBits;
}
