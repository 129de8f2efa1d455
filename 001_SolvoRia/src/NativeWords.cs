/*
 * Splits the low 32 bits of a native value into 16-bit halves: low bits 0x80010002 give high word
 * 0x8001 and low word 0x0002.
 */
using System;

internal static class NativeWords
{
	public static uint GetHighWord(IntPtr value)
	{
		if (((int)value & int.MinValue) == int.MinValue)
		{
			return (uint)(int)value >> 16;
		}
		return ((uint)(int)value >> 16) & 65535;
	}

	public static uint GetLowWord(IntPtr value)
	{
		return (uint)((int)value & 65535);
	}
}
