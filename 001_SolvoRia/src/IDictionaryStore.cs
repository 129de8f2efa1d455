/*
 * Describes a key-value table with lookup, key and value collections, count and entry copying; it
 * declares no member that changes the table.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <typeparam name="T0">Clé de la table.</typeparam>
/// <typeparam name="T1">Valeur de la table.</typeparam>
internal interface IDictionaryStore<T0, T1> : IEnumerable
{
	bool ContainsKey(T0 key);

	ICollection<T0> GetKeys();

	ICollection<T1> GetValues();

	int GetCount();

	bool TryGetValue(T0 key, out T1 value);

	T1 this[T0 key] { get; }

	bool ContainsEntry(KeyValuePair<T0, T1> entry);

	void CopyEntriesTo(KeyValuePair<T0, T1>[] array, int arrayIndex);

	/// <summary>
	/// Hides the non-generic IEnumerable method so enumeration yields typed key-value pairs.
	/// </summary>
	new IEnumerator<KeyValuePair<T0, T1>> GetEnumerator();
}
