using System.Collections.Generic;

/// <summary>
/// Bit set saved as word-aligned hybrid (WAH) words: a literal word holds 31 bits under a clear
/// top bit; a fill word has the top bit set, bit 30 the fill value and the low 30 bits the number
/// of 31-bit groups it stands for. In memory the groups are kept plain, one per word.
/// </summary>
internal sealed class CompressedBitmap
{
	internal enum TYPE : byte
	{
		WAH = 1
	}

	private const uint FillFlag = 0x80000000;
	private const uint FillOnes = 0x40000000;
	private const uint GroupBits = 0x7FFFFFFF;
	private const uint MaxRun = 0x3FFFFFFF;

	private List<uint> groups = new List<uint>();

	public CompressedBitmap()
	{
	}

	public CompressedBitmap(TYPE type, uint[] words)
	{
		foreach (uint word in words)
		{
			if ((word & FillFlag) == 0)
			{
				groups.Add(word);
				continue;
			}
			uint fill = (word & FillOnes) != 0 ? GroupBits : 0;
			for (uint i = word & MaxRun; i > 0; i--)
			{
				groups.Add(fill);
			}
		}
	}

	public CompressedBitmap Copy()
	{
		CompressedBitmap copy = new CompressedBitmap();
		copy.groups.AddRange(groups);
		return copy;
	}

	public void Set(int index, bool value)
	{
		int group = index / 31;
		uint bit = 1u << (index % 31);
		while (groups.Count <= group)
		{
			groups.Add(0);
		}
		groups[group] = value ? groups[group] | bit : groups[group] & ~bit;
	}

	public void Remove(int index)
	{
		if (index / 31 < groups.Count)
		{
			Set(index, false);
		}
	}

	/// <summary>
	/// Drops the trailing groups that hold no set bit.
	/// </summary>
	public void Compact()
	{
		int count = groups.Count;
		while (count > 0 && groups[count - 1] == 0)
		{
			count--;
		}
		groups.RemoveRange(count, groups.Count - count);
	}

	public CompressedBitmap Or(CompressedBitmap other)
	{
		CompressedBitmap result = new CompressedBitmap();
		for (int i = 0; i < System.Math.Max(groups.Count, other.groups.Count); i++)
		{
			result.groups.Add((i < groups.Count ? groups[i] : 0) | (i < other.groups.Count ? other.groups[i] : 0));
		}
		return result;
	}

	public uint[] GetCompressedWords(out TYPE type)
	{
		type = TYPE.WAH;
		List<uint> words = new List<uint>();
		for (int i = 0; i < groups.Count;)
		{
			uint group = groups[i];
			int run = 1;
			if (group == 0 || group == GroupBits)
			{
				while (i + run < groups.Count && groups[i + run] == group && run < MaxRun)
				{
					run++;
				}
			}
			words.Add(run == 1 && group != 0 && group != GroupBits ? group : FillFlag | (group == 0 ? 0 : FillOnes) | (uint)run);
			i += run;
		}
		return words.ToArray();
	}

	public int CountSetBits()
	{
		int count = 0;
		foreach (uint group in groups)
		{
			for (uint bits = group; bits != 0; bits &= bits - 1)
			{
				count++;
			}
		}
		return count;
	}
}
