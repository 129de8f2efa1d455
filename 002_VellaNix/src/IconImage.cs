/*
 * Holds one picture in up to three forms (an icon, a bitmap and PNG bytes), starting from
 * whichever form a constructor receives and converting on demand. GetBitmap is the hub: GetIcon
 * and GetBytes are built from the bitmap, and GetBitmap itself derives from the icon first, then
 * from the bytes. Each result is cached in its field, so a conversion runs at most once until
 * Dispose clears the icon and bitmap. Static helpers load and save PNG data and pull images from a
 * file's associated icon or its shell thumbnail.
 */
using System;
using System.IO;

internal sealed partial class IconImage : IDisposable
{
    private System.Drawing.Icon icon;
    private System.Drawing.Bitmap pngBits;
    private byte[] pngBytes;

    internal IconImage(System.Drawing.Bitmap bitmap_)
    {
        // The bitmap is kept as given, so Dispose will dispose the caller's object.
        pngBits = bitmap_;
    }

    internal IconImage(System.Drawing.Image image_)
    {
        // Copies the image, so the caller may dispose its own image independently.
        pngBits = new System.Drawing.Bitmap(image_);
    }

    internal IconImage(byte[] pngBytes_)
    {
        pngBytes = pngBytes_;
    }

    internal IconImage(Stream pngStream_)
    {
        pngBits = LoadBitmap(pngStream_);
    }

    internal IconImage(System.Drawing.Icon icon_)
    {
        icon = icon_;
    }

    internal System.Drawing.Icon GetIcon()
    {
        // GetBitmap fills pngBits from the icon or the bytes first. ToTransparentIcon then turns
        // white pixels transparent in that cached bitmap itself.
        if ((icon == null) && (GetBitmap() != null))
        {
            icon = ToTransparentIcon(pngBits);
        }
        return icon;
    }

    internal System.Drawing.Bitmap GetBitmap()
    {
        if (pngBits == null)
        {
            if (icon != null)
            {
                pngBits = icon.ToBitmap();
            }
            // Bytes are used only when there is no icon to convert.
            if ((pngBits == null) && (pngBytes != null))
            {
                pngBits = new System.Drawing.Bitmap(LoadImageFromBytes(pngBytes));
            }
        }
        return pngBits;
    }

    internal byte[] GetBytes()
    {
        // Bytes given to the constructor are returned as they are; otherwise the bitmap is encoded
        // as PNG once and cached.
        if ((pngBytes == null) && (GetBitmap() != null))
            pngBytes = ToPngBytes(pngBits);
        return pngBytes;
    }

    internal static IconImage LoadFromPath(string fileName_)
    {
        System.Drawing.Image image = ExtractIconImage(fileName_);
        if (image == null)
        {
            return null;
        }
        return new IconImage(image);
    }

    #region image handling
    internal static void SaveAsPng(Stream stream_, System.Drawing.Image image)
    {
        image.Save(stream_, System.Drawing.Imaging.ImageFormat.Png);
    }

    internal static System.Drawing.Image LoadImage(Stream stream_)
    {
        var image_ = System.Drawing.Image.FromStream(stream_);
        return image_;
    }

    internal static System.Drawing.Bitmap LoadBitmap(Stream stream_)
    {
        // The copy lets the result outlive the source image and its stream.
        using (var image_ = System.Drawing.Image.FromStream(stream_))
            return new System.Drawing.Bitmap(image_);
    }

    internal static System.Drawing.Image LoadImageFromBytes(byte[] pngBytes)
    {
        using (var stream_ = new MemoryStream(pngBytes))
        {
            // A copy, since an image read from a stream needs that stream for its whole life.
            var image_ = LoadBitmap(stream_);
            return image_;
        }
    }

    internal static byte[] ToPngBytes(System.Drawing.Image image)
    {
        using (var stream_ = new MemoryStream())
        {
            SaveAsPng(stream_, image);
            return stream_.ToArray();
        }
    }
    #endregion
    #region win32
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "DestroyIcon")]
    private static extern bool DestroyIcon(IntPtr handle);

    /// <summary>
    /// Returns null when there is no thumbnail, when isAsked comes back true, or when anything
    /// throws.
    /// </summary>
    internal static System.Drawing.Image ExtractBitmap(string fileName_, int ipIcon_, int x_, int y_)
    {
        try
        {
            using (ShellThumbnail instance = new ShellThumbnail(fileName_, ipIcon_, x_, out bool isAsked, y_))
            {
                if (instance.GetThumbnail() != null)
                {
                    var bitmap = instance.GetThumbnail();
                    if (!isAsked)
                        return bitmap;
                }
            }
        }
        catch
        {
        }

        return null;
    }

    internal static System.Drawing.Image ExtractIconImage(string fileName_)
    {
        // ToBitmap makes a separate bitmap, so it stays valid after the icon is disposed.
        using (System.Drawing.Icon icon_ = System.Drawing.Icon.ExtractAssociatedIcon(fileName_))
        {
            System.Drawing.Bitmap bitmap = icon_.ToBitmap();
            return bitmap;
        }
    }

    internal static System.Drawing.Icon ToTransparentIcon(System.Drawing.Bitmap image)
    {
        image.MakeTransparent(System.Drawing.Color.White);
        IntPtr hIcon = image.GetHicon();
        // FromHandle does not own the handle; the clone owns a copy, and the handle is destroyed.
        System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
        DestroyIcon(hIcon);
        return icon;
    }
    #endregion
    /// <summary>
    /// pngBytes is kept, so GetBytes can still return cached bytes after Dispose.
    /// </summary>
    public void Dispose()
    {
        if (pngBits != null)
        {
            pngBits.Dispose();
            pngBits = null;
        }
        if (icon != null)
        {
            icon.Dispose();
            icon = null;
        }
    }
}
