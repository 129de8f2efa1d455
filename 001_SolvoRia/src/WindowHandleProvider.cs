/*
 * Sends Win32 messages to a WPF window through its WindowInteropHelper. Helpers are shared per
 * window through a static dictionary, and an entry is removed when its window closes. The handle
 * is read on each call, so it is IntPtr.Zero until the window's native window exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

public sealed class WindowHandleProvider
{
    WindowInteropHelper wndHandle;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);

    public WindowHandleProvider(Window wnd)
    {
        this.wndHandle = GetWindowHelper(wnd);
    }

    /// <summary>
    /// Keyed by window instance, so every provider built for the same window shares one helper.
    /// </summary>
    private static Dictionary<Window, WindowInteropHelper> helpers = new Dictionary<Window, WindowInteropHelper>();

    public IntPtr Send(uint message, IntPtr param, IntPtr lParam)
    {
        // SendMessage blocks until the window's procedure has handled the message and returns its
        // result.
        return SendMessage(this.wndHandle.Handle, (UInt32)message, param, lParam);
    }

    public IntPtr GetHandle()
    {
        return this.wndHandle.Handle;
    }

    private static WindowInteropHelper GetWindowHelper(Window wnd)
    {
        WindowInteropHelper help;

        if (helpers.TryGetValue(wnd, out help))
            return help;

        help = new WindowInteropHelper(wnd);

        if (help != null)
        {
            helpers.Add(wnd, help);
            // A closed window's helper is dropped, so neither stays referenced from here.
            wnd.Closed += (sender, e) => helpers.Remove(wnd);
        }

        return help;
    }

    public static IntPtr GetWindowHandle(Window wnd)
    {
        WindowInteropHelper help = GetWindowHelper(wnd);

        // A window that has no native window yet yields IntPtr.Zero here as well.
        return help == null ? IntPtr.Zero : help.Handle;
    }
}
