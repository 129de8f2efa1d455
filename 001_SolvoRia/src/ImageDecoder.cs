/*
 * Turns image bytes, file icons and file-type icons into WPF ImageSource values, PNG bytes or
 * IconImage values. Every method catches any exception and returns null, so null is the only
 * failure signal callers get. ResolveExtensionIcon follows registry class keys from a file
 * extension to an icon file path, tries a second path when the first is unusable, and hands the
 * result to LoadIconHandle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

internal static class ImageDecoder
{
    internal static ImageSource BytesToImage(byte[] pOctets)
    {
        try
        {
            using (MemoryStream Flux = new MemoryStream(pOctets))
            {
                Flux.Seek(0L, SeekOrigin.Begin);
                // OnLoad reads all pixels while the decoder is created, so the frame stays usable
                // after the using block disposes the stream.
                BitmapDecoder Decodeur = BitmapDecoder.Create(Flux, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // Only the first frame is used; the temporary Image control just passes that frame
                // back as its Source.
                System.Windows.Controls.Image Controle = new System.Windows.Controls.Image();
                Controle.Source = Decodeur.Frames[0];
                return Controle.Source;
            }
        }
        catch
        {
            return null;
        }
    }

    internal static byte[] IconToPngBytes(string FileName)
    {
        try
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(FileName))
            using (Bitmap bmp = icon.ToBitmap())
            using (MemoryStream Flux = new MemoryStream())
            {
                bmp.Save(Flux, ImageFormat.Png);
                // ToArray copies the PNG bytes out before the stream, bitmap and icon are
                // disposed.
                return Flux.ToArray();
            }
        }
        catch
        {
            return null;
        }
    }

    internal static IconImage LoadIconHandle(string FileName)
    {
        try
        {
            // The Icon is not disposed here; it is handed to the IconImage constructor.
            Icon icon = Icon.ExtractAssociatedIcon(FileName);
            IconImage Image = new IconImage(icon);
            return Image;
        }
        catch
        {
            return null;
        }
    }

    internal static ImageSource LoadIconImage(string FileName)
    {
        if (FileName == null)
            return null;
        if (!File.Exists(FileName))
            return null;
        try
        {
            Icon icon = Icon.ExtractAssociatedIcon(FileName);
            if (icon != null)
            {
                Bitmap bmp = icon.ToBitmap();
                if (bmp != null)
                {
                    // Icon and bitmap are disposed once BitmapToImageSource has returned.
                    using (icon)
                    using (bmp)
                        return IconImage.BitmapToImageSource(bmp);
                }
            }
        }
        catch
        {
            return null;
        }
        return null;
    }

    internal static IconImage ResolveExtensionIcon(string ext)
    {
        try
        {
            // A bare extension such as "txt" becomes ".txt"; an empty string throws on ext[0] and
            // ends in null through the outer catch.
            if (ext[0] != '.') ext = "." + ext;
            RegistryKey Racine = Registry.ClassesRoot;
            RegistryKey CleExtension = Racine.OpenSubKey(ext);
            CleExtension.GetValueNames();
            // The default value of the extension key names the file-type key that is opened next.
            RegistryKey CleType = Racine.OpenSubKey(CleExtension.GetValue(string.Empty).ToString());
            RegistryKey CleVersion = null;
            // Optional extra lookup: if any step fails, CleVersion stays null and the file-type
            // key found above is kept.
            try
            {
                CleVersion = Racine.OpenSubKey(CleType.OpenSubKey(StringResources.ResolveString(916788395)).GetValue(string.Empty).ToString());
            }
            catch
            {
            }
            if (CleVersion != null) CleType = CleVersion;
            string Icone = CleType.OpenSubKey(StringResources.ResolveString(916788372)).GetValue(string.Empty).ToString();
            // The icon value is split on commas, and only the part before the first comma is used
            // as the path.
            string[] Parties = Icone.Split(new char[] { ',' });
            string Chemin = FileSystemHelper.ResolveSystemPath(FileSystemHelper.ExtractQuotedPath(Parties[0]));
            // When the path equals either of two resource strings or no file exists there, a
            // second path is read from nested subkeys of the type key; failure there is ignored.
            if (Chemin == StringResources.ResolveString(916788362) || Chemin == StringResources.ResolveString(916788467) || !File.Exists(Chemin))
            {
                try
                {
                    Chemin = FileSystemHelper.ResolveSystemPath(FileSystemHelper.ExtractQuotedPath(CleType.OpenSubKey(StringResources.ResolveString(916788478)).OpenSubKey(StringResources.ResolveString(916788458)).OpenSubKey(StringResources.ResolveString(916788433)).GetValue(string.Empty).ToString()));
                }
                catch
                {
                }
            }
            // The same test is repeated on the path now in hand, and the result is null when it
            // still does not name an existing file.
            if (Chemin == StringResources.ResolveString(916788362) || Chemin == StringResources.ResolveString(916788467) || !File.Exists(Chemin)) return null;
            return LoadIconHandle(Chemin);
        }
        catch
        {
            return null;
        }
    }
}
