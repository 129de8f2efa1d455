/*
 * Native string-return record: a format tag plus an inline 260-character text buffer.
 */
using System.Runtime.InteropServices;

internal struct ShellItemName
{
	public StrRetKind Format;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
	public string Text;
}
