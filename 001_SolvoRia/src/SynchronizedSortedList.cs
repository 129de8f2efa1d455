/*
 * Wraps a SortedList behind one lock, so each call is atomic on its own. A sequence such as Count
 * followed by KeyAt is not atomic, because another thread may change the list in between. Add
 * throws on a duplicate key, and the index accessors throw when the index is out of range.
 */
using System.Collections.Generic;

/// <summary>
/// Sorted list whose accesses are synchronized.
/// </summary>
internal sealed class SynchronizedSortedList<TKey, TValue>
{
    private object sync = new object();
    private SortedList<TKey, TValue> list = new SortedList<TKey, TValue>();

    public int Count()
    {
        lock (this.sync)
        {
            return this.list.Count;
        }
    }

    public void Add(TKey key, TValue value)
    {
        lock (this.sync)
        {
            this.list.Add(key, value);
        }
    }

    public void Remove(TKey key)
    {
        // SortedList.Remove throws on a null key, so a null key returns here without touching the
        // list.
        if (key == null)
            return;

        lock (this.sync)
        {
            this.list.Remove(key);
        }
    }

    public TKey KeyAt(int index)
    {
        lock (this.sync)
        {
            return this.list.Keys[index];
        }
    }

    public TValue ValueAt(int index)
    {
        lock (this.sync)
        {
            return this.list.Values[index];
        }
    }
}
