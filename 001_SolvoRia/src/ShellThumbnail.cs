/*
 * Produces a bitmap for a file or folder through the Windows shell, preferring a real thumbnail
 * and falling back to icons. The constructor validates its arguments and calls LoadThumbnail,
 * which under one static lock resolves the item's parent shell folder and child ID, then tries the
 * image extractor, the icon extractor and finally the system icon list or file-info icon. Native
 * handles, the ID list and COM objects are freed in a finally block once the picture is in a
 * managed Bitmap, which the instance then keeps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using ZaldaVik.Graphismes.FileThumbnail;

public sealed class ShellThumbnail : IDisposable
{
	/// <summary>
	/// Created on first use and shared by every instance; all parsing and binding through it
	/// happens inside LoadThumbnail's lock.
	/// </summary>
	private static Lazy<IShellFolder> desktopFolder;
	private static object syncRoot;
	private Bitmap thumbnail;

	[DllImport("shell32.dll", EntryPoint = "SHGetDesktopFolder", CharSet = CharSet.Unicode)]
	private static extern int SHGetDesktopFolder(out IShellFolder folder);
	[DllImport("shell32.dll", EntryPoint = "#157", CharSet = CharSet.Unicode)]
	private static extern IntPtr ILCreateFromPath([MarshalAs(UnmanagedType.LPTStr)] string path);
	[DllImport("shell32.dll", EntryPoint = "#155", CharSet = CharSet.Unicode)]
	private static extern int ILFree(IntPtr pidl);
	[DllImport("shell32.dll", EntryPoint = "#18", CharSet = CharSet.Unicode)]
	private static extern IntPtr ILClone(IntPtr pidl);
	[DllImport("shell32.dll", EntryPoint = "#16", CharSet = CharSet.Unicode)]
	private static extern IntPtr ILFindLastID(IntPtr pidl);
	[DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
	private static extern IntPtr SHGetFileInfo(string path, int attributes, ref NativeFileData info, int size, ShellFileInfoFlags flags);
	[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
	private static extern bool DeleteObject(IntPtr handle);
	[DllImport("user32.dll", EntryPoint = "DestroyIcon")]
	private static extern bool DestroyIcon(IntPtr handle);
	[DllImport("comctl32.dll", EntryPoint = "ImageList_GetIcon", SetLastError = true)]
	public static extern IntPtr ImageList_GetIcon(IntPtr imageList, int index, int flags);

	/// <summary>
	/// usedSystemIcon comes back true only when neither extractor was available and the system icon
	/// list path ran.
	/// </summary>
	public ShellThumbnail(string path, int width, int height, out bool usedSystemIcon, int iconIndex)
	{
		if (string.IsNullOrEmpty(path))
			throw new ArgumentNullException(StringResources.ResolveString(916789132));
		if (width < 0)
			throw new ArgumentOutOfRangeException(StringResources.ResolveString(916789245));
		if (height < 0)
			throw new ArgumentOutOfRangeException(StringResources.ResolveString(916789226));

		thumbnail = LoadThumbnail(path, width, height, out usedSystemIcon, iconIndex);
	}

	static ShellThumbnail()
	{
		desktopFolder = new Lazy<IShellFolder>(GetDesktopFolder);
		syncRoot = new object();
	}

	/// <summary>
	/// Returns the parent folder bound as a shell folder and sets pidl to a cloned single-level ID
	/// for the item, which the caller must free.
	/// </summary>
	private IShellFolder GetShellFolder(string path, ref IntPtr pidl)
	{
		int eaten = 0;
		Guid shellFolderId = new Guid(StringResources.ResolveString(916789203));
		string parentPath;
		// GetDirectoryName returns null for a root path, so a three-character path is made
		// absolute and given a resolved parent name instead.
		if (path.Length == 3)
		{
			path = Path.GetFullPath(path);
			parentPath = StringResources.ResolveString(916788286);
		}
		else
		{
			parentPath = Path.GetDirectoryName(path);
		}

		desktopFolder.Value.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, parentPath, out eaten, out pidl, IntPtr.Zero);
		IShellFolder folder = desktopFolder.Value.BindToObject(pidl, IntPtr.Zero, ref shellFolderId);
		ILFree(pidl);

		IntPtr fullPidl = ILCreateFromPath(path);
		pidl = ILFindLastID(fullPidl);
		// ILFindLastID points into fullPidl, so the ID is cloned before fullPidl is freed.
		pidl = ILClone(pidl);
		ILFree(fullPidl);
		return folder;
	}

	/// <summary>
	/// Asks for the item's image extractor, or the folder's own when pidl is zero; any COM failure
	/// yields null so LoadThumbnail moves on to its next fallback.
	/// </summary>
	private IExtractImage GetExtractImage(IShellFolder folder, IntPtr pidl)
	{
		int reserved = 0;
		Guid extractImageId = new Guid(StringResources.ResolveString(916788233));
		try
		{
			if (pidl != IntPtr.Zero)
				return (IExtractImage)folder.GetUIObjectOf(IntPtr.Zero, 1, ref pidl, ref extractImageId, out reserved);

			return (IExtractImage)folder.CreateViewObject(IntPtr.Zero, ref extractImageId);
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Same lookup and null-on-failure contract as GetExtractImage, for an icon extractor.
	/// </summary>
	private IExtractIcon GetExtractIcon(IShellFolder folder, IntPtr pidl)
	{
		int reserved = 0;
		Guid extractIconId = new Guid(StringResources.ResolveString(916788308));
		try
		{
			if (pidl != IntPtr.Zero)
				return (IExtractIcon)folder.GetUIObjectOf(IntPtr.Zero, 1, ref pidl, ref extractIconId, out reserved);

			return (IExtractIcon)folder.CreateViewObject(IntPtr.Zero, ref extractIconId);
		}
		catch
		{
			return null;
		}
	}

	private Bitmap LoadThumbnail(string path, int width, int height, out bool usedSystemIcon, int iconIndex)
	{
		usedSystemIcon = false;
		lock (syncRoot)
		{
			int priority = 0;
			IntPtr pidl = IntPtr.Zero;
			IShellFolder folder = null;
			IExtractImage extractImage = null;
			IExtractIcon extractIcon = null;
			int index = iconIndex;
			IntPtr largeHandle = IntPtr.Zero;
			IntPtr smallHandle = IntPtr.Zero;
			NativeFileData fileInfo = default(NativeFileData);
			Bitmap bitmap = null;
			int colorDepth = 32;
			// Passed by ref to GetIconLocation, which may change it, and cast to image-extraction
			// flags in the thumbnail path.
			int flags = 44;
			// Packs width into both 16-bit halves, so 32 becomes 32 + 65536 × 32 = 2097184; height
			// plays no part here.
			int iconSize = width + 65536 * width;

			folder = GetShellFolder(path, ref pidl);
			extractImage = GetExtractImage(folder, pidl);
			try
			{
				StringBuilder location;
				if (extractImage == null)
				{
					extractIcon = GetExtractIcon(folder, pidl);
					if (extractIcon != null)
					{
						location = new StringBuilder(260);
						extractIcon.GetIconLocation(0, location, 260, ref index, ref flags);
						string iconFile = location.ToString();
						// Extracts from the reported icon file, or from the item's own path when
						// the location equals a resolved marker string; if neither handle comes
						// back, the reported file is tried as given.
						extractIcon.Extract(iconFile != StringResources.ResolveString(916788387) ? iconFile : path, index, ref largeHandle, ref smallHandle, iconSize);
						if (largeHandle == IntPtr.Zero && smallHandle == IntPtr.Zero)
						{
							extractIcon.Extract(iconFile, index, ref largeHandle, ref smallHandle, iconSize);
						}

						if (largeHandle == IntPtr.Zero)
						{
							// Without a large icon, the file-info icon with its overlay is used;
							// its handle is destroyed in the finally block.
							SHGetFileInfo(path, 0, ref fileInfo, Marshal.SizeOf(fileInfo), ShellFileInfoFlags.Icon | ShellFileInfoFlags.OverlayIndex);
							bitmap = Icon.FromHandle(fileInfo.Handle).ToBitmap();
						}
						else
						{
							bitmap = Icon.FromHandle(largeHandle).ToBitmap();
						}
					}
					else
					{
						usedSystemIcon = true;
						NativeFileData indexInfo = default(NativeFileData);
						// With this flag SHGetFileInfo returns the system image list and fills the
						// Kind field that serves as the index for ImageList_GetIcon.
						IntPtr imageList = SHGetFileInfo(path, 0, ref indexInfo, Marshal.SizeOf(indexInfo), ShellFileInfoFlags.SysIconIndex);
						IntPtr iconHandle;
						if (imageList != IntPtr.Zero)
						{
							iconHandle = ImageList_GetIcon(imageList, indexInfo.Kind, 0);
						}
						else
						{
							SHGetFileInfo(path, 0, ref fileInfo, Marshal.SizeOf(fileInfo), ShellFileInfoFlags.Icon | ShellFileInfoFlags.OverlayIndex);
							iconHandle = fileInfo.Handle;
						}

						if (iconHandle != IntPtr.Zero)
						{
							bitmap = Icon.FromHandle(iconHandle).ToBitmap();
							// Only an icon taken from the image list is destroyed here; a
							// file-info handle is left to the finally block.
							if (imageList != IntPtr.Zero)
								DestroyIcon(iconHandle);
						}
					}
				}
				else
				{
					NativeSize size = new NativeSize { Width = width, Height = height };
					location = new StringBuilder(260);
					ExtractImageFlags extractFlags = (ExtractImageFlags)flags;
					// GetLocation runs before Extract so the extractor has the requested size and
					// colour depth.
					extractImage.GetLocation(location, location.Capacity, out priority, ref size, colorDepth, ref extractFlags);
					// An extractor that throws is treated like one that returned no bitmap.
					try
					{
						largeHandle = extractImage.Extract();
					}
					catch
					{
					}

					if (largeHandle == IntPtr.Zero)
					{
						extractIcon = GetExtractIcon(folder, pidl);
						if (extractIcon != null)
						{
							location = new StringBuilder(260);
							extractIcon.GetIconLocation(0, location, 260, ref index, ref flags);
							string iconFile = location.ToString();
							extractIcon.Extract(iconFile != StringResources.ResolveString(916788387) ? iconFile : path, index, ref largeHandle, ref smallHandle, iconSize);
							if (largeHandle == IntPtr.Zero && smallHandle == IntPtr.Zero)
							{
								extractIcon.Extract(iconFile, index, ref largeHandle, ref smallHandle, iconSize);
							}

							if (largeHandle == IntPtr.Zero)
							{
								// In a 64-bit process, paths ending in either resolved suffix, one
								// being the suffix CreateShortcutFile appends, return null, and
								// the finally block still releases everything.
								if (Environment.Is64BitProcess
									&& (path.EndsWith(StringResources.ResolveString(916789977), true, null) || path.EndsWith(StringResources.ResolveString(916789009), true, null)))
								{
									return null;
								}
								SHGetFileInfo(path, 0, ref fileInfo, Marshal.SizeOf(fileInfo), ShellFileInfoFlags.Icon);
								bitmap = Icon.FromHandle(fileInfo.Handle).ToBitmap();
							}
							else
							{
								bitmap = Icon.FromHandle(largeHandle).ToBitmap();
							}
						}
						else
						{
							SHGetFileInfo(path, 0, ref fileInfo, Marshal.SizeOf(fileInfo), ShellFileInfoFlags.Icon);
							bitmap = Icon.FromHandle(fileInfo.Handle).ToBitmap();
						}
					}
					else
					{
						// Image.FromHbitmap builds a managed copy, so the GDI bitmap can be
						// deleted in the finally block.
						bitmap = Image.FromHbitmap(largeHandle);
					}
				}
			}
			finally
			{
				// Frees the cloned child pidl, the handles and the COM objects even when a shell
				// call throws or returns early.
				ILFree(pidl);

				if (bitmap != null)
					bitmap.MakeTransparent();
				// Only the image extractor hands back a bitmap; the icon extractor and the file
				// info lookup hand back icons.
				if (largeHandle != IntPtr.Zero && extractIcon != null)
					DestroyIcon(largeHandle);
				else if (largeHandle != IntPtr.Zero)
					DeleteObject(largeHandle);
				if (smallHandle != IntPtr.Zero)
					DestroyIcon(smallHandle);
				if (fileInfo.Handle != IntPtr.Zero)
					DestroyIcon(fileInfo.Handle);
				if (folder != null)
					Marshal.ReleaseComObject(folder);
				if (extractImage != null)
					Marshal.ReleaseComObject(extractImage);
				if (extractIcon != null)
					Marshal.ReleaseComObject(extractIcon);
			}

			return bitmap;
		}
	}

	public Bitmap GetThumbnail()
	{
		return thumbnail;
	}

	public void SetThumbnail(Bitmap bitmap)
	{
		thumbnail = bitmap;
	}

	/// <summary>
	/// Leaves the thumbnail undisposed; a caller that owns it calls Release(true).
	/// </summary>
	public void Dispose()
	{
		Release(false);
	}

	/// <summary>
	/// Disposes and clears the thumbnail only when asked to; false does nothing.
	/// </summary>
	public void Release(bool disposeThumbnail)
	{
		if (disposeThumbnail && thumbnail != null)
		{
			thumbnail.Dispose();
			thumbnail = null;
		}
	}

	private static IShellFolder GetDesktopFolder()
	{
		IShellFolder folder = null;
		SHGetDesktopFolder(out folder);
		return folder;
	}
}
