using System;
using System.Runtime.InteropServices;

/// <summary>Icône dans Win32.</summary>
internal struct NativeFileData
{
	/// <summary>Handle de l'icône.</summary>
	public nint Handle;

	/// <summary>Index de l'image.</summary>
	public int Kind;

	/// <summary>
	/// Fields follow the native layout; order and sizes must stay as they are for marshalling.
	/// </summary>
	public int Size;

	/// <summary>
	/// Fixed 260 characters, the classic path limit; longer text is truncated.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string Path;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
	public string DisplayName;
}
