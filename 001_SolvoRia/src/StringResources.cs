/*
 * Resolves integer ids to strings stored in an embedded manifest resource and caches each result.
 * ResolveString first checks a StringTable while holding a lock on it. On a miss it opens the
 * resource through BufferedReader on first use and reads a header. It then seeks to a position
 * derived from the id, reads a masked length-and-flags word, unmasks the payload, optionally runs
 * Decompress on it, and turns the bytes into a string. The static constructor classifies the
 * caller from the stack, and that result, the state value and the assembly's public key token
 * decide how the bytes are unmasked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringResources
{
	/// <summary>
	/// Null until the first cache miss, and null again after the table reaches its release count.
	/// </summary>
	private static StringResources.BufferedReader reader;

	/// <summary>
	/// Used when the header's first value is zero; -1 means each record carries its own key length.
	/// </summary>
	private static short fixedKeyLength;

	/// <summary>
	/// Set when the header gives a non-zero length; that single key then serves every record.
	/// </summary>
	private static byte[] sharedKey;

	/// <summary>
	/// Written by the static constructor, then read and reset to 0 when the reader is opened.
	/// </summary>
	private static int seed;

	private static StringResources.StringTable cache;

	private static StringResources.CallerOrigin origin;

	/// <summary>
	/// Built up through setup; particular values select branches later in ResolveString.
	/// </summary>
	private static int state;

	/// <summary>
	/// Saved at setup so later misses skip the setup branch; its bytes also mask per-record keys.
	/// </summary>
	private static int streamKey;

	/// <summary>
	/// Null when the assembly has no token, since an empty token is normalised to null.
	/// </summary>
	private static byte[] publicKeyToken;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static StringResources()
	{
		int num = 1302212905;
		int num2 = -112127342 - num;
		StringResources.cache = new StringResources.StringTable(num + 112127602 + num2);
		int num3 = 1;
		StackTrace stackTrace = new StackTrace(num3, false);
		num3--;
		StackFrame frame = stackTrace.GetFrame(num3);
		int num4 = -~~-(-~~-~-~(1989550694 - num ^ num2)) ^ -~~-~-~-~(1264210521 + num - num2);
		MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
		if (frame != null)
		{
			num4 ^= -~~-(-~~-~-~(-1892593730 - num + num2));
		}
		Type type = (methodBase == null) ? null : methodBase.DeclaringType;
		if (type == typeof(RuntimeMethodHandle))
		{
			num4 ^= 1578414951 + num - num2 + num3;
			StringResources.origin |= StringResources.CallerOrigin.ReflectionInvoke;
		}
		else if (type == null)
		{
			StringResources.origin = StringResources.CallerOrigin.NoCaller | StringResources.origin;
			num4 ^= -~~-~-~-~-~(-1578385576 - num ^ num2);
		}
		else if (type.Assembly != typeof(StringResources).Assembly)
		{
			num4 ^= (-1690081925 ^ num) - num2;
			StringResources.origin |= StringResources.CallerOrigin.ForeignAssembly;
		}
		else
		{
			num4 ^= ~-~-(-~~-(-~~(-1578404708 - num ^ num2))) - num3;
			StringResources.origin = StringResources.CallerOrigin.OwnAssembly | StringResources.origin;
		}
		StringResources.seed = num4 + StringResources.seed;
	}

	/// <summary>
	/// Back-reference decoder. A control byte is read before every eight items and its bits are
	/// tested from the lowest up: a 0 bit copies one literal byte, and a 1 bit reads two bytes. The
	/// top six bits of the first give length minus 3 (3 to 66), and the low ten bits of the pair
	/// give the distance back. Example: at output position 10, bytes 0x04 0x05 copy 4 bytes from
	/// positions 5 to 8. A distance shorter than the length repeats a run, and a start before the
	/// output returns early.
	/// </summary>
	private static void Decompress(byte[] source, int offset, byte[] target)
	{
		int num = 0;
		int num2 = 0;
		int num3 = 128;
		int num4 = target.Length;
		while (num < num4)
		{
			// num3 starts at 128, so the first pass shifts it to 256 and reads a control byte
			// right away.
			if ((num3 <<= 1) == 256)
			{
				num3 = 1;
				num2 = source[offset++];
			}
			if ((num2 & num3) != 0)
			{
				int num5 = (source[offset] >> 2) + 3;
				int num6 = (source[offset] << 8 | source[offset + 1]) & 1023;
				int num7 = num - num6;
				offset += 2;
				if (num7 < 0)
				{
					return;
				}
				while ((num5 -= 1) >= 0 && num < num4)
				{
					target[num++] = target[num7++];
				}
			}
			else
			{
				target[num++] = source[offset++];
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string ResolveString(int id)
	{
		object obj = StringResources.cache;
		// One lock covers lookups, the one-time setup and every seek, because all misses share the
		// reader's stream position.
		lock (obj)
		{
			int num3 = -840172504 + -42002272;
			string text5;
			int num6;
			int num7;
			byte[] array;
			// Repeats when a record only redirects to another id, so the new id is checked in the
			// cache before it is read.
			for (;;)
			{
				text5 = StringResources.cache.Find(id);
				if (text5 != null)
				{
					return text5;
				}
				bool flag3;
				if (StringResources.reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					StringResources.state |= 841782874 - -42002272 + num3;
					StringBuilder stringBuilder = new StringBuilder();
					int num = -42002272 + -303162319 - num3;
					// The resource name is built two UTF-16 characters at a time from the halves
					// of each computed int.
					stringBuilder.Append((char)(num >> 16)).Append((char)num);
					num = -388018845 - -42002272 ^ num3;
					stringBuilder.Append((char)(num >> 16)).Append((char)num);
					num = -42002272 + -302834648 - num3;
					stringBuilder.Append((char)num).Append((char)(num >> 16));
					num = 370420846 ^ -42002272 ^ num3;
					stringBuilder.Append((char)(num >> 16)).Append((char)num);
					num = -42002272 + 1461449377 + num3;
					stringBuilder.Append((char)(num >> 16)).Append((char)num);
					num = -387101334 - -42002272 - num3;
					stringBuilder.Append((char)num).Append((char)(num >> 16));
					StringResources.reader = new StringResources.BufferedReader(executingAssembly.GetManifestResourceStream(stringBuilder.ToString()));
					int num2 = 1;
					// Repeats the static constructor's stack inspection and mixes the result into
					// state.
					StackTrace stackTrace = new StackTrace(num2, false);
					StringResources.state ^= (-42002272 ^ -907404066) + num3 | num2;
					num2--;
					StackFrame frame = stackTrace.GetFrame(num2);
					MethodBase methodBase = (frame == null) ? null : frame.GetMethod();
					StringResources.state ^= num2 + (-42002272 + -840172376 - num3);
					Type type = (methodBase == null) ? null : methodBase.DeclaringType;
					if (frame == null)
					{
						StringResources.state ^= (-907584693 ^ -42002272) + num3;
					}
					flag3 = (type == typeof(RuntimeMethodHandle));
					StringResources.state ^= -840172600 + -42002272 ^ num3;
					if (!flag3)
					{
						flag3 = (type == null);
						if (flag3)
						{
							StringResources.state ^= (-42002272 ^ -907584661) + num3;
						}
					}
					if (flag3 == (stackTrace != null))
					{
						StringResources.state = 32 ^ StringResources.state;
					}
					StringResources.state ^= -840174322 + -42002272 ^ num3 | 1 + num2;
					// The header's first Int16, unmasked, either is 0, so that a key length
					// follows, or gives the byte count of a shared key.
					short num4 = (short)(StringResources.reader.ReadInt16() ^ (short)(-~-~~-(-~~((-907297247 ^ -42002272) + num3))));
					if (num4 == 0)
					{
						StringResources.fixedKeyLength = (short)(StringResources.reader.ReadInt16() ^ (short)~-~-(-~~-~-~(924168352 + -42002272 ^ num3)));
					}
					else
					{
						StringResources.sharedKey = StringResources.reader.ReadBytes(num4);
					}
					AssemblyName name;
					try
					{
						name = executingAssembly.GetName();
					}
					catch
					{
						name = new AssemblyName(executingAssembly.FullName);
					}
					StringResources.publicKeyToken = name.GetPublicKeyToken();
					if (StringResources.publicKeyToken != null && StringResources.publicKeyToken.Length == 0)
					{
						StringResources.publicKeyToken = null;
					}
					// The seed is used once and cleared; combined with the assembly fingerprint
					// and constants, it becomes streamKey.
					num6 = StringResources.seed;
					StringResources.seed = 0;
					num6 ^= (int)AssemblyFingerprint.ComputeFingerprint();
					num6 ^= (-42002272 ^ 65708616) - num3;
					num6 ^= (-924772710 - -42002272 ^ num3) + ~-~-(-~~-~(-907283805 ^ -42002272 | num3));
					num6 ^= ~-(-~-~~-(-~~(1712249043 + -42002272 ^ num3)));
					StringResources.state = (StringResources.state & (-1175719414 ^ -42002272) + num3 ^ -924170260 - -42002272 - num3);
					StringResources.streamKey = num6;
					if (((int)StringResources.origin & ~-~-(-~~-~-~(924177028 + -42002272 | num3))) == 0)
					{
						StringResources.state = (907335714 ^ -42002272) - num3;
					}
				}
				else
				{
					num6 = StringResources.streamKey;
				}
				// For this one state value a fixed three-character string is returned without
				// reading or caching anything.
				if (StringResources.state == 840216466 - -42002272 + num3)
				{
					char[] chars = new char[]
					{
						(char)((907283840 ^ -42002272) - num3),
						'0',
						(char)(-924177104 - -42002272 ^ num3)
					};
					text5 = new string(chars);
					return text5;
				}
				// The record offset mixes the id with the stream key, and Position is set
				// absolutely, so records can be read in any order.
				int num5 = id ^ (-1740485559 ^ -42002272) + num3 ^ num6;
				num5 ^= -21103679 + -42002272 ^ num3;
				StringResources.reader.GetStream().Position = (long)num5;
				if (StringResources.sharedKey != null)
				{
					array = StringResources.sharedKey;
				}
				else
				{
					short num4;
					if (StringResources.fixedKeyLength == -1)
					{
						num4 = (short)(StringResources.reader.ReadInt16() ^ 840161843 - -42002272 + num3 ^ num5);
					}
					else
					{
						num4 = StringResources.fixedKeyLength;
					}
					if (num4 == 0)
					{
						array = null;
					}
					else
					{
						array = StringResources.reader.ReadBytes(num4);
						for (int i = 0; i != array.Length; i++)
						{
							// Each key byte is XORed with one byte of streamKey, chosen by i mod
							// 4. For i = 5, (5 & 3) << 3 = 8 selects bits 8 to 15.
							array[i] ^= (byte)(StringResources.streamKey >> ((i & 3) << 3));
						}
					}
				}
				num7 = (StringResources.reader.ReadInt32() ^ num5 ^ -~-~~-(-~~(-1453919777 + -42002272 ^ num3)) ^ num6);
				// This particular value marks a redirect record: four bytes give a new id, and the
				// loop runs again with it.
				if (num7 != (-42002272 ^ -907283562 | num3))
				{
					break;
				}
				byte[] array2 = StringResources.reader.ReadBytes(4);
				id = 1453919778 - -42002272 ^ num3 ^ num6;
				id = ((array2[2] | array2[3] << 16 | array2[0] << 8 | array2[1] << 24) ^ -id);
			}
			// flag means the payload is stored uncompressed, flag2 allows one byte per character,
			// and flag4 skips interning and caching; the mask leaves the payload length.
			bool flag = (num7 & (-42002272 ^ -166458264) - num3) == 0;
			bool flag2 = (num7 & -42002272 + -1223306600 + num3) != 0;
			bool flag4 = (num7 & 1461047960 + -42002272 + num3) != 0;
			num7 &= -42002272 ^ 971764631 ^ num3;
			byte[] array3 = ByteMixer.ApplyStreamMask(array, StringResources.reader.ReadBytes(num7));
			// Applied only when token presence matches a state test. Each byte is XORed with token
			// byte i mod 8 rotated left by 3, so a token byte of 0x21 gives 0x09.
			if ((StringResources.publicKeyToken != null) == (StringResources.state == -922569234 - -42002272 - num3))
			{
				for (int i = 0; i < num7; i++)
				{
					byte b = StringResources.publicKeyToken[7 & i];
					b = (byte)(b << 3 | b >> 5);
					array3[i] ^= b;
				}
			}
			int num8 = StringResources.state - 12;
			int num10;
			byte[] array4;
			if (flag)
			{
				array4 = array3;
				num10 = num7;
			}
			else
			{
				// A compressed payload starts with its output length in shuffled byte order: byte
				// 1 is highest, then 0, then 3, then 2. Decompress reads from offset 4.
				num10 = (array3[2] | array3[0] << 16 | array3[3] << 8 | array3[1] << 24);
				array4 = new byte[num10];
				StringResources.Decompress(array3, 4, array4);
			}
			// The one-byte form widens each byte to a char. Otherwise the bytes are read as
			// little-endian UTF-16 through Encoding.Unicode.
			if (flag2 && num8 == (-42002272 ^ 906789906 ^ num3))
			{
				char[] array5 = new char[num10];
				for (int i = 0; i < num10; i++)
				{
					array5[i] = (char)array4[i];
				}
				text5 = new string(array5);
			}
			else
			{
				text5 = Encoding.Unicode.GetString(array4, 0, array4.Length);
			}
			num8 += -924176921 - -42002272 - num3 + (3 & num8) << 5;
			// Unless num8 ends at one specific value, the decoded text is replaced by num9
			// formatted with a one-character format string.
			if (num8 != (-42002272 + -839617614 ^ num3))
			{
				int num9 = id + num7 ^ 841109072 - -42002272 + num3 ^ num8 & (907282789 ^ -42002272 ^ num3);
				StringBuilder stringBuilder2 = new StringBuilder();
				int num = -42002272 + -840172416 - num3;
				stringBuilder2.Append((char)(byte)num);
				text5 = num9.ToString(stringBuilder2.ToString());
			}
			if (!flag4)
			{
				// The interned instance is the one cached. When the count reaches a fixed number,
				// the reader and keys are released, and a later miss runs setup again.
				text5 = string.Intern(text5);
				StringResources.cache.Insert(id, text5);
				if (StringResources.cache.Count() == (907283820 ^ -42002272 ^ num3))
				{
					StringResources.reader.Close();
					StringResources.reader = null;
					StringResources.publicKeyToken = null;
					StringResources.sharedKey = null;
				}
			}
			return text5;
		}
	}

	[DefaultMember("Item")]
	internal sealed class StringTable
	{
		private StringResources.StringTable.Bucket[] buckets;

		private int count;

		public StringTable()
		{
			this.buckets = new StringResources.StringTable.Bucket[16];
		}

		/// <summary>
		/// The capacity is doubled and rounded up to a power of two, with 16 as the minimum; on
		/// overflow the table falls back to 16. Example: 20 becomes 40 and then 64 buckets.
		/// </summary>
		public StringTable(int capacity)
		{
			int num = 16;
			capacity <<= 1;
			while (num < capacity && num > 0)
			{
				num <<= 1;
			}
			if (num < 0)
			{
				num = 16;
			}
			this.buckets = new StringResources.StringTable.Bucket[num];
		}

		public int Count()
		{
			return this.count;
		}

		/// <summary>
		/// Rehashes every entry into twice as many buckets and recounts them; if doubling
		/// overflows, the table stays as it is.
		/// </summary>
		private void Grow()
		{
			StringResources.StringTable.Bucket[] array = this.buckets;
			int num = array.Length;
			int num2 = num * 2;
			if (num2 <= 0)
			{
				return;
			}
			StringResources.StringTable.Bucket[] array2 = new StringResources.StringTable.Bucket[num2];
			int num3 = 0;
			for (int i = 0; i < num; i++)
			{
				string value = array[i].Value2;
				if (value != null)
				{
					int key = array[i].Key2;
					int num4 = key & num2 - 1;
					while (array2[num4].Value2 != null)
					{
						num4++;
						if (num4 >= num2)
						{
							num4 = 0;
						}
					}
					array2[num4].Value2 = value;
					array2[num4].Key2 = key;
					num3++;
				}
			}
			this.buckets = array2;
			this.count = num3;
		}

		/// <summary>
		/// Probes from the home slot until the key matches or a free slot ends the search. A free
		/// slot has Key2 0, so looking up 0 stops there and returns its null value, the same as a
		/// miss.
		/// </summary>
		public string Find(int key)
		{
			StringResources.StringTable.Bucket[] array = this.buckets;
			int num = array.Length;
			int num2 = key & num - 1;
			string result = null;
			while (array[num2].Key2 != key)
			{
				if (array[num2].Value2 == null)
				{
					return result;
				}
				num2++;
				if (num2 >= num)
				{
					num2 = 0;
				}
			}
			result = array[num2].Value2;
			return result;
		}

		/// <summary>
		/// An existing key has its value replaced without changing the count. A new key raises the
		/// count, and with 16 buckets the ninth new key gives 9 &gt; 8, which grows the table to
		/// 32.
		/// </summary>
		public void Insert(int key, string value)
		{
			StringResources.StringTable.Bucket[] array = this.buckets;
			int num = array.Length;
			int num2 = num >> 1;
			int num3 = key & num - 1;
			bool flag;
			for (;;)
			{
				int key2 = array[num3].Key2;
				flag = array[num3].Value2 == null;
				if (key2 == key || flag)
				{
					break;
				}
				num3++;
				if (num3 >= num)
				{
					num3 = 0;
				}
			}
			array[num3].Value2 = value;
			if (flag)
			{
				array[num3].Key2 = key;
				int num4 = this.count + 1;
				this.count = num4;
				if (num4 > num2)
				{
					this.Grow();
				}
			}
		}

		internal struct Bucket
		{
			public int Key2;

			public string Value2;
		}
	}

	/// <summary>
	/// Reads little-endian numbers through a 4-byte buffer. Fill loops until all requested bytes
	/// arrive and throws EndOfStreamException at end of stream, while ReadBytes returns a shorter
	/// array instead.
	/// </summary>
	private sealed class BufferedReader
	{
		private Stream stream;

		private byte[] buffer;

		public BufferedReader(Stream stream)
		{
			this.stream = stream;
			this.buffer = new byte[4];
		}

		public Stream GetStream()
		{
			return this.stream;
		}

		public short ReadInt16()
		{
			this.Fill(2);
			// Bytes 0x34 0x12 give 0x1234.
			return (short)(this.buffer[0] | this.buffer[1] << 8);
		}

		public int ReadInt32()
		{
			this.Fill(4);
			return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
		}

		private void ThrowEndOfStream()
		{
			throw new EndOfStreamException();
		}

		private void Fill(int length)
		{
			int num = 0;
			int num2 = 0;
			if (length == 1)
			{
				num2 = this.stream.ReadByte();
				if (num2 == -1)
				{
					this.ThrowEndOfStream();
				}
				this.buffer[0] = (byte)num2;
				return;
			}
			do
			{
				num2 = this.stream.Read(this.buffer, num, length - num);
				if (num2 == 0)
				{
					this.ThrowEndOfStream();
				}
				num += num2;
			}
			while (num < length);
		}

		public void Close()
		{
			Stream stream = this.stream;
			// The field is cleared before closing, so a second Close finds null and does nothing.
			this.stream = null;
			if (stream != null)
			{
				stream.Close();
			}
			this.buffer = null;
		}

		public byte[] ReadBytes(int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			byte[] array = new byte[length];
			int num = 0;
			do
			{
				int num3 = this.stream.Read(array, num, length);
				if (num3 == 0)
				{
					break;
				}
				num += num3;
				length -= num3;
			}
			while (length > 0);
			if (num != array.Length)
			{
				byte[] array2 = new byte[num];
				Buffer.BlockCopy(array, 0, array2, 0, num);
				array = array2;
			}
			return array;
		}
	}
}
