using System.Collections.Generic;
using System.IO;

/// <summary>
/// Page file behind DiskIndex. Pages have fixed-size slots in the file at path: page n starts at
/// n times the slot size and holds [next page][key count][lowest key] then, per key, [key][First]
/// [Second]. Keys take keySize bytes after a length byte. The roots, the free pages and the replay
/// mark are saved in path + ".roots"; each history slot's values are appended to path +
/// ".history" as [slot][value].
/// </summary>
internal sealed class PageFile<T0>
{
	private readonly IByteCodec<T0> codec = SerializerFactory<T0>.CreateSerializer();
	private readonly byte keySize;
	private readonly int slotSize;
	private readonly string rootsPath;
	private readonly FileStream pages;
	private readonly FileStream history;
	private readonly List<List<int>> histories = new List<List<int>>();
	private List<int> free = new List<int>();
	private int pageCount;
	private int lastValue;

	public PageFile(string path, byte keySize, ushort pageSize)
	{
		this.keySize = keySize;
		// A page splits once it holds more than pageSize keys, so one more than that is room enough.
		slotSize = 8 + (1 + keySize) + (pageSize + 1) * (1 + keySize + 8);
		rootsPath = path + ".roots";
		pages = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		pageCount = (int)((pages.Length + slotSize - 1) / slotSize);
		history = new FileStream(path + ".history", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		BinaryReader reader = new BinaryReader(history);
		while (history.Position + 8 <= history.Length)
		{
			int slot = reader.ReadInt32();
			int value = reader.ReadInt32();
			while (histories.Count <= slot)
			{
				histories.Add(new List<int>());
			}
			histories[slot].Add(value);
		}
	}

	/// <summary>
	/// Loads what Save saved: the free pages, the roots and the replay mark (0 for a new index).
	/// </summary>
	public void Load(List<int> free, SynchronizedSortedList<T0, Point2> roots, out int lastValue)
	{
		lastValue = 0;
		this.free = free;
		if (!File.Exists(rootsPath))
		{
			return;
		}
		using (BinaryReader reader = new BinaryReader(File.OpenRead(rootsPath)))
		{
			lastValue = this.lastValue = reader.ReadInt32();
			pageCount = System.Math.Max(pageCount, reader.ReadInt32());
			for (int i = reader.ReadInt32(); i > 0; i--)
			{
				free.Add(reader.ReadInt32());
			}
			for (int i = reader.ReadInt32(); i > 0; i--)
			{
				T0 key = ReadKey(reader);
				roots.Add(key, new Point2(reader.ReadInt32(), reader.ReadInt32(), 0));
			}
		}
	}

	/// <summary>
	/// A new page number, taken from the free pages first.
	/// </summary>
	public int NewPage()
	{
		if (free.Count > 0)
		{
			int page = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			return page;
		}
		return pageCount++;
	}

	public void WritePage(IndexPage<T0> page)
	{
		MemoryStream buffer = new MemoryStream(slotSize);
		BinaryWriter writer = new BinaryWriter(buffer);
		T0[] keys = page.Entries.GetKeys();
		writer.Write(page.NextPage);
		writer.Write(keys.Length);
		WriteKey(writer, page.LowestKey);
		foreach (T0 key in keys)
		{
			IndexPair pair = page.Entries.Get(key);
			WriteKey(writer, key);
			writer.Write(pair.First);
			writer.Write(pair.Second);
		}
		lock (pages)
		{
			pages.Seek((long)page.Number * slotSize, SeekOrigin.Begin);
			pages.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
		}
	}

	public IndexPage<T0> ReadPage(int number)
	{
		byte[] slot = new byte[slotSize];
		lock (pages)
		{
			pages.Seek((long)number * slotSize, SeekOrigin.Begin);
			pages.Read(slot, 0, slotSize);
		}
		BinaryReader reader = new BinaryReader(new MemoryStream(slot));
		IndexPage<T0> page = new IndexPage<T0>();
		page.Number = number;
		page.NextPage = reader.ReadInt32();
		int count = reader.ReadInt32();
		page.LowestKey = ReadKey(reader);
		for (int i = 0; i < count; i++)
		{
			T0 key = ReadKey(reader);
			page.Entries.Add(key, new IndexPair(reader.ReadInt32(), reader.ReadInt32()));
		}
		return page;
	}

	/// <summary>
	/// A new, empty history slot.
	/// </summary>
	public int NewHistory()
	{
		lock (histories)
		{
			histories.Add(new List<int>());
			return histories.Count - 1;
		}
	}

	public void AddToHistory(int slot, int value)
	{
		lock (histories)
		{
			histories[slot].Add(value);
			BinaryWriter writer = new BinaryWriter(history);
			history.Seek(0, SeekOrigin.End);
			writer.Write(slot);
			writer.Write(value);
		}
	}

	public IEnumerable<int> GetHistory(int slot)
	{
		lock (histories)
		{
			return new List<int>(histories[slot]);
		}
	}

	/// <summary>
	/// Every record before position is in the index: the next open replays from there.
	/// </summary>
	public void SetLastIndex(int position)
	{
		lastValue = position;
	}

	public void Save(SynchronizedSortedList<T0, Point2> roots, List<int> free)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(rootsPath)))
		{
			writer.Write(lastValue);
			writer.Write(pageCount);
			writer.Write(free.Count);
			foreach (int page in free)
			{
				writer.Write(page);
			}
			int count = roots.Count();
			writer.Write(count);
			for (int i = 0; i < count; i++)
			{
				WriteKey(writer, roots.KeyAt(i));
				Point2 root = roots.ValueAt(i);
				writer.Write(root.X);
				writer.Write(root.Y);
			}
		}
	}

	public void Flush()
	{
		pages.Flush();
		history.Flush();
	}

	public void Close()
	{
		Flush();
		pages.Close();
		history.Close();
	}

	private void WriteKey(BinaryWriter writer, T0 key)
	{
		byte[] bytes = codec.Serialize(key);
		int length = System.Math.Min(bytes.Length, keySize);
		writer.Write((byte)length);
		writer.Write(bytes, 0, length);
		writer.Write(new byte[keySize - length]);
	}

	private T0 ReadKey(BinaryReader reader)
	{
		byte[] bytes = reader.ReadBytes(1 + keySize);
		return codec.Deserialize(bytes, 1, bytes[0]);
	}
}

/// <summary>
/// One page of a DiskIndex. Dirty is set when it must be written; NextPage is -1 for none.
/// </summary>
internal sealed class IndexPage<T0>
{
	public T0 LowestKey;
	public int Number;
	public bool Dirty;
	public int NextPage = -1;
	public PageDictionary<T0, IndexPair> Entries = new PageDictionary<T0, IndexPair>();
}

/// <summary>
/// The dictionary a page and the page cache are kept in.
/// </summary>
internal sealed class PageDictionary<K, V>
{
	private readonly Dictionary<K, V> items = new Dictionary<K, V>();

	public void Add(K key, V value)
	{
		items.Add(key, value);
	}

	public void Set(K key, V value)
	{
		items[key] = value;
	}

	public bool TryGetValue(K key, out V value)
	{
		return items.TryGetValue(key, out value);
	}

	public V Get(K key)
	{
		return items[key];
	}

	public bool Remove(K key)
	{
		return items.Remove(key);
	}

	public int Count()
	{
		return items.Count;
	}

	public K[] GetKeys()
	{
		K[] keys = new K[items.Count];
		items.Keys.CopyTo(keys, 0);
		return keys;
	}
}
