/*
 * Carries one window message's id and its two parameters to event handlers.
 */
using System;

public sealed class WindowMessageEventArgs : EventArgs
{
	public int Message;
	public IntPtr WParam;
	public IntPtr LParam;
}
