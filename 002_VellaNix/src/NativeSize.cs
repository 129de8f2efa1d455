/*
 * Lays out a width and a height as two consecutive 32-bit integers.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
internal struct NativeSize
{
	public int Width;
	public int Height;
}
