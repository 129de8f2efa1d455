/*
 * Supplies a dependency property's value from the shared UserSettings string dictionary and binds
 * the property back, so later changes are written into it. ProvideValue derives a key if none was
 * set, seeds missing entries with the default string, converts the stored string through the
 * property's type converter, then binds one-way-to-source through a private proxy.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Reflection;

namespace WpfPersist
{
    public class UserSettingsExtension : MarkupExtension
    {
        private string defaultValue;
        private string key;

        public UserSettingsExtension() : base() { }
        public UserSettingsExtension(string defaultValue) : base()
        {
            this.defaultValue = defaultValue;
        }
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            // Only a DependencyObject target with a DependencyProperty can be persisted; anything
            // else raises NotSupportedException.
            var provideValTarget =serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (provideValTarget == null)
                throw new NotSupportedException(StringResources.ResolveString(916783378));
            var targetObject = provideValTarget.TargetObject as DependencyObject;
            if (targetObject == null)
                throw new NotSupportedException();
            var targetProperty = provideValTarget.TargetProperty as DependencyProperty;
            if (targetProperty == null)
                throw new NotSupportedException();
            // Without an entry assembly, the default string is converted and returned, and the
            // dictionary is neither read nor bound.
            if (Assembly.GetEntryAssembly() == null)
                return ConvertFromString(targetObject, targetProperty, defaultValue);
            // A derived key is kept in the field, so later calls on this same instance reuse it.
            if (key == null)
            {
                //If key is null, generate unique id for targetObject
                //with BaseUri + type name + PersistId + targetProperty as a key
                var context = (IUriContext)serviceProvider.GetService(typeof(IUriContext));
                if (targetObject is UIElement)
                    key = string.Format(StringResources.ResolveString(916783485), context.BaseUri.PathAndQuery, targetObject.GetType().Name, DonneID((UIElement)targetObject), targetProperty.Name);
                else if (LogicalTreeHelper.GetParent(targetObject) is UIElement)
                {
                    // A non-UIElement target is keyed through its UIElement logical parent and its
                    // position among that parent's logical children.
                    var parentElement = (UIElement)LogicalTreeHelper.GetParent(targetObject);
                    // Counts the children before the target, so the third child gets counter 2.
                    var counter = 0;
                    foreach (var item in LogicalTreeHelper.GetChildren(parentElement))
                    {
                        if (item == targetObject)
                        {
                            key = string.Format(StringResources.ResolveString(916783444), context.BaseUri.PathAndQuery, parentElement.GetType().Name, DonneID(parentElement), targetObject.GetType().Name, counter, targetProperty.Name);
                            break;
                        }
                        counter++;
                    }
                }
                // Key is still null when no UIElement key could be derived; the current property
                // value is then returned with no binding.
                if (key == null)
                {
                    var dpd = DependencyPropertyDescriptor
                        .FromProperty(targetProperty, targetObject.GetType());
                    return dpd.GetValue(targetObject);
                }
            }
            // Seeds the default so the read below always finds the key; a null default makes
            // ConvertFromString return the current value.
            if (!UserSettings.Dictionary.ContainsKey(key))
                UserSettings.Dictionary[key] = defaultValue;
            var value = ConvertFromString(targetObject, targetProperty, UserSettings.Dictionary[key]);
            // Binding after reading means the stored value is returned first, and every later
            // property change then flows into the dictionary.
            SetBinding(targetObject, targetProperty, key);
            return value;
        }

        private static int DonneID(UIElement targetObject)
        {
            return targetObject.PersistId;
        }

        private static void SetBinding(DependencyObject targetObject, DependencyProperty targetProperty, string key)
        {
            // The source is a fresh proxy, but its Dictionary property returns the one static
            // dictionary, so all bindings share it.
            var binding = new Binding
            {
                Mode = BindingMode.OneWayToSource,
                Path = new PropertyPath(string.Format(StringResources.ResolveString(916783540), key)),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Source = new DictionaryProxy()
            };
            BindingOperations.SetBinding(targetObject, targetProperty, binding);
        }

        private static object ConvertFromString(DependencyObject targetObject, DependencyProperty targetProperty, string stringValue)
        {
            var dpd = DependencyPropertyDescriptor
                .FromProperty(targetProperty, targetObject.GetType());
            // A null string or a property without a converter falls back to the target's current
            // value.
            if (stringValue != null && dpd.Converter != null)
                return dpd.Converter.ConvertFromInvariantString(stringValue);
            return dpd.GetValue(targetObject);
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public string Default
        {
            get
            {
                return defaultValue;
            }
            set
            {
                defaultValue = value;
            }
        }

        private sealed class DictionaryProxy
        {
            public StringDictionary Dictionary
            {
                get
                {
                    return UserSettings.Dictionary;
                }
            }
        }
    }
}
