/*
 * Marshalling layout for a native file-information record: an icon handle, an icon index,
 * attributes, and inline 260- and 80-character name buffers.
 */
using System;
using System.Runtime.InteropServices;

internal struct ShellFileInfo
{
	public IntPtr IconHandle;
	public int IconIndex;
	public int Attributes;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string DisplayName;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
	public string TypeName;
}
