using System.Drawing;
using System.Windows.Media;

/// <summary>
/// The launcher's WPF side of IconImage: the image as an ImageSource to show.
/// </summary>
internal sealed partial class IconImage
{
    internal ImageSource jo()
    {
        return ImageDecoder.BytesToImage(GetBytes());
    }

    internal static ImageSource jv(Bitmap bitmap)
    {
        return ImageDecoder.BytesToImage(ToPngBytes(bitmap));
    }
}
