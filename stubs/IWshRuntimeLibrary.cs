// Stand-in for the Windows Script Host object model's interop assembly (IWshRuntimeLibrary,
// wshom.ocx and scrrun.dll), which no package serves: the called members only, with the type
// library's own GUIDs and dispatch ids, so that on Windows they reach the real COM objects.
// There is no COM on Linux, so nothing here runs on this machine.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	[ComImport]
	[Guid("41904400-BE18-11D3-A28B-00104BD35090")]
	[CoClass(typeof(WshShellClass))]
	internal interface WshShell : IWshShell
	{
	}

	[ComImport]
	[Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
	[ClassInterface(ClassInterfaceType.None)]
	internal class WshShellClass
	{
	}

	[ComImport]
	[Guid("41904400-BE18-11D3-A28B-00104BD35090")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IWshShell
	{
		[DispId(1002)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object CreateShortcut([In][MarshalAs(UnmanagedType.BStr)] string PathLink);
	}

	[ComImport]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IWshShortcut
	{
		[DispId(1000)]
		string Arguments { get; set; }

		[DispId(1001)]
		string Description { get; set; }

		[DispId(1003)]
		string IconLocation { get; set; }

		[DispId(1005)]
		string TargetPath { get; set; }

		[DispId(1007)]
		string WorkingDirectory { get; set; }

		[DispId(2001)]
		void Save();
	}

	[ComImport]
	[Guid("C7C3F5A1-88A3-11D0-ABCB-00A0C90FFFC0")]
	internal interface IDriveCollection
	{
	}

	[ComImport]
	[Guid("C7C3F5A1-88A3-11D0-ABCB-00A0C90FFFC0")]
	internal interface Drives : IDriveCollection
	{
	}

	[ComImport]
	[Guid("C7C3F5A4-88A3-11D0-ABCB-00A0C90FFFC0")]
	internal interface IFile
	{
	}

	[ComImport]
	[Guid("C7C3F5A4-88A3-11D0-ABCB-00A0C90FFFC0")]
	internal interface File : IFile
	{
	}

	[ComImport]
	[Guid("53BAD8C1-E718-11CF-893D-00A0C9054228")]
	internal interface TextStream
	{
	}

	internal enum IOMode
	{
		ForReading = 1
	}

	internal enum TristateFormat
	{
		TristateFalse = 0
	}
}
