/*
 * Defines a sequential width and height integer pair for native interop.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
internal struct NativeSize
{
	public int Width;

	public int Height;
}
