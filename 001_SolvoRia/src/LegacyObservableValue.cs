using System;
using System.Linq;
using System.ComponentModel;

/// <summary>
/// Encapsule une valeur gérant ses dépendances ainsi que tous les événements requis pour le binding WPF
/// </summary>
/// <typeparam name="T">Type de la valeur encapsulée</typeparam>
internal sealed class LegacyObservableValue<T> : INotifyPropertyChanged, IDisposable, ITreeNode
{
    private T present;
    private LegacyValueProvider<T> reCalcul;
    private Converter<T> surCalcul;
    /// <summary>
    /// dependances are the values this one is computed from; dependents are the values to recompute
    /// when this one changes.
    /// </summary>
    private FdList dependances;
    private FdList dependents = new FdList();

    public event PropertyChangedEventHandler PropertyChanged;

    [Obsolete("Utiliser l'équivalent dans l'espace de nom 'ZaldaVik.VariablesDépendantes'")]
    internal LegacyObservableValue() { }

    [Obsolete("Utiliser l'équivalent dans l'espace de nom 'ZaldaVik.VariablesDépendantes'")]
    internal LegacyObservableValue(T valeur)
    {
        this.present = valeur;
    }

    /// <summary>
    /// default(T) boxes to null for classes and for Nullable&lt;T&gt;, so nullable structs take the
    /// reference-type paths below.
    /// </summary>
    private static readonly bool IsValueType = (object)default(T) != null;

    /// <summary>
    /// Événement constructeur
    /// </summary>
    /// <param name="methode">Méthode qui doit être appelée pour recalculer la valeur à chaque événement de changement de valeur</param>
    /// <param name="surCalcul">Facultatif. Une méthode que l'on peut activer pour réaliser une opération sur la valeur recalculée (localement, handler passé dans la valeur d'où le nom 'surCalcul').</param>
    /// <param name="dependances">Dépendances</param>
    /// <param name="instantanément">True par défaut. Indique si le recalcul se produit immédiatement à l'appel du constructeur.</param>
    public void Initialise(LegacyValueProvider<T> methode, Converter<T> surCalcul, FdList dependances, bool instantanément = true)
    {
        this.surCalcul = surCalcul;
        this.Initialise(methode, dependances, instantanément);
    }

    /// <summary>
    /// Événement constructeur
    /// </summary>
    /// <param name="methode">Méthode qui doit être appelée pour recalculer la valeur à chaque événement de changement de valeur</param>
    /// <param name="dependances">Dépendances</param>
    /// <param name="instantanément">True par défaut. Indique si le recalcul se produit immédiatement à l'appel du constructeur.</param>
    public void Initialise(LegacyValueProvider<T> methode, FdList dependances, bool instantanément = true)
    {
        this.reCalcul = methode;
        this._Initialise(dependances, instantanément);
    }

    /// <summary>
    /// Registers this value with each dependency, then, if asked, computes the first value with
    /// notifications off, so no binding or dependent reacts to initialization.
    /// </summary>
    private void _Initialise(FdList dependances, bool recalcul)
    {
        if (dependances != null)
        {
            foreach (ITreeNode x in dependances)
                x.SetNext(this);
            this.dependances = dependances;
        }

        if (recalcul)
            ((ITreeNode)this).SetSelected(false);
    }

    /// <summary>
    /// Unregistering stops dependencies from recomputing a disposed value. Only reference values
    /// are cleared, and the old value is dropped without notification.
    /// </summary>
    public void Dispose()
    {
        if (dependances != null)
            foreach (ITreeNode x in dependances)
                x.RemoveNext(this);

        if (!LegacyObservableValue<T>.IsValueType)
            present = default(T);
    }

    /// <summary>
    /// Valeur encapsulée
    /// </summary>
    public T Valeur
    {
        get { return present; }
        set { _Set(present, value, true, null); }
    }

    //Cette méthode gère le changement de valeur
    private void _Set(T oldValue, T value, bool raiseNotify, bool? force)
    {
        bool differentStuff;
        bool differentPresent;

        if (IsValueType)
        {
            bool force2 = force ?? false;
            differentStuff = force2 || !oldValue.Equals(value);
            differentPresent = differentStuff;
        }
        else if (oldValue != null && value != null)
        {
            bool force2 = force ?? false;
            differentStuff = force2 || !present.Equals(value);
            differentPresent = differentStuff;
        }
        else
        {
            differentStuff = (force ?? false) || oldValue != null || value != null;
            differentPresent = differentStuff;
        }

        if (differentPresent)
            present = value;

        if (differentStuff)
        {
            if (raiseNotify)
            {
                // A copy taken under the lock, so a dependent may register or leave meanwhile.
                ITreeNode[] dependentsNow;
                lock (this.dependents)
                    dependentsNow = this.dependents.ToArray();
                foreach (ITreeNode x in dependentsNow)
                    x.SetSelected(true);
            }
        }

        if (differentPresent)
            if (raiseNotify)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(StringResources.ResolveString(916785966)));
            }
    }

    /// <summary>
    /// Adding under the list's lock and skipping duplicates keeps one entry per dependent, so each
    /// change recomputes it once.
    /// </summary>
    void ITreeNode.SetNext(ITreeNode dependent)
    {
        lock (this.dependents)
        {
            if (!this.dependents.Contains(dependent))
                this.dependents.Add(dependent);
        }
    }

    void ITreeNode.RemoveNext(ITreeNode dependent)
    {
        lock (this.dependents)
        {
            int indexOfDependant = this.dependents.IndexOf(dependent);
            if (indexOfDependant >= 0)
                this.dependents.RemoveAt(indexOfDependant);
        }
    }

    /// <summary>
    /// An exception from reCalcul or surCalcul resets the value through the Valeur setter, which
    /// always notifies, even when raiseNotify is false. When surCalcul is set, reCalcul runs only
    /// once; later calls apply surCalcul to the current value.
    /// </summary>
    void ITreeNode.SetSelected(bool raiseNotify)
    {
        if (this.reCalcul != null)
        {
            try
            {
                try
                {
                    _Set(this.present, this.reCalcul(), raiseNotify, null);
                }
                catch
                {
                    this.Valeur = default(T);
                }
            }
            finally
            {
                if (this.surCalcul != null)
                    this.reCalcul = null;
            }
        }

        if (this.surCalcul != null)
        {
            try
            {
                T oldValue = this.present;
                object nouveau = this.surCalcul(this.present);

                T nouvelleValeur = this.present;
                bool correct;

                // surCalcul may return a ChangeMode. Its default value forces a notification with
                // the current value; any other ChangeMode leaves the value and notifications
                // untouched. A T, or null for reference types, becomes the new value. Anything
                // else throws and resets the value to default.
                if (nouveau is ChangeMode)
                    correct = (ChangeMode)nouveau == default(ChangeMode);
                else if (nouveau is T || nouveau == null && !IsValueType)
                {
                    correct = true;
                    nouvelleValeur = (T)nouveau;
                }
                else
                    throw new FormatException(string.Format(StringResources.ResolveString(916786952),
                        nouveau == null ? StringResources.ResolveString(916787030) : nouveau.GetType().Name, typeof(T).Name));

                this._Set(oldValue,
                        nouvelleValeur,
                        raiseNotify, correct);
            }
            catch
            {
                this.Valeur = default(T);
            }
        }
    }
}

/// <summary>
/// What a recomputing callback may return instead of a value: Notify (0) notifies with the current
/// value, Keep leaves the value and notifications untouched.
/// </summary>
internal enum ChangeMode
{
    Notify = 0,
    Keep = 1
}
