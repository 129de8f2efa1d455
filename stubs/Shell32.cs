// Stand-in for the Shell's object model interop assembly (Shell32, shell32.dll), which no
// package serves: the called members only, with the type library's own GUIDs and dispatch ids,
// so that on Windows they reach the real COM objects. There is no COM on Linux, so nothing here
// runs on this machine.
using System.Runtime.InteropServices;

namespace Shell32
{
	[ComImport]
	[Guid("D8F015C0-C278-11CE-A49E-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface Shell
	{
		[DispId(0x60020002)]
		Folder NameSpace([In][MarshalAs(UnmanagedType.Struct)] object vDir);
	}

	[ComImport]
	[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface Folder
	{
		[DispId(0x60020004)]
		FolderItems Items();
	}

	[ComImport]
	[Guid("744129E0-CBE5-11CE-8350-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface FolderItems
	{
		[DispId(0x60020003)]
		FolderItem Item([In][Optional][MarshalAs(UnmanagedType.Struct)] object index);
	}

	[ComImport]
	[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface FolderItem
	{
		[DispId(0x60020005)]
		object GetLink { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(0x60020007)]
		bool IsLink { get; }
	}

	[ComImport]
	[Guid("88A05C00-F000-11CE-8350-444553540000")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface ShellLinkObject
	{
		[DispId(0x60020000)]
		string Path { get; }

		[DispId(0x60020002)]
		string Description { get; }

		[DispId(0x60020004)]
		string WorkingDirectory { get; }

		[DispId(0x60020006)]
		string Arguments { get; }

		[DispId(0x6002000D)]
		int GetIconLocation([MarshalAs(UnmanagedType.BStr)] out string pbs);
	}
}
