/*
 * Holds an observable value and ties it to a WPF dependency property through a BindingHelper. Each
 * Apply variant first sets Valeur to a start value and then binds, with this object as the source
 * of the named property. Detach undoes the binding and releases the value.
 */
using System.ComponentModel;
using System.Windows;

/// <summary>
/// Valeur liée à une propriété de dépendance d'un objet WPF.
/// </summary>
internal class BoundValue<T> : ObservableValue<T>, IValueHolder<T>, IItemView<T, DependencyObject, DependencyProperty>, INotifyPropertyChanged, ITreeContainer
{
    private BindingHelper binding;

    internal BoundValue()
    {
    }

    internal BoundValue(T valeur)
    {
        Valeur = valeur;
    }

    internal void Detach()
    {
        // The binding is undone before Dispose, so the element is already detached when the value
        // is released.
        binding.Unbind();
        Dispose();
    }

    /// <summary>
    /// Valeur is set before Bind, so the binding starts from Default rather than from whatever the
    /// value held before.
    /// </summary>
    public void ApplyWithValue(DependencyObject dolElement, DependencyProperty Property, bool obligatoire, T Default)
    {
        Valeur = Default;
        binding.Bind(dolElement, Property, obligatoire, this, StringResources.ResolveString(916785966));
    }

    public void Apply(DependencyObject dolElement, DependencyProperty Property, bool obligatoire)
    {
        // The start value is the property's current value, so binding does not change what the
        // element already shows. The cast throws if the stored value is not a T.
        ApplyWithValue(dolElement, Property, obligatoire, (T)dolElement.GetValue(Property));
    }

    public void Assign(DependencyObject dolElement, DependencyProperty Property, bool obligatoire, T Default)
    {
        ApplyWithValue(dolElement, Property, obligatoire, Default);
    }

    public void Refresh(DependencyObject dolElement, DependencyProperty Property, bool obligatoire)
    {
        Apply(dolElement, Property, obligatoire);
    }
}
