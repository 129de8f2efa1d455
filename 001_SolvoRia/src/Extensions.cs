using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class ExtensionHelpers
{
    public static bool BytesEqual(byte[] e, byte[] x)
    {
        if (e.Equals(x))
        {
            return true;
        }

        if (System.Convert.ToInt64(e.LongLength) != System.Convert.ToInt64(x.LongLength))
        {
            return false;
        }

        for (long y = 0L, loopTo = System.Convert.ToInt64(e.LongLength - 1L); y <= loopTo; y++)
        {
            if (e[y] != x[y])
            {
                return false;
            }
        }

        return true;
    }


    // ********************************************************************
    public static int GetItemIndexAt(System.Windows.Controls.ListBox e, System.Windows.Point x)
    {
        // ********************************************************************
        var loc1 = GetItemAt(e, x);
        if (loc1 is null)
        {
            return -1;
        }
        else
        {
            return e.ItemContainerGenerator.IndexFromContainer(loc1);
        }
        // ********************************************************************
    }

    public static System.Windows.Controls.ListBoxItem GetItemAt(System.Windows.Controls.ListBox e, System.Windows.Point x)
    {
        // ********************************************************************
        var loc1 = System.Windows.Media.VisualTreeHelper.HitTest(e, x);
        if (loc1 is null)
        {
            return null;
        }
        // ********************************************************************


        // ********************************************************************
        return FindAncestor<System.Windows.Controls.ListBoxItem>(loc1.VisualHit);
        // ********************************************************************
    }

    // ********************************************************************
    public static T FindAncestor<T>(System.Windows.DependencyObject e) where T : class
    {
        var @object = default(T);

        // ********************************************************************
        var loc1 = System.Windows.Media.VisualTreeHelper.GetParent(e);
        if (loc1 is T loc2)
        {
            return loc2;
        }
        else if (loc1 is object)
        {
            return FindAncestor<T>(loc1);
        }

        return @object;
    }
    // ********************************************************************


    // ********************************************************************
    public static T FindLogicalAncestor<T>(this System.Windows.FrameworkElement e) where T : System.Windows.DependencyObject
    {
        var loc1 = e.Parent;

        while (loc1 is object)
        {
            // ********************************************************************
            if (loc1 is T loc2)
            {
                return loc2;
            }
            // ********************************************************************


            // ********************************************************************
            var loc3 = loc1 as FrameworkElement;
            if (loc3 is null)
            {
                break;
            }
            // ********************************************************************
            loc1 = loc3.Parent;
        }

        return default(T);
    }
    // ********************************************************************

    // ********************************************************************
    public static T FindChild<T>(this System.Windows.Controls.Panel e) where T : System.Windows.UIElement
    {
        // ********************************************************************
        var loc2 = e.Children;
        if (loc2 is object)
        {
            // ********************************************************************
            foreach (var loc3 in loc2)
            {
                if (loc3 is T loc4)
                {
                    return loc4;
                }
            }
            // ********************************************************************
        }
        // ********************************************************************

        return default(T);
    }
    // ********************************************************************

    // ********************************************************************
    public static System.Windows.Forms.Screen GetScreenOf(System.Windows.Window e)
    {
        System.Drawing.Point p = new System.Drawing.Point((int)((Double.IsNaN(e.Left) ? 0 : e.Left) + e.Width / 2), (int)((Double.IsNaN(e.Top) ? 0 : e.Top) + e.Height / 2));


        foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
        {
            if (screen.Bounds.Contains(p))
            {
                return screen;
            }
        }


        return null;
    }


    public static ImageSource ToImageSource(System.Drawing.Bitmap e)
    {
        try
        {
            var loc1 = new MemoryStream();

            try
            {
                if (loc1 is null)
                {
                    return null;
                }

                e.Save(loc1, ImageFormat.Png);
                loc1.Position = 0;


                // ********************************************************************
                var loc2 = BitmapDecoder.Create(loc1, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (loc2 is null)
                {
                    return null;
                }
                var loc3 = loc2.Frames[0];
                // ********************************************************************

                return loc3;
            }
            finally
            {
                loc1.Dispose();
            }
        }
        catch
        {
            return null;
        }
    }

    public static ImageSource ToImageSource(System.IO.Stream e)
    {
        if (e is null)
        {
            return null;
        }


        // ********************************************************************
        var loc2 = BitmapDecoder.Create(e, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
        if (loc2 is null)
        {
            return null;
        }
        var loc3 = loc2.Frames[0];
        // ********************************************************************

        return loc3;
    }
    // ********************************************************************



    // ********************************************************************
    public static string ToDateTimeText(this DateTime e)
    {
        return string.Format(StringResources.ResolveString(916790493), e.Year, e.Month, e.Day, e.Hour, e.Minute, e.Second);
    }

    public static string ToDisplayStamp(this DateTime e)
    {
        return string.Format(StringResources.ResolveString(916790547), e.Year, e.Month, e.Day, e.Hour, e.Minute, e.Second);
    }
}
// ********************************************************************

// ********************************************************************
internal sealed class TemplateCommand : ShortcutFile
{
    internal TemplateCommand(string e, Func<string, int, string> x) : base(e, x)
    {
    }
}
// ********************************************************************
