/*
 * Registers a system-wide hot key for a window handle and runs handlers when the key is pressed.
 * The constructor registers at once and hooks the thread's message preprocessing. A WM_HOTKEY
 * message whose wParam equals this object's hash-code id calls every added handler. Dispose
 * unregisters the key, and an explicit call also unhooks the message event.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

public sealed class GlobalHotKey : IDisposable
{
	const int WM_HOTKEY = 0x0312;

	private Action<GlobalHotKey> pressed;
	private readonly int identifiant;
	private bool enregistré;
	private readonly IntPtr fenêtre;
	private bool disposé;
	private KeyCode touche;
	private ModifierKeys modificateurs;

	public GlobalHotKey(ModifierKeys modifier, KeyCode key, Window window)
		: this(modifier, key, new WindowInteropHelper(window))
	{
	}

	public GlobalHotKey(ModifierKeys modifier, KeyCode key, WindowInteropHelper helper)
		: this(modifier, key, helper.Handle)
	{
	}

	public GlobalHotKey(ModifierKeys modifier, KeyCode key, IntPtr handle)
	{
		// Key, modifiers and id must all be set before Register, which reads them together with
		// the handle.
		SetKey(key);
		SetModifiers(modifier);
		identifiant = GetHashCode();
		fenêtre = handle;
		Register();
		ComponentDispatcher.ThreadPreprocessMessage += OnThreadPreprocessMessage;
	}

	public void AddPressedHandler(Action<GlobalHotKey> handler)
	{
		Action<GlobalHotKey> courant = pressed;
		Action<GlobalHotKey> précédent;
		// Lock-free add: the combined delegate is stored only if the field still holds the value
		// it was built from. If another thread changed the field first, the loop rebuilds from the
		// new value.
		do
		{
			précédent = courant;
			Action<GlobalHotKey> combiné = (Action<GlobalHotKey>)Delegate.Combine(précédent, handler);
			courant = Interlocked.CompareExchange(ref pressed, combiné, précédent);
		} while (courant != précédent);
	}

	public void RemovePressedHandler(Action<GlobalHotKey> handler)
	{
		Action<GlobalHotKey> courant = pressed;
		Action<GlobalHotKey> précédent;
		do
		{
			précédent = courant;
			Action<GlobalHotKey> réduit = (Action<GlobalHotKey>)Delegate.Remove(précédent, handler);
			courant = Interlocked.CompareExchange(ref pressed, réduit, précédent);
		} while (courant != précédent);
	}

	~GlobalHotKey()
	{
		Dispose(false);
	}

	public KeyCode GetKey()
	{
		return touche;
	}

	private void SetKey(KeyCode value)
	{
		touche = value;
	}

	public ModifierKeys GetModifiers()
	{
		return modificateurs;
	}

	private void SetModifiers(ModifierKeys value)
	{
		modificateurs = value;
	}

	public void Register()
	{
		// Re-registering first releases the current registration under the same id.
		if (enregistré)
			Unregister();
		enregistré = NativeMethods.RegisterHotKey(fenêtre, identifiant, GetModifiers(), GetKey());
		if (!enregistré)
			throw new ApplicationException(StringResources.ResolveString(916783346));
	}

	public void Unregister()
	{
		// Stays true when unregistration fails.
		enregistré = !NativeMethods.UnregisterHotKey(fenêtre, identifiant);
	}

	public void Dispose()
	{
		Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (disposé)
			return;
		if (disposing)
			ComponentDispatcher.ThreadPreprocessMessage -= OnThreadPreprocessMessage;
		Unregister();
		disposé = true;
	}

	private void OnThreadPreprocessMessage(ref MSG msg, ref bool handled)
	{
		if (!handled && msg.message == WM_HOTKEY && (int)msg.wParam == identifiant)
		{
			OnPressed();
			// Setting handled lets other preprocess handlers that check it skip this message.
			handled = true;
		}
	}

	private void OnPressed()
	{
		// A handler removed during the call can still run once, since the field is read once.
		pressed?.Invoke(this);
	}
}
