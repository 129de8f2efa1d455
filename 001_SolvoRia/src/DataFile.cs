/*
 * Appends each key and value as one record at the end of a single file and reads a record back by
 * the number Write returned, through an offset list that the constructor fills by skipping each
 * record's two lengths and that Write extends. After construction, every use of the stream and the
 * offset list runs under one lock, because reads and writes share the stream's position. ReadAll
 * asks for the count on each step, so it also yields records appended while it runs.
 */
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Append-only record file behind IndexBase. A record is [1-byte deleted flag][4-byte key
/// length][key][4-byte value length][value]; its position is its record number, counted from 0.
/// The records' offsets are rebuilt by one scan when the file is opened.
/// </summary>
internal sealed class DataFile<T0>
{
	private readonly FileStream stream;
	private readonly IByteCodec<T0> codec = SerializerFactory<T0>.CreateSerializer();
	private readonly List<long> offsets = new List<long>();
	private readonly object sync = new object();

	public bool AutoFlush;

	public DataFile(string path)
	{
		stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		BinaryReader reader = new BinaryReader(stream);
		while (stream.Position < stream.Length)
		{
			long offset = stream.Position;
			reader.ReadByte();
			// Skips the key and then the value by their stored lengths: a 3-byte key and a 5-byte
			// value put the next record 1 + 4 + 3 + 4 + 5 = 17 bytes on.
			stream.Seek(reader.ReadInt32(), SeekOrigin.Current);
			stream.Seek(reader.ReadInt32(), SeekOrigin.Current);
			offsets.Add(offset);
		}
	}

	public int Write(T0 key, byte[] value, bool deleted)
	{
		byte[] keyBytes = codec.Serialize(key);
		lock (sync)
		{
			// Seeking to the end is needed because reads leave the position at any record.
			long offset = stream.Seek(0, SeekOrigin.End);
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(deleted);
			writer.Write(keyBytes.Length);
			writer.Write(keyBytes);
			writer.Write(value.Length);
			writer.Write(value);
			if (AutoFlush)
			{
				stream.Flush();
			}
			offsets.Add(offset);
			return offsets.Count - 1;
		}
	}

	public byte[] Read(int position)
	{
		bool deleted;
		return ReadRaw(position, out deleted);
	}

	public byte[] ReadRaw(int position, out bool deleted)
	{
		StoredRecord record = ReadRecord(position);
		deleted = record.IsDeleted;
		return record.ValueBytes;
	}

	public T0 ReadKey(int position, out bool deleted)
	{
		StoredRecord record = ReadRecord(position);
		deleted = record.IsDeleted;
		return codec.Deserialize(record.KeyBytes, 0, record.KeyBytes.Length);
	}

	public IEnumerable<StoredRecord> ReadAll()
	{
		for (int position = 0; position < GetCount(); position++)
		{
			yield return ReadRecord(position);
		}
	}

	public int GetCount()
	{
		lock (sync)
		{
			return offsets.Count;
		}
	}

	public void Close()
	{
		lock (sync)
		{
			stream.Flush();
			stream.Close();
		}
	}

	private StoredRecord ReadRecord(int position)
	{
		lock (sync)
		{
			stream.Seek(offsets[position], SeekOrigin.Begin);
			BinaryReader reader = new BinaryReader(stream);
			StoredRecord record = new StoredRecord();
			record.IsDeleted = reader.ReadBoolean();
			record.KeyBytes = reader.ReadBytes(reader.ReadInt32());
			record.ValueBytes = reader.ReadBytes(reader.ReadInt32());
			return record;
		}
	}
}
