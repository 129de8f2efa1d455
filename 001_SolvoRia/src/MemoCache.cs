/*
 * Provides a locked dictionary that computes each missing value once through a factory. It also
 * provides a helper that keeps one WPF binding per owner and clears the previous target's binding
 * before setting a new one.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Data;

using static System.Diagnostics.Debug;

    internal sealed class MemoCache<T0, T1> {
        internal readonly Dictionary<T0, T1> entries;
        private readonly System.Func<T0, T1> factory;
        internal MemoCache(System.Func<T0, T1> factory) {
            this.factory = factory;
            entries = new Dictionary<T0, T1>();
        }
        internal IDictionaryStore<T0, T1> AsReadOnly() {
            return new ReadOnlyDictionaryWrapper<T0, T1>(entries);
        }
        internal bool Contains(T0 key) {
            lock (entries) return entries.ContainsKey(key);
        }
        /// <summary>
        /// The factory runs while the lock is held, so concurrent callers wait and each key is
        /// computed once; if the factory throws, nothing is stored.
        /// </summary>
        internal T1 GetOrCreate(T0 key) {
            lock (entries) {
                T1 val;
                if (entries.TryGetValue(key, out val)) return val;
                val = factory(key);
                entries.Add(key, val);
                return val;
            }
        }
        /// <summary>
        /// Same as GetOrCreate, but the first Optional argument tells whether the value was already
        /// cached (true) or just created (false).
        /// </summary>
        internal Optional<T1> GetOrCreateWithStatus(T0 key) {
            lock (entries) {
                T1 val;
                if (entries.TryGetValue(key, out val)) return new Optional<T1>(true, val);
                val = factory(key);
                entries.Add(key, val);
                return new Optional<T1>(false, val);
            }
        }
        internal void Remove(T0 key) {
            lock (entries) {
                if (entries.ContainsKey(key)) entries.Remove(key);
            }
        }
    }

struct BindingHelper {
    private object syncRoot;
    public Binding Binding;
    private System.Windows.DependencyObject target;
    private System.Windows.DependencyProperty property;

    /// <summary>
    /// Clears the binding last set through this helper and sets a TwoWay binding. It then records
    /// target and property so a later Bind or Unbind can clear it.
    /// </summary>
    internal void Bind(System.Windows.DependencyObject target, System.Windows.DependencyProperty property, bool updateOnChange, object source, string path) {
        if (this.syncRoot == null) this.syncRoot = new object();
        lock (this.syncRoot) {
            ClearBinding(this.target, this.property);
            this.Binding = SetBinding(target, property, updateOnChange, source, path, BindingMode.TwoWay, null, null);
            this.target = target;
            this.property = property;
        }
    }
    internal void Unbind() {
        if (this.syncRoot == null) this.syncRoot = new object();
        lock (this.syncRoot)
        ClearBinding(this.target, this.property);
    }
    internal static Binding SetBinding(System.Windows.DependencyObject target, System.Windows.DependencyProperty property, bool updateOnChange, object source, string path, BindingMode mode, IValueConverter converter, UpdateSourceExceptionFilterCallback exceptionFilter) {
        ClearBinding(target, property);
        var binding = new Binding(path);
        binding.Source = source;
        binding.Mode = mode;
        if (converter != null) binding.Converter = converter;
        if (exceptionFilter != null) binding.UpdateSourceExceptionFilter = exceptionFilter;
        // Without updateOnChange the binding keeps the property's default trigger; with it, the
        // source updates on every change.
        if (updateOnChange) binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
        BindingOperations.SetBinding(target, property, binding);
        return binding;
    }
    internal static void ClearBinding(System.Windows.DependencyObject target, System.Windows.DependencyProperty property) {
        // A null target or property is ignored, which lets the first Bind run before any binding
        // has been recorded.
        if (target != null && property != null)BindingOperations.ClearBinding(target, property);
    }
}
