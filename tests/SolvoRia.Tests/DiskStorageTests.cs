/*
 * Exercises the disk storage layer through its public calls: the paged key index with and without
 * a value history, and the page file keeping pages, roots, histories and the last index across a
 * reopen. It also covers the record file appending records and reopening, and the compressed
 * bitmap's set, remove, OR and round trip through its words. xUnit builds a new instance for every
 * test, so each test gets its own empty folder from the constructor, and Dispose deletes that
 * folder recursively together with any files the test left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class DiskStorageTests : IDisposable
{
    /// <summary>
    /// A GUID in N format (32 hex digits without hyphens) keeps concurrent runs from sharing a
    /// folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "solvoria-test-" + Guid.NewGuid().ToString("N"));

    public DiskStorageTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void IndexFindsEveryKeyThroughItsPageSplitsAndWalksThemInOrder()
    {
        // More keys than one page holds (Defaults.PageSize), so pages split.
        int count = Defaults.PageSize * 2 + 500;
        // The last argument is false here and true in the history test, where GetPositions returns
        // every value put for a key.
        var index = new DiskIndex<int>(folder, "index", 4, Defaults.PageSize, false);
        // Keys go in from highest to lowest, so every insert lands before all existing keys.
        // GetEntries(1) must still return 1 through count in ascending order.
        foreach (int key in Enumerable.Range(1, count).Reverse())
            index.Put(key, key * 2);

        for (int key = 1; key <= count; key++)
        {
            Assert.True(index.TryGetValue(key, out int value));
            Assert.Equal(key * 2, value);
        }
        Assert.Equal(Enumerable.Range(1, count), index.GetEntries(1).Select(entry => entry.Key));

        Assert.True(index.Delete(7));
        Assert.False(index.TryGetValue(7, out int deleted));
        // A failed lookup still writes -1 to the out value.
        Assert.Equal(-1, deleted);
    }

    [Fact]
    public void IndexKeepsTheHistoryOfAKeysValues()
    {
        var index = new DiskIndex<int>(folder, "index", 4, Defaults.PageSize, true);
        index.Put(5, 1);
        index.Put(5, 2);
        // Each Put on the same key appends to that key's history in call order. A key that was
        // never put gives an empty sequence.
        Assert.Equal(new[] { 1, 2 }, index.GetPositions(5));
        index.Put(5, 3);
        Assert.Equal(new[] { 1, 2, 3 }, index.GetPositions(5));
        Assert.Empty(index.GetPositions(6));
    }

    [Fact]
    public void PagesRootsAndHistoriesComeBackAfterReopening()
    {
        string path = Path.Combine(folder, "pages");
        var file = new PageFile<int>(path, 4, 8);
        var roots = new SynchronizedSortedList<int, Point2>();
        // Loading a fresh file yields no roots and a last index of 0.
        file.Load(new List<int>(), roots, out int last);
        Assert.Equal(0, last);
        var page = new IndexPage<int> { LowestKey = 3, Number = file.NewPage() };
        int slot = file.NewHistory();
        // Key 3 pairs its value 30 with the history slot, while key 7 carries only a first value.
        // After reopening, the single history entry 31 is read back through Second.
        page.Entries.Add(3, new IndexPair(30, slot));
        page.Entries.Add(7, new IndexPair(70));
        file.AddToHistory(slot, 31);
        // The root maps lowest key 3 to a Point2 whose X is the page number, which is how ReadPage
        // finds the page after reopening.
        roots.Add(3, new Point2(page.Number, 2, 0));
        file.WritePage(page);
        file.SetLastIndex(5);
        file.Save(roots, new List<int>());
        file.Close();

        var reopened = new PageFile<int>(path, 4, 8);
        var reopenedRoots = new SynchronizedSortedList<int, Point2>();
        reopened.Load(new List<int>(), reopenedRoots, out last);
        Assert.Equal(5, last);
        Assert.Equal(3, reopenedRoots.KeyAt(0));
        IndexPage<int> read = reopened.ReadPage(reopenedRoots.ValueAt(0).X);
        Assert.Equal(3, read.LowestKey);
        // With no successor written, the page reports -1 as its next page.
        Assert.Equal(-1, read.NextPage);
        Assert.Equal(30, read.Entries.Get(3).First);
        Assert.Equal(70, read.Entries.Get(7).First);
        Assert.Equal(new[] { 31 }, reopened.GetHistory(read.Entries.Get(3).Second));
        // Page allocation survives the reload, so the next new page gets a different number.
        Assert.NotEqual(page.Number, reopened.NewPage());
        reopened.Close();
    }

    [Fact]
    public void RecordsComeBackAfterReopening()
    {
        string path = Path.Combine(folder, "records");
        var file = new DataFile<int>(path);
        // Write returns the record's index in sequence (0, then 1, then 2), and its last argument
        // marks the record deleted. Reopening keeps both the count and the flags, and a new write
        // appends after the existing records.
        Assert.Equal(0, file.Write(1, new byte[] { 1 }, false));
        Assert.Equal(1, file.Write(2, new byte[] { 2, 2 }, true));
        file.Close();

        var reopened = new DataFile<int>(path);
        Assert.Equal(2, reopened.GetCount());
        Assert.Equal(new byte[] { 1 }, reopened.Read(0));
        Assert.Equal(2, reopened.ReadKey(1, out bool deleted));
        Assert.True(deleted);
        Assert.Equal(new[] { false, true }, reopened.ReadAll().Select(record => record.IsDeleted));
        Assert.Equal(2, reopened.Write(3, new byte[0], false));
        reopened.Close();
    }

    [Fact]
    public void BitmapSetsRemovesOrsAndRoundTripsThroughItsWords()
    {
        var bitmap = new CompressedBitmap();
        bitmap.Set(0, true);
        // Bit 3100 is bit 0 of group 100 at 31 bits per group, which leaves groups 1 through 99
        // empty.
        bitmap.Set(31 * 100, true);
        bitmap.Set(5, true);
        bitmap.Remove(5);
        Assert.Equal(2, bitmap.CountSetBits());

        uint[] words = bitmap.GetCompressedWords(out CompressedBitmap.TYPE type);
        // A literal, one fill word for the 99 empty groups, and a literal.
        Assert.Equal(3, words.Length);
        var copy = new CompressedBitmap(type, words);
        Assert.Equal(words, copy.GetCompressedWords(out type));

        var other = new CompressedBitmap();
        // Bits 0 to 61 fill groups 0 and 1 exactly. Combined with copy's bits 0 and 3100, the
        // union holds 62 + 1 = 63 bits, because bit 0 is in both.
        for (int bit = 0; bit < 62; bit++)
            other.Set(bit, true);
        CompressedBitmap union = copy.Or(other);
        Assert.Equal(63, union.CountSetBits());
        // The two full groups become one fill word of ones.
        Assert.Equal(0xC0000002u, union.GetCompressedWords(out type)[0]);
    }
}
