/*
 * COM interop declarations for native shell interfaces: browsing folders, enumerating item IDs,
 * extracting thumbnails and locating icons. Each interface derives from IUnknown and is identified
 * by its GUID. Because the runtime calls the methods by slot position, their declaration order
 * must follow the native interface order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ZaldaVik.Graphismes.FileThumbnail {
[Guid("000214E6-0000-0000-C000-000000000046")]
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IShellFolder
{
	/// <summary>
	/// The item ID returned in ppidl is allocated by the shell and must be freed by the caller.
	/// </summary>
	void ParseDisplayName([In] IntPtr hwndOwner, [In] IntPtr pbcReserved, [In][MarshalAs(UnmanagedType.LPWStr)] string lpszDisplayName, out int pchEaten, out IntPtr ppidl, [In][Out] IntPtr pdwAttributes);
	IEnumIDList EnumObjects([In] IntPtr hwndOwner, [In] ShellFlags grfFlags);
	IShellFolder BindToObject([In] IntPtr pidl, [In] IntPtr pbcReserved, [In] ref Guid riid);
	[return: MarshalAs(UnmanagedType.Interface)]
	object BindToStorage([In] IntPtr pidl, [In] IntPtr pbcReserved, [In] ref Guid riid);
	/// <summary>
	/// PreserveSig returns the raw HRESULT, whose code part carries the ordering of the two items,
	/// instead of turning it into an exception.
	/// </summary>
	[PreserveSig]
	int CompareIDs([In] IntPtr lParam, [In] IntPtr pidl1, [In] IntPtr pidl2);
	[return: MarshalAs(UnmanagedType.IUnknown)]
	object CreateViewObject([In] IntPtr hwndOwner, [In] ref Guid riid);
	
	/// <summary>
	/// A single item ID is passed by reference. rgfInOut carries the requested attributes in and
	/// the ones that hold out.
	/// </summary>
	void GetAttributesOf([In] int cidl, [In] ref IntPtr apidl, [In, Out] ref AttributeFlags rgfInOut);
	
	[return: MarshalAs(UnmanagedType.IUnknown)]
	object GetUIObjectOf([In] IntPtr hwndOwner, [In] int cidl, ref IntPtr apidl, ref Guid riid, out int prgfInOut);

	/// <summary>
	/// Fills a ShellItemName, whose Format field says how the returned text is stored.
	/// </summary>
	void GetDisplayNameOf([In] IntPtr pidl, [In] DisplayNameFlags uFlags, [In, Out] ref ShellItemName lpName);
	void SetNameOf([In] IntPtr hwndOwner, [In] IntPtr pidl, [In, MarshalAs(UnmanagedType.LPWStr)] string lpszName, [In] ShellFlags uFlags, out IntPtr ppidlOut);
}

[Guid("000214F2-0000-0000-C000-000000000046")]
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IEnumIDList
{
	/// <summary>
	/// PreserveSig lets the caller see S_FALSE at the end of the list instead of an exception.
	/// Because rgelt is a single reference, celt should be 1.
	/// </summary>
	[PreserveSig]
	int Next([In] int celt, [In][Out] ref IntPtr rgelt, [In][Out] ref int pceltFetched);
	void Skip([In] int celt);
	void Reset();
	[return: MarshalAs(UnmanagedType.Interface)]
	IEnumIDList Clone();
}

[ComImport]
[Guid("BB2E617C-0920-11D1-9A0B-00C04FC2D6C1")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IExtractImage
{
	/// <summary>
	/// PreserveSig keeps status codes such as pending extraction as return values. cch is the
	/// capacity of pszPathBuffer.
	/// </summary>
	[PreserveSig]
	int GetLocation([In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPathBuffer, [In] int cch, out int pdwPriority, [In] ref NativeSize prgSize, [In] int dwRecClrDepth, [In] ref ExtractImageFlags pdwFlags);
	/// <summary>
	/// Returns a bitmap handle that the caller owns.
	/// </summary>
	IntPtr Extract();
}

[Guid("000214FA-0000-0000-C000-000000000046")]
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IExtractIcon
{
	void GetIconLocation([In] int uFlags, [In][Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder szIconFile, [In] int cchMax, [In][Out] ref int piIndex, [In][Out] ref int pwFlags);
	void Extract([In][MarshalAs(UnmanagedType.LPWStr)] string pszFile, [In] int nIconIndex, [In][Out] ref IntPtr phiconLarge, [In][Out] ref IntPtr phiconSmall, [In] int nIconSize);
}
}
