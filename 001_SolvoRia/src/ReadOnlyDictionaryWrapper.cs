/*
 * Exposes a dictionary through a read-only interface by forwarding every lookup, count, copy and
 * enumeration to the wrapped instance. The wrapper keeps a reference rather than a copy, so later
 * changes to that dictionary show through it.
 */
using System.Collections;
using System.Collections.Generic;

internal sealed class ReadOnlyDictionaryWrapper<TKey, TValue> : IDictionaryStore<TKey, TValue>, IEnumerable
{
	private readonly IDictionary<TKey, TValue> inner;

	internal ReadOnlyDictionaryWrapper(IDictionary<TKey, TValue> dictionary)
	{
		// Not checked for null; a null dictionary fails on the first forwarded call.
		inner = dictionary;
	}

	public bool ContainsKey(TKey key)
	{
		return inner.ContainsKey(key);
	}

	public ICollection<TKey> GetKeys()
	{
		return inner.Keys;
	}

	public bool TryGetValue(TKey key, out TValue value)
	{
		return inner.TryGetValue(key, out value);
	}

	public ICollection<TValue> GetValues()
	{
		return inner.Values;
	}

	public TValue this[TKey key]
	{
		get { return inner[key]; }
	}

	public bool ContainsEntry(KeyValuePair<TKey, TValue> entry)
	{
		return inner.Contains(entry);
	}

	public void CopyEntriesTo(KeyValuePair<TKey, TValue>[] array, int index)
	{
		inner.CopyTo(array, index);
	}

	public int GetCount()
	{
		return inner.Count;
	}

	public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
	{
		return inner.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return inner.GetEnumerator();
	}
}
