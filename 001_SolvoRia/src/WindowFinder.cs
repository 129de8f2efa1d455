/*
 * Finds a process's window by enumerating all top-level windows with EnumWindows during
 * construction. EnumCallback keeps the first window that belongs to the process, has no parent,
 * and, when a title is given, has exactly that text. It then stops the enumeration. Handle stays
 * zero when no window qualifies. Find either tries once or keeps polling every 10 ms with no time
 * limit, returning only once a window is found.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

/// <summary>
/// Finds the top-level window of a process, optionally by its title.
/// </summary>
internal sealed class WindowFinder
{
    /// <summary>
    /// The delegate is kept in a field so it stays referenced while native code calls it during
    /// EnumWindows.
    /// </summary>
    private readonly EnumWindowsProc callback;
    private readonly int processId;
    internal readonly IntPtr Handle;
    private int foundWindow;
    private readonly string title;

    [DllImport("user32.dll", EntryPoint = "EnumWindows")]
    private static extern int EnumWindows(EnumWindowsProc callback, int lParam);

    [DllImport("user32.dll", EntryPoint = "GetParent", ExactSpelling = true, CharSet = CharSet.Auto)]
    public static extern IntPtr GetParent(IntPtr hWnd);

    [DllImport("user32", EntryPoint = "GetWindowText", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int GetWindowText(IntPtr hWnd, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder text, int maxCount);

    [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    internal WindowFinder(int processId, string title = null)
    {
        this.processId = processId;
        this.title = title;
        this.callback = new EnumWindowsProc(this.EnumCallback);
        EnumWindows(this.callback, 0);
        this.Handle = new IntPtr(this.foundWindow);
    }

    internal static IntPtr Find(int processId, bool wait, string title)
    {
        WindowFinder finder;
        if (!wait)
        {
            finder = new WindowFinder(processId, title);
            return finder.Handle;
        }

        IntPtr handle = IntPtr.Zero;
        while (true)
        {
            WindowFinder attempt = new WindowFinder(processId, title);
            handle = attempt.Handle;
            if (handle != IntPtr.Zero)
                break;
            Thread.Sleep(10);
        }
        return handle;
    }

    /// <summary>
    /// Returning false stops EnumWindows at the first match; returning true asks for the next
    /// window.
    /// </summary>
    internal bool EnumCallback(int hWnd, int lParam)
    {
        if (WindowThreadInfo.Get(new IntPtr(hWnd)).ProcessId == this.processId)
        {
            IntPtr parent = GetParent(new IntPtr(hWnd));
            if (parent == IntPtr.Zero)
            {
                bool match = true;
                if (this.title != null)
                {
                    // Window text is read into at most 300 characters, so a window whose title is
                    // longer can never equal the given title.
                    StringBuilder text = new StringBuilder(300);
                    GetWindowText(new IntPtr(hWnd), text, text.Capacity);
                    match = this.title == text.ToString();
                }
                if (match)
                {
                    this.foundWindow = hWnd;
                    return false;
                }
            }
        }
        return true;
    }

    internal struct WindowThreadInfo
    {
        internal uint ProcessId;
        internal uint ThreadId;

        /// <summary>
        /// GetWindowThreadProcessId returns the thread id and writes the process id to its out
        /// parameter.
        /// </summary>
        internal static WindowThreadInfo Get(IntPtr hWnd)
        {
            uint processId = 0;
            uint threadId = WindowFinder.GetWindowThreadProcessId(hWnd, out processId);
            WindowThreadInfo info;
            info.ProcessId = processId;
            info.ThreadId = threadId;
            return info;
        }
    }

    internal delegate bool EnumWindowsProc(int hWnd, int lParam);
}
