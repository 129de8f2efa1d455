using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// The launcher's WPF side of IconImage: the image as a frozen ImageSource, made on any thread.
/// </summary>
internal sealed partial class IconImage
{
    internal ImageSource ToImageSource()
    {
        return Decode(GetBytes());
    }

    internal static ImageSource BitmapToImageSource(Bitmap bitmap)
    {
        return Decode(ToPngBytes(bitmap));
    }

    private static ImageSource Decode(byte[] bytes)
    {
        try
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                frame.Freeze();
                return frame;
            }
        }
        catch
        {
            return null;
        }
    }
}
