/*
 * Holds a value that raises PropertyChanged and sits in a dependency graph of ITreeContainer
 * nodes. Nodes that depend on it attach themselves, and every real or forced change calls Insert
 * on each of them. Insert recomputes a computed value from a factory, a callback, or both.
 * Initialise attaches to the sources and can compute at once, and Dispose detaches from those same
 * sources.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class ObservableValue<T0> : System.ComponentModel.INotifyPropertyChanged, System.IDisposable, ITreeContainer
{
    private T0 value;
    private DeferredValue<T0> valueFactory;
    private ElementCallback<T0> callback;
    private readonly BindingList dependents = new BindingList();
    private BindingList sources;

    internal ObservableValue() : base()
    {
    }

    internal ObservableValue(T0 valeur) : this()
    {
        this.value = valeur;
    }

    /// <summary>
    /// This is true only for non-nullable value types; for int? or any class, default is null, so
    /// it is false.
    /// </summary>
    private static readonly bool isValueType = !(default(T0) is null);

    /// <summary>
    /// Événement de notification de changement de propriété.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Initialiser pour les propriétés calculées
    /// </summary>
    public void Initialise(DeferredValue<T0> methode, ElementCallback<T0> surCalcul, BindingList dependances, bool instantanément = true)
    {
        // Remarque : Cette méthode doit être appelée dans la 
        // dernière partie d'un constructeur.
        this.callback = surCalcul;
        // The callback is stored first so that the immediate computation started by the other
        // overload already uses it.
        this.Initialise(methode, dependances, instantanément);
    }

    /// <summary>
    /// Initialiser pour les propriétés "calculées en lecture seule".
    /// Les propiétés ne pouvant pas devenir 'dirties'
    /// </summary>
    public void Initialise(DeferredValue<T0> methode, BindingList dependances, bool instantanément = true)
    {
        // Remarque : Cette méthode doit être appelée dans la 
        // dernière partie d'un constructeur.
        this.valueFactory = methode;
        this._Initialise(dependances, instantanément);
    }

    /// <summary>
    /// Attaching to each dependency routes its changes into Insert. The initial Insert passes
    /// notifier false, so construction fires neither dependents nor PropertyChanged.
    /// </summary>
    private void _Initialise(BindingList dependances, bool recalcul)
    {
        if (dependances != null)
        {
            foreach (ITreeContainer i in dependances)
            {
                i.Attach(this);
            }

            this.sources = dependances;
        }

        if (recalcul) ((ITreeContainer)this).Insert(this, false);
    }

    public void Dispose()
    {
        if (sources != null)
        {
            foreach (ITreeContainer source in sources)
            {
                source.Detach(this);
            }
        }

        if (default(T0) is null)
        {
            value = default(T0);
        }
    }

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

    /// <summary>
    /// Value types, or two non-null values, are compared with Equals; otherwise a change means
    /// exactly one side is null, and forcer is ignored. For example, int 5 → 5 with forcer true
    /// stores nothing and raises no PropertyChanged, yet dependents still recompute. Null → null
    /// does nothing at all.
    /// </summary>
    private void SetValue(T0 ancienne, T0 nouvelle, bool notifier, bool? forcer)
    {
        bool changed;
        bool propagate;

        if (isValueType || (ancienne is object && nouvelle is object))
        {
            changed = !ancienne.Equals(nouvelle);
            propagate = changed || forcer == true;
        }
        else
        {
            propagate = changed = ancienne is object || nouvelle is object;
        }

        if (changed)
        {
            this.value = nouvelle;
        }

        if (propagate && notifier)
        {
            // Dependents recompute before PropertyChanged is raised.
            foreach (ITreeContainer objet in this.dependents)
            {
                objet.Insert(this, true);
            }
        }

        if (changed && notifier)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(StringResources.ResolveString(916785966)));
        }
    }

    /// <summary>
    /// Ajout/suppression d'un objet lié à l'objet courant pour propager le 'dirty'.
    /// </summary>
    void ITreeContainer.Attach(ITreeContainer item)
    {
        lock (dependents)
        {
            if (!dependents.Contains(item))
            {
                dependents.Add(item);
            }
        }
    }

    void ITreeContainer.Detach(ITreeContainer item)
    {
        lock (dependents)
        {
            dependents.Remove(item);
        }
    }

    /// <summary>
    /// A source calls this after changing; _Initialise calls it with this as the source. When a
    /// callback exists, the factory is cleared in finally, so it runs only once and later updates
    /// come from the callback alone.
    /// </summary>
    void ITreeContainer.Insert(ITreeContainer source, bool notifier)
    {
        if (valueFactory is object)
        {
            try
            {
                this.SetValue(this.value, this.valueFactory(), notifier, null);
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
                var ancienne = this.value;
                object resultat = this.callback(this.value, source);
                // The value is re-read because the callback may itself have set Valeur.
                var nouvelle = this.value;
                bool forcer;
                // Returning ChangeMode keeps the current value, and Notify forces propagation. For
                // example, a list mutated in place compares Equal to itself, yet dependents still
                // recompute. Returning a T0 (or null for reference types) replaces the value and
                // always propagates; any other result throws FormatException.
                if (resultat is ChangeMode)
                {
                    forcer = (ChangeMode)resultat == ChangeMode.Notify;
                }
                else if (resultat is T0 || (resultat is null && !isValueType))
                {
                    forcer = true;
                    nouvelle = (T0)resultat;
                }
                else
                {
                    throw new System.FormatException(string.Format(StringResources.ResolveString(916786952), resultat is null ? StringResources.ResolveString(916787030) : resultat.GetType().Name, typeof(T0).Name));
                }
                
                this.SetValue(ancienne, nouvelle, notifier, forcer);
            }
            catch
            {
                // Any failure, including that FormatException, resets through the Valeur setter,
                // which notifies normally.
                this.Valeur = default(T0);
            }
        }
    }
}
