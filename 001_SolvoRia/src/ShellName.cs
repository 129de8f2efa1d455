/*
 * Holds a kind tag and a fixed 260-character name string.
 */
using System.Runtime.InteropServices;

internal struct ShellName
{
	public StrRetKind Kind;

	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string Name;
}
