using System.ComponentModel;

/// <summary>
/// Interface pour le MVVM : Valeur WPF
/// </summary>
public interface IValueHolder<T> : INotifyPropertyChanged
{
	/// <summary>
	/// Valeur
	/// </summary>
	T Valeur
	{
		// Setters are expected to raise PropertyChanged so WPF bindings refresh.
		get;
		set;
	}
}
