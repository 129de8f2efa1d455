using System;
using System.ComponentModel;

/// <summary>
/// Valeur avec récupération d'arguments pour l'obtenir
/// </summary>
/// <typeparam name="T0">Type de la valeur.</typeparam>
/// <typeparam name="T1">Le premier argument.</typeparam>
/// <typeparam name="T2">Le second argument.</typeparam>
internal interface IItemView<T0, T1, T2> : IValueHolder<T0>, INotifyPropertyChanged, ITreeContainer
{
	/// <summary>Fixe l'exécution de la fonction de récupération des arguments.</summary>
	/// <param name="uneFonction">La fonction de récupération des données</param>
	/// <param name="listeArguments">La liste des Arguments</param>
	/// <param name="toujoursUpdater">Signal s'il faut toujours updater à la demande de 'Valeur'. Mettre à 'true' dans le cas ou la donnée varie sans que les arguments ne changent.</param>
	void Initialise(DeferredValue<T0> uneFonction, BindingList listeArguments, bool toujoursUpdater);

	/// <summary>
	/// Changement uniquement du tuple Arguments
	/// </summary>
	/// <param name="arg1">Premier argument</param>
	/// <param name="arg2">Second argument</param>
	/// <param name="alwaysRead"></param>
	void Apply(T1 arg1, T2 arg2, bool alwaysRead);

	/// <summary>
	/// Changement uniquement du tuple Arguments avec une valeur imposée
	/// </summary>
	/// <param name="arg1">Premier argument</param>
	/// <param name="arg2">Second argument</param>
	/// <param name="alwaysRead"></param>
	/// <param name="forcedValue">Valeur par défaut pour la 'Valeur' pour ce tuple de paramètres (réinitialisation, mise en cache)</param>
	void ApplyWithValue(T1 arg1, T2 arg2, bool alwaysRead, T0 forcedValue);
}
