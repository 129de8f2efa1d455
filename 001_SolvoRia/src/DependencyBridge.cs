/*
 * Adapts untyped Apply calls to the WPF dependency-property form of the base class. Each method
 * casts its target to DependencyObject and its property to DependencyProperty, throws
 * ArgumentException if either cast fails, and only then forwards to the matching base method.
 */
using System;
using System.ComponentModel;
using System.Windows;

sealed internal class DependencyBridge<T0>:BoundValue<T0>,IValueHolder<T0>,IItemView<T0,object,object>,INotifyPropertyChanged,ITreeContainer
{
  public void Apply(object target,object property,bool flag)
  {
    DependencyObject dependencyObject=target as DependencyObject;
    if (null==dependencyObject)
    {
      throw new ArgumentException(StringResources.ResolveString(916787022),StringResources.ResolveString(916787074));
    }

    DependencyProperty dependencyProperty=property as DependencyProperty;
    if (null==dependencyProperty)
    {
      throw new ArgumentException(StringResources.ResolveString(916787192),StringResources.ResolveString(916786227));
    }

    // Both checks run before this call, so the base method never receives a null or wrongly typed
    // target or property. ApplyWithValue checks the same things in the same order.
    base.Apply(dependencyObject,dependencyProperty,flag);

  }

  public void ApplyWithValue(object target,object property,bool flag,T0 value)
  {
    DependencyObject dependencyObject=target as DependencyObject;
    if (null==dependencyObject)
    {
      throw new ArgumentException(StringResources.ResolveString(916787022),StringResources.ResolveString(916787074));
    }

    DependencyProperty dependencyProperty=property as DependencyProperty;
    if (null==dependencyProperty)
    {
      throw new ArgumentException(StringResources.ResolveString(916787192),StringResources.ResolveString(916786227));
    }
    base.ApplyWithValue(dependencyObject,dependencyProperty,flag,value);
  }
}
