using System;
using System.Collections.Generic;
using System.Threading;

internal class ObservableValue<T0> : System.ComponentModel.INotifyPropertyChanged, System.IDisposable, ITreeContainer
{
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    private T0 value;
    private DeferredValue<T0> valueFactory;
    private ElementCallback<T0> callback;
    private readonly BindingList dependents = new BindingList();
    private BindingList sources;

    internal ObservableValue() : base()
    {
    }

    internal ObservableValue(T0 e) : this()
    {
        this.value = e;
    }

    private static readonly bool isValueType = !(default(T0) is null);

    // ********************************************************************
    /// <summary>
    /// Événement de notification de changement de propriété.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            var loc1 = this.propertyChanged;
            System.ComponentModel.PropertyChangedEventHandler loc2;
            do
            {
                loc2 = loc1;
                System.ComponentModel.PropertyChangedEventHandler loc3 = (System.ComponentModel.PropertyChangedEventHandler) Delegate.Combine(loc2, value);
                loc1 = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, loc3, loc2);
            }
            while (!ReferenceEquals(loc1, loc2));
        }
        remove
        {
            var loc1 = this.propertyChanged;
            System.ComponentModel.PropertyChangedEventHandler loc2;
            do
            {
                loc2 = loc1;
                System.ComponentModel.PropertyChangedEventHandler loc3 = (System.ComponentModel.PropertyChangedEventHandler) Delegate.Remove(loc2, value);
                loc1 = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, loc3, loc2);
            }
            while (!ReferenceEquals(loc1, loc2));
        }
    }
    // ********************************************************************


    // ********************************************************************
    /// <summary>
    /// Initialiser pour les propriétés calculées
    /// </summary>
    public void Initialise(DeferredValue<T0> e, ElementCallback<T0> x, BindingList y, bool @as = true)
    {
        // Remarque : Cette méthode doit être appelée dans la 
        // dernière partie d'un constructeur.
        this.callback = x;
        this.Initialise(e, y, @as);
    }

    /// <summary>
    /// Initialiser pour les propriétés "calculées en lecture seule".
    /// Les propiétés ne pouvant pas devenir 'dirties'
    /// </summary>
    public void Initialise(DeferredValue<T0> e, BindingList x, bool y = true)
    {
        // Remarque : Cette méthode doit être appelée dans la 
        // dernière partie d'un constructeur.
        this.valueFactory = e;
        this._Initialise(x, y);
    }
    // ********************************************************************


    // ********************************************************************
    private void _Initialise(BindingList e, bool x)
    {
        if (e != null)
        {
            foreach (ITreeContainer i in e)
            {
                i.Attach(this);
            }

            this.sources = e;
        }

        if (x) ((ITreeContainer)this).Insert(this, false);
    }
    // ********************************************************************

    // ********************************************************************
    public void Dispose()
    {
        if (sources != null)
        {
            foreach (ITreeContainer loc1 in sources)
            {
                loc1.Detach(this);
            }
        }

        if (default(T0) is null)
        {
            value = default(T0);
        }

        return;
    }
    // ********************************************************************


    // ********************************************************************
    public T0 Valeur
    {
        get
        {
            return value;
        }
        set
        {
            SetValue(this.value, value, true, null);
        }
    }
    // ********************************************************************


    // ********************************************************************
    public override string ToString()
    {
        if (value is null)
        {
            return StringResources.ResolveString(916787037);
        }
        else
        {
            return value.ToString();
        }
    }
    // ********************************************************************


    // ********************************************************************
    private void SetValue(T0 e, T0 x, bool y, bool? @as)
    {
        bool by;
        bool @if;

        // ********************************************************************
        if (isValueType)
        {
            by = !e.Equals(x);

            if (by || (@as.GetValueOrDefault() && @as.HasValue))
            {
                @if = true;
            }
            else
            {
                @if = false;
            }
        }
        else if (e is object && x is object)
        {
            by = !e.Equals(x);

            if (by || (@as.GetValueOrDefault() && @as.HasValue))
            {
                @if = true;
            }
            else
            {
                @if = false;
            }
        }
        else
        {
            @if = by = e is object || x is object;
        }
        // ********************************************************************

        // ********************************************************************
        if (by)
        {
            this.value = x;
        }

        if (@if)
        {
            // ********************************************************************
            if (y)
            {
                foreach (ITreeContainer objet in this.dependents)
                {
                    objet.Insert(this, true);
                }
            }
            // ********************************************************************
        }

        if (by)
        {
            if (y && propertyChanged is object)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(StringResources.ResolveString(916785966)));
            }
        }
        // ********************************************************************

        return;
    }
    // ********************************************************************


    /// <summary>
    /// Ajout/suppression d'un objet lié à l'objet courant pour propager le 'dirty'.
    /// </summary>
    void ITreeContainer.Attach(ITreeContainer e)
    {
        bool x = false;

        // ********************************************************************
        try
        {
            System.Threading.Monitor.Enter(dependents, ref x);
            if (!dependents.Contains(e))
            {
                dependents.Add(e);
            }
        }
        finally
        {
            if (x) System.Threading.Monitor.Exit(dependents);
        }
        // ********************************************************************


        return;
    }

    void ITreeContainer.Detach(ITreeContainer e)
    {
        bool x = false;

        // ********************************************************************
        try
        {
            System.Threading.Monitor.Enter(dependents, ref x);
            int loc1 = dependents.IndexOf(e);
            if (loc1 >= 0)
            {
                dependents.RemoveAt(loc1);
            }
        }
        finally
        {
            if (x) System.Threading.Monitor.Exit(dependents);
        }
        // ********************************************************************


        return;
    }

    void ITreeContainer.Insert(ITreeContainer e, bool x)
    {
        if (valueFactory is object)
        {
            try
            {
                this.SetValue(this.value, this.valueFactory(), x, null);
            }
            catch
            {
                this.Valeur = default(T0);
            }
            finally
            {
                if (this.callback is object)
                {
                    this.valueFactory = null;
                }
            }
        }

        if (callback is object)
        {
            try
            {
                var loc1 = this.value;
                object loc2 = this.callback(this.value, e);
                var loc3 = this.value;
                bool loc4;
                if (loc2 is ChangeMode)
                {
                    loc4 = ((ChangeMode)loc2) == (ChangeMode)0;
                }
                else if (loc2 is T0 || (loc2 is null && !isValueType))
                {
                    loc4 = true;
                    loc3 = (T0)loc2;
                }
                else
                {
                    throw new System.FormatException(string.Format(StringResources.ResolveString(916786952), loc2 is null ? StringResources.ResolveString(916787030) : loc2.GetType().Name, typeof(T0).Name));
                }
                
                this.SetValue(loc1, loc3, x, loc4);
            }
            catch
            {
                this.Valeur = default(T0);
            }
        }

        return;
    }
}
