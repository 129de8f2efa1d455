/*
 * Converts between primitive numbers and byte arrays, compares byte arrays through the C runtime's
 * memcmp, and wraps UTF-8 text conversion. The plain Read and GetBytes methods read or write in
 * the machine's own byte order through pointers. The Endian variants reverse a copied slice first
 * when BigEndian is set, so on a little-endian machine BigEndian false means little-endian.
 */
using System;
using System.Runtime.InteropServices;

static class ByteConverter
{
	[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
	static extern int memcmp(byte[] b1, byte[] b2, int count);

	public static BufferPool Shared = new BufferPool();
	/// <summary>
	/// Compares only the first min(length) bytes, so an array that is a prefix of the other
	/// compares equal: {1,2} against {1,2,3} gives 0. A negative result means the first array sorts
	/// first.
	/// </summary>
	public static int CompareBytes(byte[] keyInVariable, byte[] Key_INDEXCourant)
	{
		int minCount = keyInVariable.Length;
		if (minCount > Key_INDEXCourant.Length)
			minCount = Key_INDEXCourant.Length;

		return memcmp(keyInVariable, Key_INDEXCourant, minCount);
	}

	internal static int ReadInt32Endian(byte[] EnTeteOU, int cur, bool BigEndian)
	{
		if (BigEndian)
		{
			// The four bytes are copied so the caller's array is never reversed in place.
			byte[] bigINT = new byte[4];
			Buffer.BlockCopy(EnTeteOU, cur, bigINT, 0, 4);
			Array.Reverse(bigINT);
			return ReadInt32(bigINT, 0);
		}
		return ReadInt32(EnTeteOU, cur);
	}

	internal unsafe static int ReadInt32(byte[] EnTeteOU, int cur)
	{
		// Pinning keeps the array still while the bytes starting at cur are read as one int.
		fixed (byte* pEnTete = &EnTeteOU[cur])
		{
			return *(int*)pEnTete;
		}
	}

	internal static long ReadInt64Endian(byte[] EnTeteOU, int cur, bool BigEndian)
	{
		if (BigEndian)
		{
			byte[] bigINT = new byte[8];
			Buffer.BlockCopy(EnTeteOU, cur, bigINT, 0, 8);
			Array.Reverse(bigINT);
			return ReadInt64(bigINT, 0);
		}
		return ReadInt64(EnTeteOU, cur);
	}

	internal unsafe static long ReadInt64(byte[] EnTeteOU, int cur)
	{
		fixed (byte* pEnTete = &EnTeteOU[cur])
		{
			return *(long*)pEnTete;
		}
	}

	internal static short ReadInt16Endian(byte[] EnTeteOU, int cur, bool BigEndian)
	{
		if (BigEndian)
		{
			byte[] bigINT = new byte[2];
			Buffer.BlockCopy(EnTeteOU, cur, bigINT, 0, 2);
			Array.Reverse(bigINT);
			return ReadInt16(bigINT, 0);
		}
		return ReadInt16(EnTeteOU, cur);
	}

	internal unsafe static short ReadInt16(byte[] EnTeteOU, int cur)
	{
		fixed (byte* pEnTete = &EnTeteOU[cur])
		{
			return *(short*)pEnTete;
		}
	}

	internal unsafe static byte[] GetBytesInt64(long valeur, bool BigEndian)
	{
		byte[] Q = new byte[8];
		fixed (byte* pQ = Q)
		{
			*(long*)pQ = valeur;
		}
		if (BigEndian)
			Array.Reverse(Q);

		return Q;
	}

	#region transformation Chiffres INT à OCTETS 
	/// <summary>
	/// Example: GetBytesInt32(1, true) on a little-endian machine writes {1,0,0,0}, then reverses
	/// it to {0,0,0,1}.
	/// </summary>
	public unsafe static byte[] GetBytesInt32(int valeur, bool BigEndian)
	{
		byte[] X = new byte[4];
		fixed (byte* p = X)
		{
			*(int*)p = valeur;
		}
		if (BigEndian)
			Array.Reverse(X);

		return X;
	}
	#endregion
	#region Constructeur d'OCTETS de short
	public unsafe static byte[] GetBytesInt16(short valeur, bool BigEndian)
	{
		byte[] octets = new byte[2];
		fixed (byte* pOctets = octets)
		{
			*(short*)pOctets = valeur;
		}
		if (BigEndian)
			Array.Reverse(octets);

		return octets;
	}
	#endregion
	#region FABRICATION STRING
	public static byte[] GetUtf8Bytes(string texte)
	{
		return System.Text.Encoding.UTF8.GetBytes(texte);
	}

	/// <summary>
	/// longueur is a short, so at most 32767 bytes are decoded per call.
	/// </summary>
	internal static string GetUtf8String(byte[] octets, int départ, short longueur)
	{
		return System.Text.Encoding.UTF8.GetString(octets, départ, longueur);
	}
	#endregion

}
