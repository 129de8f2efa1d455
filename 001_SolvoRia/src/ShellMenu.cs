/*
 * Turns the files' names into shell item IDs relative to their folder and asks that folder for the
 * items' IContextMenu. It fills a Win32 popup menu from that menu, tracks it at the point and
 * hands the chosen entry back to the same IContextMenu as a verb offset. The finally block
 * releases the menu handle and every item ID, whether a command ran or a call threw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using ZaldaVik.Graphismes.FileThumbnail;

/// <summary>
/// The Explorer context menu of some files of one folder: shown at a screen point, and the chosen
/// command run by the shell.
/// </summary>
internal sealed class ShellMenu
{
	private const uint CMF_EXPLORE = 0x4;
	private const uint TPM_RETURNCMD = 0x100;
	private const int SW_SHOWNORMAL = 1;
	/// <summary>
	/// Command ids start at 1 because TrackPopupMenuEx with TPM_RETURNCMD returns 0 when the menu
	/// closes with nothing chosen.
	/// </summary>
	private const int FirstCommand = 1;
	private static Guid IID_IShellFolder = new Guid(StringResources.ResolveString(916789203));
	private static Guid IID_IContextMenu = new Guid("000214E4-0000-0000-C000-000000000046");

	[DllImport("shell32.dll")]
	private static extern int SHGetDesktopFolder(out IShellFolder folder);
	[DllImport("user32.dll")]
	private static extern IntPtr CreatePopupMenu();
	[DllImport("user32.dll")]
	private static extern bool DestroyMenu(IntPtr menu);
	[DllImport("user32.dll")]
	private static extern int TrackPopupMenuEx(IntPtr menu, uint flags, int x, int y, IntPtr window, IntPtr parameters);

	/// <summary>
	/// The files must share one folder, the folder of the first.
	/// </summary>
	internal void Show(FileInfo[] files, System.Drawing.Point point)
	{
		IntPtr window = Process.GetCurrentProcess().MainWindowHandle;
		IShellFolder desktop;
		SHGetDesktopFolder(out desktop);
		int eaten;
		IntPtr folderPidl;
		desktop.ParseDisplayName(window, IntPtr.Zero, files[0].DirectoryName, out eaten, out folderPidl, IntPtr.Zero);
		IntPtr[] pidls = new IntPtr[files.Length];
		IntPtr menu = IntPtr.Zero;
		try
		{
			IShellFolder folder = desktop.BindToObject(folderPidl, IntPtr.Zero, ref IID_IShellFolder);
			for (int i = 0; i < files.Length; i++)
			{
				folder.ParseDisplayName(window, IntPtr.Zero, files[i].Name, out eaten, out pidls[i], IntPtr.Zero);
			}
			int reserved;
			// Passing pidls[0] by reference hands over the whole array of item IDs, all relative
			// to folder.
			IContextMenu contextMenu = (IContextMenu)folder.GetUIObjectOf(window, pidls.Length, ref pidls[0], ref IID_IContextMenu, out reserved);
			menu = CreatePopupMenu();
			contextMenu.QueryContextMenu(menu, 0, FirstCommand, 0x7FFF, CMF_EXPLORE);
			int command = TrackPopupMenuEx(menu, TPM_RETURNCMD, point.X, point.Y, window, IntPtr.Zero);
			if (command >= FirstCommand)
			{
				CommandInfo info = new CommandInfo();
				// Size must hold the marshaled size of the structure.
				info.Size = Marshal.SizeOf(typeof(CommandInfo));
				info.Window = window;
				// The verb is the chosen id's offset from FirstCommand, so id 5 becomes verb 4.
				info.Verb = (IntPtr)(command - FirstCommand);
				info.Directory = files[0].DirectoryName;
				info.Show = SW_SHOWNORMAL;
				contextMenu.InvokeCommand(ref info);
			}
		}
		finally
		{
			if (menu != IntPtr.Zero)
			{
				DestroyMenu(menu);
			}
			foreach (IntPtr pidl in pidls)
			{
				Marshal.FreeCoTaskMem(pidl);
			}
			Marshal.FreeCoTaskMem(folderPidl);
		}
	}

	/// <summary>CMINVOKECOMMANDINFO.</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	private struct CommandInfo
	{
		public int Size;
		public int Mask;
		public IntPtr Window;
		public IntPtr Verb;
		public string Parameters;
		public string Directory;
		public int Show;
		public int HotKey;
		public IntPtr Icon;
	}

	/// <summary>
	/// The first methods of the COM interface IContextMenu, in vtable order.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E4-0000-0000-C000-000000000046")]
	private interface IContextMenu
	{
		/// <summary>
		/// PreserveSig makes each method return its HRESULT instead of throwing on failure.
		/// </summary>
		[PreserveSig]
		int QueryContextMenu(IntPtr menu, uint index, uint firstCommand, uint lastCommand, uint flags);

		[PreserveSig]
		int InvokeCommand(ref CommandInfo info);
	}
}
