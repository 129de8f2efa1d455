/*
 * Produces a Bitmap for a file through the Windows shell. The path is split into a parent
 * IShellFolder and a single-level child id, and the folder is asked first for an image extractor,
 * then for an icon extractor, with SHGetFileInfo or the system image list as last resort. All
 * native work runs under one static lock and starts from one lazily created desktop folder. The
 * constructor performs the whole extraction and keeps the result, which GetThumbnail returns and
 * SetThumbnail replaces. The pidl, native handles and COM objects used along the way are released
 * in CreateBitmap's finally block, so only the managed Bitmap outlives the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Text;
using ZaldaVik.Graphismes.FileThumbnail;
using System.IO;
using System.Globalization;

public sealed class ShellThumbnail : IDisposable
{
    /// <summary>
    /// Created once on first use and shared by all instances; parsing and binding for every path
    /// start from it.
    /// </summary>
    private static Lazy<IShellFolder> desktopFolder;
    /// <summary>
    /// Static, so extractions from all instances run one at a time.
    /// </summary>
    private static object syncRoot;
    private Bitmap thumbnail;

    [DllImport("shell32.dll", EntryPoint = "SHGetDesktopFolder", CharSet = CharSet.Unicode)]
    private static extern int SHGetDesktopFolder(out IShellFolder folder);

    [DllImport("shell32.dll", EntryPoint = "SHGetPathFromIDList", CharSet = CharSet.Unicode)]
    private static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

    [DllImport("shell32.dll", EntryPoint = "#157", CharSet = CharSet.Unicode)]
    private static extern IntPtr ILCreateFromPath([MarshalAs(UnmanagedType.LPTStr)] string path);

    [DllImport("shell32.dll", EntryPoint = "#155", CharSet = CharSet.Unicode)]
    private static extern int ILFree(IntPtr pidl);

    [DllImport("shell32.dll", EntryPoint = "#18", CharSet = CharSet.Unicode)]
    private static extern IntPtr ILClone(IntPtr pidl);

    [DllImport("shell32.dll", EntryPoint = "#16", CharSet = CharSet.Unicode)]
    private static extern IntPtr ILFindLastID(IntPtr pidl);

    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfoW", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string path, int fileAttributes, ref ShellFileInfo info, int infoSize, ShellFileInfoFlags flags);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    private static extern bool DeleteObject(IntPtr handle);

    [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
    private static extern bool DestroyIcon(IntPtr handle);

    [DllImport("comctl32.dll", EntryPoint = "ImageList_GetIcon", SetLastError = true)]
    public static extern IntPtr ImageList_GetIcon(IntPtr imageList, int index, int flags);

    public ShellThumbnail(string path, int width, int height, out bool isSystemIcon, int iconIndex)
    {
        // Negative sizes are rejected; zero passes through to the shell unchanged.
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException("path");
        }

        if (width < 0)
        {
            throw new ArgumentOutOfRangeException("fileSize");
        }

        if (height < 0)
        {
            throw new ArgumentOutOfRangeException("fileAttributes");
        }

        thumbnail = CreateBitmap(path, width, height, out isSystemIcon, iconIndex);
    }

    static ShellThumbnail()
    {
        desktopFolder = new Lazy<IShellFolder>(GetDesktopFolder);
        syncRoot = new object();
    }

    private IShellFolder GetParentFolder(string path, ref IntPtr pidl)
    {
        IShellFolder folder = null;
        string parentPath = null;
        int eaten = 0;
        IntPtr fullPidl;
        Guid folderId = new Guid(StringResources.ResolveString(-2069681236));

        // A three-character path, for example "C:\", is normalised with GetFullPath and parsed
        // against an empty parent path instead of its directory name.
        if (path.Length == 3)
        {
            path = Path.GetFullPath(path);
            parentPath = string.Empty;
        }
        else
        {
            parentPath = Path.GetDirectoryName(path);
        }

        // The parent path is parsed from the desktop and bound to its IShellFolder with the
        // resolved interface id; the parent pidl is not needed after BindToObject, so it is freed
        // at once.
        desktopFolder.Value.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, parentPath, out eaten, out pidl, IntPtr.Zero);
        folder = desktopFolder.Value.BindToObject(pidl, IntPtr.Zero, ref folderId);
        ILFree(pidl);
        fullPidl = ILCreateFromPath(path);
        // ILFindLastID points inside fullPidl, so the last id must be cloned before fullPidl is
        // freed; the clone is the child id GetUIObjectOf expects, and the caller frees it.
        pidl = ILFindLastID(fullPidl);
        pidl = ILClone(pidl);
        ILFree(fullPidl);

        return folder;
    }

    private IExtractImage GetExtractImage(IShellFolder folder, IntPtr pidl)
    {
        int reserved = 0;
        Guid extractImageId = new Guid("{BB2E617C-0920-11D1-9A0B-00C04FC2D6C1}");

        try
        {
            // GetUIObjectOf asks for the extractor of the one child item; with no child id the
            // folder's own view object is asked instead. Any failure, including a failed cast,
            // gives null, so the caller falls back to icons.
            if (pidl != IntPtr.Zero)
            {
                return (IExtractImage) folder.GetUIObjectOf(IntPtr.Zero, 1, ref pidl, ref extractImageId, out reserved);
            }
            else
            {
                object viewObject = folder.CreateViewObject(IntPtr.Zero, ref extractImageId);
                return (IExtractImage) viewObject;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private IExtractIcon GetExtractIcon(IShellFolder folder, IntPtr pidl)
    {
        int reserved = 0;
        Guid extractIconId = new Guid("{000214FA-0000-0000-C000-000000000046}");

        try
        {
            // Same pattern as GetExtractImage with the icon extractor's interface id; a null
            // result sends CreateBitmap to the system image list or SHGetFileInfo.
            if (pidl != IntPtr.Zero)
            {
                return (IExtractIcon) folder.GetUIObjectOf(IntPtr.Zero, 1, ref pidl, ref extractIconId, out reserved);
            }
            else
            {
                object viewObject = folder.CreateViewObject(IntPtr.Zero, ref extractIconId);
                return (IExtractIcon) viewObject;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    private Bitmap CreateBitmap(string path, int width, int height, out bool isSystemIcon, int iconIndex)
    {
        // The whole extraction runs under the shared lock, so a call waits for any other thread's
        // extraction to finish.
        lock (syncRoot)
        {
            int locationFlags = 0;
            NativeSize size;
            IntPtr pidl = IntPtr.Zero;
            IShellFolder folder = null;
            IExtractImage extractImage = null;
            IExtractIcon extractIcon = null;
            StringBuilder location;
            // index starts as the caller's iconIndex; GetIconLocation may overwrite it before
            // Extract uses it.
            int index = iconIndex;
            IntPtr largeIcon = IntPtr.Zero;
            IntPtr smallIcon = IntPtr.Zero;
            ShellFileInfo info = new ShellFileInfo();
            Bitmap bitmap = null;
            int colorDepth = 32;
            int flags = 44;
            string iconFile;
            ShellFileInfo systemInfo;
            IntPtr imageList;
            IntPtr iconHandle;
            ExtractImageFlags extractFlags;

            isSystemIcon = false;
            // pidl receives the child id this method now owns; the finally block frees it.
            folder = GetParentFolder(path, ref pidl);
            extractImage = GetExtractImage(folder, pidl);

            try
            {
                // Branch for a folder that offers no image extractor: the icon extractor is tried
                // first, otherwise the system image list.
                if (extractImage == null)
                {
                    extractIcon = GetExtractIcon(folder, pidl);

                    if (extractIcon != null)
                    {
                        location = new StringBuilder(260);
                        extractIcon.GetIconLocation(0, location, 260, ref index, ref flags);
                        iconFile = location.ToString();
                        // When the location is "*" the file path is passed instead. The size
                        // argument repeats width in both 16-bit halves: width 48 gives 48 + 65536
                        // × 48 = 3145776, that is 0x00300030, asking for 48-pixel large and small
                        // icons.
                        extractIcon.Extract(iconFile != "*" ? iconFile : path, index, ref largeIcon, ref smallIcon, width + (65536 * width));
                        if (largeIcon == IntPtr.Zero && smallIcon == IntPtr.Zero)
                        {
                            // If both handles are still empty, the raw location string, even "*",
                            // is tried once more.
                            extractIcon.Extract(iconFile, index, ref largeIcon, ref smallIcon, width + (65536 * width));
                        }

                        if (largeIcon == IntPtr.Zero)
                        {
                            // Fallback through SHGetFileInfo; the icon it leaves in
                            // info.IconHandle is destroyed in the finally block.
                            SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), ShellFileInfoFlags.Icon | ShellFileInfoFlags.OverlayIndex);
                            // ToBitmap copies the icon into a new Bitmap, so the handle can be
                            // destroyed afterwards.
                            bitmap = System.Drawing.Icon.FromHandle(info.IconHandle).ToBitmap();
                        }
                        else
                        {
                            bitmap = System.Drawing.Icon.FromHandle(largeIcon).ToBitmap();
                        }
                    }
                    else
                    {
                        // Reaching here means neither extractor was available, so the caller is
                        // told the result is a generic system icon.
                        isSystemIcon = true;
                        systemInfo = new ShellFileInfo();
                        // With SysIconIndex the call returns the system image list handle and
                        // writes the item's index into systemInfo.IconIndex.
                        imageList = SHGetFileInfo(path, 0, ref systemInfo, Marshal.SizeOf(systemInfo), ShellFileInfoFlags.SysIconIndex);
                        iconHandle = default(IntPtr);
                        if (imageList != IntPtr.Zero)
                        {
                            iconHandle = ShellThumbnail.ImageList_GetIcon(imageList, systemInfo.IconIndex, 0);
                        }
                        else
                        {
                            ShellThumbnail.SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), ShellFileInfoFlags.Icon | ShellFileInfoFlags.OverlayIndex);
                            iconHandle = info.IconHandle;
                        }

                        if (iconHandle != IntPtr.Zero)
                        {
                            bitmap = System.Drawing.Icon.FromHandle(iconHandle).ToBitmap();
                            // Only the icon copied out of the image list is destroyed here; an
                            // icon from the SHGetFileInfo branch sits in info.IconHandle and is
                            // destroyed in the finally block, so destroying it here as well would
                            // free it twice.
                            if (imageList != IntPtr.Zero)
                            {
                                DestroyIcon(iconHandle);
                            }
                        }
                    }
                }
                else
                {
                    // Branch with an image extractor: the requested size and 32-bit depth go to
                    // GetLocation before Extract, which hands back a bitmap handle.
                    size.Width = width;
                    size.Height = height;
                    location = new StringBuilder(260);
                    extractFlags = (ExtractImageFlags) flags;
                    extractImage.GetLocation(location, location.Capacity, out locationFlags, ref size, colorDepth, ref extractFlags);

                    try
                    {
                        // A failed Extract is swallowed, leaving largeIcon zero so the icon paths
                        // below take over.
                        largeIcon = extractImage.Extract();
                    }
                    catch
                    {
                    }

                    if (largeIcon == IntPtr.Zero)
                    {
                        // This fallback repeats the no-extractor icon path, except that
                        // SHGetFileInfo asks for Icon alone, without OverlayIndex, and a missing
                        // icon extractor goes straight to SHGetFileInfo instead of the system
                        // image list.
                        extractIcon = GetExtractIcon(folder, pidl);

                        if (extractIcon != null)
                        {
                            location = new StringBuilder(260);
                            extractIcon.GetIconLocation(0, location, 260, ref index, ref flags);
                            iconFile = location.ToString();
                            extractIcon.Extract(iconFile != "*" ? iconFile : path, index, ref largeIcon, ref smallIcon, width + (65536 * width));
                            if (largeIcon == IntPtr.Zero && smallIcon == IntPtr.Zero)
                            {
                                extractIcon.Extract(iconFile, index, ref largeIcon, ref smallIcon, width + (65536 * width));
                            }

                            if (largeIcon == IntPtr.Zero)
                            {
                                // In a 64-bit process an .exe or .cpl with no extracted icon
                                // returns null.
                                if (Environment.Is64BitProcess)
                                {
                                    if (path.EndsWith(".exe", true, (CultureInfo) null) || path.EndsWith(".cpl", true, (CultureInfo) null))
                                    {
                                        return null;
                                    }
                                }

                                SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), ShellFileInfoFlags.Icon);
                                bitmap = System.Drawing.Icon.FromHandle(info.IconHandle).ToBitmap();
                            }
                            else
                            {
                                bitmap = System.Drawing.Icon.FromHandle(largeIcon).ToBitmap();
                            }
                        }
                        else
                        {
                            SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), ShellFileInfoFlags.Icon);
                            bitmap = System.Drawing.Icon.FromHandle(info.IconHandle).ToBitmap();
                        }
                    }
                    else
                    {
                        // FromHbitmap copies the pixels; extractIcon is still null on this path,
                        // so the finally block deletes the handle with DeleteObject.
                        bitmap = Image.FromHbitmap(largeIcon);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The child id from GetParentFolder, the handles and the COM objects are freed even
                // when extraction throws or returns early.
                ILFree(pidl);

                if (bitmap != null)
                {
                    // Runs on every exit, including the 64-bit early return, where bitmap is still
                    // null and this is skipped.
                    bitmap.MakeTransparent();
                }

                // Only the image extractor hands back a bitmap; the icon extractor and the file
                // info lookup hand back icons.
                if (largeIcon != IntPtr.Zero)
                {
                    if (extractIcon != null)
                        DestroyIcon(largeIcon);
                    else
                        DeleteObject(largeIcon);
                }

                if (smallIcon != IntPtr.Zero)
                {
                    DestroyIcon(smallIcon);
                }

                // Set only by the SHGetFileInfo calls that ask for Icon; on other paths the struct
                // keeps its zero handle and this is skipped.
                if (info.IconHandle != IntPtr.Zero)
                {
                    DestroyIcon(info.IconHandle);
                }

                if (folder != null)
                {
                    // ReleaseComObject drops the runtime wrapper's reference now instead of
                    // waiting for finalization.
                    Marshal.ReleaseComObject(folder);
                }

                if (extractImage != null)
                {
                    Marshal.ReleaseComObject(extractImage);
                }

                if (extractIcon != null)
                {
                    Marshal.ReleaseComObject(extractIcon);
                }
            }

            return bitmap;
        }
    }

    public Bitmap GetThumbnail()
    {
        // Returns the bitmap built by the constructor, or whatever SetThumbnail stored; null when
        // extraction produced nothing.
        return thumbnail;
    }

    public void SetThumbnail(Bitmap bitmap)
    {
        // Replaces the reference without disposing the previous bitmap; whoever held the old one
        // stays responsible for it.
        thumbnail = bitmap;
    }

    public void Dispose()
    {
        ReleaseBitmap(false);
    }

    public void ReleaseBitmap(bool disposing)
    {
        // Only with disposing true is the bitmap disposed and the field cleared, after which
        // GetThumbnail returns null.
        if (disposing && thumbnail != null)
        {
            thumbnail.Dispose();
            thumbnail = null;
        }
    }

    private static IShellFolder GetDesktopFolder()
    {
        // Runs once, on the first Value access of desktopFolder.
        IShellFolder folder = null;
        SHGetDesktopFolder(out folder);
        return folder;
    }
}
