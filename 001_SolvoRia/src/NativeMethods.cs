using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

// Win32 declarations of the window's plumbing, with Windows' values; only what the code uses.

internal static class NativeMethods
{
	[DllImport("user32.dll", SetLastError = true)]
	internal static extern bool RegisterHotKey(IntPtr hWnd, int id, ModifierKeys fsModifiers, KeyCode vk);

	[DllImport("user32.dll", SetLastError = true)]
	internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}

/// <summary>Virtual-key codes.</summary>
public enum KeyCode
{
}

/// <summary>The kinds of SetWindowsHookEx.</summary>
public enum HookType
{
}

/// <summary>
/// The edges WM_SYSCOMMAND's SC_SIZE adds to its value to size a window from, in the order of the
/// cursor table.
/// </summary>
internal enum ResizeEdge
{
	NONE = 0,
	LEFT = 1,
	RIGHT = 2,
	TOP = 3,
	TOPLEFT = 4,
	TOPRIGHT = 5,
	BOTTOM = 6,
	BOTTOMLEFT = 7,
	BOTTOMRIGHT = 8
}
