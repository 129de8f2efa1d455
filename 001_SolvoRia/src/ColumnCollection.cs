/*
 * Exposes a WPF UIElementCollection as a generic IList<UIElement>, forwarding each list operation
 * to the collection handed to Bind or BindPanel. Until one of those is called, the guarded members
 * throw through ThrowIfNotBound instead of touching the unset collection. The members that change
 * the contents (Add, AddReturningIndex, Insert, RemoveAt, Remove, Clear, RemoveRange) raise
 * Changed after the change, so subscribers added through AddChanged see the updated list; the
 * indexer setter does not raise it. Binding again replaces the target collection and keeps the
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

public sealed class ColumnCollection : IList<UIElement>
{
    /// <summary>
    /// Only Bind sets this, and nothing clears it, so once bound the wrapper stays bound.
    /// </summary>
    bool _lie;
    UIElementCollection ucollection;
    /// <summary>
    /// Private, so outside code can subscribe only through AddChanged and RemoveChanged.
    /// </summary>
    private event EventHandler Changed;

    public ColumnCollection()
    {
    }

    public ColumnCollection(UIElementCollection pChildren)
    {
        Bind(pChildren);
    }

    public void AddChanged(EventHandler pGestionnaire)
    {
        Changed += pGestionnaire;
    }

    public void RemoveChanged(EventHandler pGestionnaire)
    {
        Changed -= pGestionnaire;
    }

    public void BindPanel(Panel pPanel)
    {
        if (pPanel == null) throw new ArgumentNullException("Ne peut pas être null");
        Bind(pPanel.Children);
    }

    public void Bind(UIElementCollection pChildren)
    {
        if (pChildren == null) throw new ArgumentNullException("Ne peut pas être null");
        ucollection = pChildren;
        _lie = true;
    }

    public UIElementCollection GetCollection()
    {
        return ucollection;
    }

    protected void OnChanged()
    {
        // The handler is copied to a local before the null test, so a handler removed on another
        // thread between the test and the call cannot leave a null delegate to invoke.
        EventHandler Gestionnaire = Changed;
        if (Gestionnaire != null) Gestionnaire(this, new EventArgs());
    }

    /// <summary>
    /// Throws every time it is called; each caller puts the !_lie test in front of it.
    /// </summary>
    protected void ThrowIfNotBound()
    {
        throw new Exception(string.Format("Vous devez envoyer un Panel avec BindPanel(), ou une UIElementCollection avec Bind(), avant d'appeler cette méthode {0}", Environment.NewLine));
    }

    public int IndexOf(UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        return ucollection.IndexOf(P);
    }

    public void Insert(int Index, UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        ucollection.Insert(Index, P);
        OnChanged();
    }

    public void RemoveAt(int Index)
    {
        if (!_lie) ThrowIfNotBound();
        ucollection.RemoveAt(Index);
        OnChanged();
    }

    public UIElement this[int Index]
    {
        get
        {
            if (!_lie) ThrowIfNotBound();
            return ucollection[Index];
        }
        set
        {
            if (!_lie) ThrowIfNotBound();
            ucollection[Index] = value;
        }
    }

    public int AddReturningIndex(UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        // UIElementCollection.Add returns the index where the element was placed; that index is
        // returned only after Changed has fired.
        int R = ucollection.Add(P);
        OnChanged();
        return R;
    }

    public void Add(UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        ucollection.Add(P);
        OnChanged();
    }

    public void Clear()
    {
        if (!_lie) ThrowIfNotBound();
        ucollection.Clear();
        OnChanged();
    }

    public bool Contains(UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        return ucollection.Contains(P);
    }

    public void CopyTo(UIElement[] array, int arrayIndex)
    {
        if (!_lie) ThrowIfNotBound();
        ucollection.CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get
        {
            if (!_lie) ThrowIfNotBound();
            return ucollection.Count;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            if (!_lie) ThrowIfNotBound();
            return false;
        }
    }

    public bool Remove(UIElement P)
    {
        if (!_lie) ThrowIfNotBound();
        // Contains is checked first so the result tells whether anything was removed, and Changed
        // fires only in that case.
        if (ucollection.Contains(P))
        {
            ucollection.Remove(P);
            OnChanged();
            return true;
        }
        return false;
    }

    public void RemoveRange(int Index, int Nombre)
    {
        ucollection.RemoveRange(Index, Nombre);
        OnChanged();
    }

    System.Collections.Generic.IEnumerator<System.Windows.UIElement> System.Collections.Generic.IEnumerable<System.Windows.UIElement>.GetEnumerator()
    {
        if (!_lie) ThrowIfNotBound();
        // UIElementCollection enumerates without a generic type, so Cast adapts it to
        // IEnumerator<UIElement>.
        return ucollection.Cast<UIElement>().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        if (!_lie) ThrowIfNotBound();
        return ucollection.GetEnumerator();
    }
}
