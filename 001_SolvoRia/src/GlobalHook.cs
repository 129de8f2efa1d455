/*
 * Installs a Windows hook on the calling thread and turns each hook call into an event for
 * subscribers. A GlobalHook is built with a hook type and either its own HookCallback or a
 * supplied procedure; InstallHook registers that procedure and stores the handle, and
 * UninstallHook removes it. HookCallback hands non-negative codes to the subscribed handlers, then
 * passes the call along the hook chain. Handlers are added and removed without locks through a
 * compare-and-swap loop on one shared delegate field.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

public sealed class GlobalHook
{
	/// <summary>
	/// Kept in a field so the delegate handed to native code stays reachable, and is not collected,
	/// while this object is alive.
	/// </summary>
	protected HookProcedure Callback;
	protected HookType HookKind;
	private HookEventHandler hookHandlers;
	protected IntPtr HookHandle = IntPtr.Zero;

	[DllImport("user32.dll", EntryPoint = "SetWindowsHookEx")]
	protected static extern IntPtr SetWindowsHookEx(HookType hookType, HookProcedure callback, IntPtr module, int threadId);
	[DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx")]
	protected static extern int UnhookWindowsHookEx(IntPtr hook);
	[DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
	protected static extern int CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);
	[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
	private static extern int GetCurrentThreadId();

	public GlobalHook(HookType hookKind)
	{
		HookKind = hookKind;
		Callback = new HookProcedure(HookCallback);
	}

	public GlobalHook(HookType hookKind, HookProcedure callback)
	{
		HookKind = hookKind;
		Callback = callback;
	}

	public void AddHookHandler(HookEventHandler handler)
	{
		// Retries until no other thread changed the field between reading it and swapping in the
		// combined delegate; RemoveHookHandler uses the same loop.
		HookEventHandler current = hookHandlers;
		HookEventHandler previous;
		do
		{
			previous = current;
			HookEventHandler combined = (HookEventHandler)Delegate.Combine(previous, handler);
			current = Interlocked.CompareExchange(ref hookHandlers, combined, previous);
		}
		while (!ReferenceEquals(current, previous));
	}

	public void RemoveHookHandler(HookEventHandler handler)
	{
		HookEventHandler current = hookHandlers;
		HookEventHandler previous;
		do
		{
			previous = current;
			HookEventHandler remaining = (HookEventHandler)Delegate.Remove(previous, handler);
			current = Interlocked.CompareExchange(ref hookHandlers, remaining, previous);
		}
		while (!ReferenceEquals(current, previous));
	}

	protected void RaiseHookEvent(WindowMessageEventArgs e)
	{
		// The field is read once, so a removal during the call cannot leave it null.
		hookHandlers?.Invoke(this, e);
	}

	protected int HookCallback(int code, IntPtr wParam, IntPtr lParam)
	{
		// Negative codes must go straight to the next hook without being processed.
		if (code < 0)
		{
			return CallNextHookEx(HookHandle, code, wParam, lParam);
		}

		WindowMessageEventArgs e = new WindowMessageEventArgs();
		// Message carries the hook code, not a window message identifier.
		e.Message = code;
		e.WParam = wParam;
		e.LParam = lParam;
		RaiseHookEvent(e);
		return CallNextHookEx(HookHandle, code, wParam, lParam);
	}

	public void InstallHook()
	{
		// A zero module together with the current thread's id limits the hook to this thread.
		HookHandle = SetWindowsHookEx(HookKind, Callback, IntPtr.Zero, GetCurrentThreadId());
	}

	public void UninstallHook()
	{
		UnhookWindowsHookEx(HookHandle);
	}

	public delegate void HookEventHandler(object sender, WindowMessageEventArgs e);

	public delegate int HookProcedure(int code, IntPtr wParam, IntPtr lParam);
}
