/*
 * Hit-tests a point inside a ListBox, walks the hit visual up to its ListBoxItem container and
 * maps that container back to an item index. Separate helpers walk logical parents, scan a panel's
 * direct children and format a DateTime through format strings resolved at run time.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

public static class ExtensionHelpers
{
    /// <summary>
    /// Returns -1 when the point hits no ListBoxItem; IndexFromContainer also yields -1 for a
    /// container this list did not generate.
    /// </summary>
    public static int GetItemIndexAt(ListBox listBox, Point point)
    {
        ListBoxItem item = GetItemAt(listBox, point);
        if (item == null)
        {
            return -1;
        }
        else
        {
            return listBox.ItemContainerGenerator.IndexFromContainer(item);
        }
    }

    public static ListBoxItem GetItemAt(ListBox listBox, Point point)
    {
        // The point is relative to listBox; a hit on space outside any item walks up to no
        // ListBoxItem and gives null.
        HitTestResult result = VisualTreeHelper.HitTest(listBox, point);
        if (result == null)
        {
            return null;
        }

        ListBoxItem item = FindVisualParent<ListBoxItem>(result.VisualHit);
        return item;
    }

    public static T FindVisualParent<T>(DependencyObject child) where T : class
    {
        T found = default(T);
        // The walk starts at the parent, so child itself is never returned even when it is a T;
        // reaching the visual root gives null.
        DependencyObject parent = VisualTreeHelper.GetParent(child);
        if (parent is T)
        {
            found = parent as T;
        }
        else if (parent != null)
        {
            found = FindVisualParent<T>(parent);
        }

        return found;
    }

    public static T FindLogicalParent<T>(this FrameworkElement element) where T : DependencyObject
    {
        DependencyObject parent = element.Parent;
        while (parent != null)
        {
            T found = parent as T;
            if (found != null)
            {
                return found;
            }

            FrameworkElement frameworkElement = parent as FrameworkElement;
            if (frameworkElement == null)
            {
                // A logical parent that is not a FrameworkElement ends the walk with no match.
                return default(T);
            }

            parent = frameworkElement.Parent;
        }

        return default(T);
    }

    public static T FindFirstChild<T>(this Panel panel) where T : UIElement
    {
        UIElementCollection children = panel.Children;
        if (children != null)
        {
            // Only direct children are checked, in collection order; nested panels are not
            // searched.
            foreach (UIElement child in children)
            {
                T found = child as T;
                if (found != null)
                {
                    return found;
                }
            }
        }

        return default(T);
    }

    public static string ToDateTimeText(this DateTime date)
    {
        // The resolved format string receives six arguments, year through second, as format items
        // 0 to 5.
        return string.Format(StringResources.ResolveString(-2069681754), date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
    }

    public static string ToDateTimeAltText(this DateTime date)
    {
        return string.Format(StringResources.ResolveString(-2069681768), date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
    }
}
