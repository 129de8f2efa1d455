/*
 * Describes a WPF tree entry with icon, text and change notification, plus get/set pairs for
 * children, expansion and parent.
 */
using System.ComponentModel;
using System.Windows.Media;

public interface IDisplayItem : INotifyPropertyChanged
{
	ImageSource Icone
	{
		get;
	}

	string Texte
	{
		get;
	}

	ThreadSafeObservableList<IDisplayItem> GetChildren();

	void SetChildren(ThreadSafeObservableList<IDisplayItem> children);

	bool GetIsExpanded();

	void SetIsExpanded(bool value);

	IDisplayItem GetParent();

	void SetParent(IDisplayItem parent);
}
