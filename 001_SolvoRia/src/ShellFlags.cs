using System;

// The shell's flag types that both programs pass to Windows, with Windows' values; compiled into
// both. Only the members the code uses are named.

/// <summary>SHCONTF: what IShellFolder.EnumObjects lists.</summary>
[Flags]
internal enum ShellFlags
{
}

/// <summary>SFGAO: the attributes IShellFolder.GetAttributesOf asks for and returns.</summary>
[Flags]
internal enum AttributeFlags
{
}

/// <summary>SHGDNF: the form of name IShellFolder.GetDisplayNameOf returns.</summary>
[Flags]
internal enum DisplayNameFlags
{
}

/// <summary>STRRET's uType: how the returned name is held.</summary>
internal enum StrRetKind
{
}

/// <summary>IEIFLAG: how IExtractImage renders the image.</summary>
[Flags]
internal enum ExtractImageFlags
{
}

/// <summary>SHGFI: what SHGetFileInfo returns.</summary>
[Flags]
internal enum ShellFileInfoFlags
{
	SysIconIndex = 0x4000,
	Icon = 0x100,
	OverlayIndex = 0x40
}
