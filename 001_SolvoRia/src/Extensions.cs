/*
 * Gathers static WPF helpers. They compare byte arrays, hit-test a ListBox to find an item or its
 * index, walk the visual and logical trees upward, pick a panel child by type, find the screen
 * under a window's centre, decode bitmaps or streams into ImageSource, and format dates with
 * resource format strings. TemplateCommand is a ShortcutFile that adds nothing to its base.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class ExtensionHelpers
{
    /// <summary>
    /// Array Equals is reference equality, so the same instance returns true before any length or
    /// byte check. Both arguments must be non-null.
    /// </summary>
    public static bool BytesEqual(byte[] first, byte[] second)
    {
        if (first.Equals(second))
        {
            return true;
        }

        if (first.LongLength != second.LongLength)
        {
            return false;
        }

        for (long i = 0L; i < first.LongLength; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns -1 when the point hits nothing or hits a visual that is not inside a ListBoxItem;
    /// the point is in the list box's own coordinates.
    /// </summary>
    public static int GetItemIndexAt(System.Windows.Controls.ListBox listBox, System.Windows.Point point)
    {
        var item = GetItemAt(listBox, point);
        if (item is null)
        {
            return -1;
        }
        else
        {
            return listBox.ItemContainerGenerator.IndexFromContainer(item);
        }
    }

    /// <summary>
    /// HitTest gives the topmost visual at the point, and the search for the enclosing ListBoxItem
    /// starts from that visual's parent.
    /// </summary>
    public static System.Windows.Controls.ListBoxItem GetItemAt(System.Windows.Controls.ListBox listBox, System.Windows.Point point)
    {
        var hit = System.Windows.Media.VisualTreeHelper.HitTest(listBox, point);
        if (hit is null)
        {
            return null;
        }

        return FindAncestor<System.Windows.Controls.ListBoxItem>(hit.VisualHit);
    }

    /// <summary>
    /// Recurses up VisualTreeHelper.GetParent without testing the starting element itself,
    /// returning null once the root is passed.
    /// </summary>
    public static T FindAncestor<T>(System.Windows.DependencyObject element) where T : class
    {
        var parent = System.Windows.Media.VisualTreeHelper.GetParent(element);
        if (parent is T ancestor)
        {
            return ancestor;
        }
        else if (parent is object)
        {
            return FindAncestor<T>(parent);
        }

        return default(T);
    }

    /// <summary>
    /// Stops and returns null at the first parent that is not a FrameworkElement, so matching
    /// ancestors above such a parent are never reached.
    /// </summary>
    public static T FindLogicalAncestor<T>(this System.Windows.FrameworkElement element) where T : System.Windows.DependencyObject
    {
        var parent = element.Parent;

        while (parent is object)
        {
            if (parent is T ancestor)
            {
                return ancestor;
            }

            var frameworkElement = parent as FrameworkElement;
            if (frameworkElement is null)
            {
                break;
            }
            parent = frameworkElement.Parent;
        }

        return default(T);
    }

    /// <summary>
    /// Returns the first child of type T in Children order, or null when none matches.
    /// </summary>
    public static T FindChild<T>(this System.Windows.Controls.Panel panel) where T : System.Windows.UIElement
    {
        var children = panel.Children;
        if (children is object)
        {
            foreach (var child in children)
            {
                if (child is T found)
                {
                    return found;
                }
            }
        }

        return default(T);
    }

    /// <summary>
    /// Unset positions (NaN Left or Top) count as 0. For example, Left NaN, Width 800, Top 100 and
    /// Height 600 give centre (400, 400). Returns null when no screen's bounds contain that point.
    /// </summary>
    public static System.Windows.Forms.Screen GetScreenOf(System.Windows.Window window)
    {
        System.Drawing.Point p = new System.Drawing.Point((int)((Double.IsNaN(window.Left) ? 0 : window.Left) + window.Width / 2), (int)((Double.IsNaN(window.Top) ? 0 : window.Top) + window.Height / 2));

        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
        {
            if (screen.Bounds.Contains(p))
            {
                return screen;
            }
        }

        return null;
    }

    /// <summary>
    /// The bitmap goes through a PNG in memory. OnLoad caching keeps the frame usable after the
    /// stream is disposed, and any failure yields null.
    /// </summary>
    public static ImageSource ToImageSource(System.Drawing.Bitmap bitmap)
    {
        try
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (decoder is null)
                {
                    return null;
                }
                return decoder.Frames[0];
            }
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// OnLoad reads the whole stream during Create, so the caller may close it afterwards. Only the
    /// first frame is returned, and decode errors propagate, unlike the bitmap overload.
    /// </summary>
    public static ImageSource ToImageSource(System.IO.Stream stream)
    {
        if (stream is null)
        {
            return null;
        }

        var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        if (decoder is null)
        {
            return null;
        }
        return decoder.Frames[0];
    }

    /// <summary>
    /// Format items 0 to 5 are year, month, day, hour, minute and second; ToDisplayStamp passes the
    /// same arguments to a different format string.
    /// </summary>
    public static string ToDateTimeText(this DateTime time)
    {
        return string.Format(StringResources.ResolveString(916790493), time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
    }

    public static string ToDisplayStamp(this DateTime time)
    {
        return string.Format(StringResources.ResolveString(916790547), time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
    }
}

internal sealed class TemplateCommand : ShortcutFile
{
    internal TemplateCommand(string path, Func<string, int, string> nameResolver) : base(path, nameResolver)
    {
    }
}
