/*
 * Declares the COM IShellFolder interface for interop, with methods in the order of its vtable,
 * since an IUnknown-based imported interface is called by slot position. Item identifiers and
 * window handles travel as nint, and every method except CompareIDs turns a failing HRESULT into
 * an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaldaVik.Graphismes.FileThumbnail
{
	/// <summary>Expose l'interface COM IShellFolder.</summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E6-0000-0000-C000-000000000046")]
	internal interface IShellFolder
	{
		void ParseDisplayName([In] nint hwndOwner, [In] nint pbcReserved, [In][MarshalAs(UnmanagedType.LPWStr)] string lpszDisplayName, out int pchEaten, out nint ppidl, [In][Out] nint pdwAttributes);

		IEnumIDList EnumObjects([In] nint hwndOwner, [In] ShellFlags grfFlags);

		IShellFolder BindToObject([In] nint pidl, [In] nint pbcReserved, [In] ref Guid riid);

		[return: MarshalAs(UnmanagedType.Interface)]
		object BindToStorage([In] nint pidl, [In] nint pbcReserved, [In] ref Guid riid);

		/// <summary>
		/// PreserveSig hands the raw HRESULT to the caller, because it carries the comparison
		/// outcome and not only success or failure.
		/// </summary>
		[PreserveSig]
		int CompareIDs([In] nint lParam, [In] nint pidl1, [In] nint pidl2);

		[return: MarshalAs(UnmanagedType.IUnknown)]
		object CreateViewObject([In] nint hwndOwner, [In] ref Guid riid);

		void GetAttributesOf([In] int cidl, [In] ref nint apidl, [In][Out] ref AttributeFlags rgfInOut);

		[return: MarshalAs(UnmanagedType.IUnknown)]
		object GetUIObjectOf([In] nint hwndOwner, [In] int cidl, ref nint apidl, ref Guid riid, out int prgfInOut);

		void GetDisplayNameOf([In] nint pidl, [In] DisplayNameFlags uFlags, [In][Out] ref ShellName lpName);

		void SetNameOf([In] nint hwndOwner, [In] nint pidl, [In][MarshalAs(UnmanagedType.LPWStr)] string lpszName, [In] ShellFlags uFlags, out nint ppidlOut);
	}
}
