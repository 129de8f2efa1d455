/*
 * Extension helpers for lists, collections and strings. They cover null-or-empty checks, linear
 * searches, filling, and growing a list so that an index becomes valid. Growing a list pads it
 * with default values or with new instances built through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

public static class CollectionExtensions
{
	/// <summary>
	/// Contains is a linear scan on a List, so building a list this way costs quadratic time.
	/// </summary>
	public static void AddIfAbsent<T>(this IList<T> list, T item) {
		if (!list.Contains(item))
			list.Add(item);
	}
	
	internal static int CountItems<T>(this IEnumerable<T> items) {
		var count = 0;
		foreach (var item in items)
			count++;
		return count;
	}
	
	public static List<T> CreateFilledList<T>(int count, T value) {
		var result = new List<T>(count);
		for (int i = 0; i < count; i++)
			result.Add(value);
		return result;
	}
	
	/// <summary>
	/// Clear runs before Capacity is set, so a count smaller than the old Count does not throw. A
	/// negative count throws.
	/// </summary>
	public static void FillListTo<T>(this List<T> list, int count, T value) {
		list.Clear();
		list.Capacity = count;
		for (int i = 0; i < count; i++)
			list.Add(value);
	}
	
	internal static bool IsNullOrEmptyCollection<T>(this ICollection<T> collection) {
		if (collection == null)
			return true;
		return collection.Count == 0;
	}
	
	internal static bool IsNullOrEmptyText(this string text) {
		if (text == null)
			return true;
		return text.Length == 0;
	}
	
	internal static bool HasItems<T>(this ICollection<T> collection) {
		if (collection == null)
			return false;
		return collection.Count > 0;
	}
	
	internal static bool HasText(this string text) {
		if (text == null)
			return false;
		return text.Length > 0;
	}
	
	/// <summary>
	/// Calls Equals on each element, so a null element before the match throws
	/// NullReferenceException.
	/// </summary>
	internal static int IndexOfItem<T>(this IList<T> list, T item) {
		for (int i = 0; i < list.Count; i++)
			if (list[i].Equals(item))
				return i;

		return -1;
	}
	
	internal static int FindIndex<T>(this IList<T> list, System.Func<T, bool> predicate) {
		for (int i = 0; i < list.Count; i++)
			if (predicate(list[i]))
				return i;

		return -1;
	}
	
	public static void FillCollection<T>(this ICollection<T> collection, int count, T value) {
		collection.Clear();
		for (int i = 0; i < count; i++)
			collection.Add(value);
	}
	
	/// <summary>
	/// Builds one default slot per enum value. For example, an enum with three members yields three
	/// default(T) entries.
	/// </summary>
	public static List<T> CreateEnumFilledList<T, TEnumIndexer>() {
		var enumType = typeof(TEnumIndexer);
		var count = Enum.GetValues(enumType).Length;
		return CreateFilledList(count, default(T));
	}
	
	/// <summary>
	/// If the index is beyond the end, the list is padded with defaults up to index-1 and then Add
	/// places the value at index. With Count 2 and index 5, slots 2, 3 and 4 get default and slot 5
	/// gets the value.
	/// </summary>
	public static void SetOrExtendStruct<T>(this IList<T> list, int index, T value) where T : struct {
		if (index < 0)
			throw new ArgumentException();

		if (index < list.Count)
			list[index] = value;
		else {
			list.ExtendWithDefault(index - 1, default(T));
			list.Add(value);
		}
	}
	
	public static void SetOrExtend<T>(this IList<T> list, int index, T value) {
		if (index < 0)
			throw new ArgumentException();

		if (index < list.Count)
			list[index] = value;
		else {
			list.ExtendWithDefault(index - 1, default(T));
			list.Add(value);
		}
	}
	
	/// <summary>
	/// Works like SetOrExtend, but the gap is filled with fresh instances instead of nulls.
	/// </summary>
	public static void SetOrExtendClass<T>(this IList<T> list, int index, T value) where T : class, new() {
		if (index < 0)
			throw new ArgumentException();

		if (index < list.Count)
			list[index] = value;
		else {
			list.ExtendWithNew(index - 1);
			list.Add(value);
		}
	}
	
	/// <summary>
	/// Adds entries from Count through lastIndex inclusive. It adds nothing when lastIndex is below
	/// Count.
	/// </summary>
	public static void ExtendWithNew<T>(this IList<T> list, int lastIndex) where T : class, new() {
		var type = typeof(T);
		for (int i = list.Count; i <= lastIndex; i++) {
			list.Add(type.CreateInstance<T>());
		}
	}
	
	internal static T FindFirstReadOnly<T>(this ReadOnlyCollection<T> collection, Predicate<T> predicate) {
		foreach (var item in collection)
			if (predicate(item))
				return item;

		return default(T);
	}
	
	internal static T FindFirstReference<T>(this IEnumerable<T> items, Func<T, bool> predicate) where T : class {
		foreach (var item in items)
			if (predicate(item))
				return item;

		return default(T);
	}
	
	/// <summary>
	/// Returns a nullable so that "no match" can be told apart from a match equal to default(T).
	/// </summary>
	internal static T? FindFirstNullable<T>(this IEnumerable<T> items, Func<T, bool> predicate) where T : struct {
		foreach (var item in items)
			if (predicate(item))
				return item;
		return null;
	}
	
	internal static bool TryFind<T>(this IEnumerable<T> items, Func<T, bool> predicate, out T found) {
		foreach (var item in items)
			if (predicate(item)) {
				found = item;
				return true;
			}
		found = default(T);
		return false;
	}
	
	/// <summary>
	/// The same value is added to every slot, so for a reference type all padded slots share one
	/// object.
	/// </summary>
	public static void ExtendWithDefault<T>(this IList<T> list, int lastIndex, T value) {
		for (int i = list.Count; i <= lastIndex; i++)
			list.Add(value);
	}
	
	/// <summary>
	/// Looks only for a public parameterless constructor and returns null if there is none. The
	/// `as` cast also yields null if the instance is not a T.
	/// </summary>
	public static T CreateInstance<T>(this Type type) where T : class, new() {
		var constructor = type.GetConstructor(Type.EmptyTypes);
		if (constructor == null)
			return default(T);
		else {
			var instance = constructor.Invoke(null) as T;
			return instance;
		}
	}
	
	public static T CreateNewInstance<T>() where T : class, new() {
		var type = typeof(T);
		return type.CreateInstance<T>();
	}
	
	public static object CreateObject(this Type type) {
		var constructor = type.GetConstructor(Type.EmptyTypes);
		if (constructor == null)
			return null;
		else {
			return constructor.Invoke(null);
		}
	}
	
	internal static bool RemoveFirstMatch<T>(IList<T> list, T item) {
		for (int i = 0; i < list.Count; i++)
			if (list[i].Equals(item)) {
				list.RemoveAt(i);
				return true;
			}
		return false;
	}
	// get or extend with default
	public static T GetOrExtendStruct<T>(this IList<T> list, int index) where T : struct {
		if (index < 0)
			throw new ArgumentException();

		if (index < list.Count)
			return list[index];
		else {
			list.ExtendWithDefault(index, default(T));
			return list[index];
		}
	}
	
	/// <summary>
	/// After growth, the returned element is a newly constructed instance, stored at index.
	/// </summary>
	public static T GetOrExtendClass<T>(this IList<T> list, int index) where T : class, new() {
		if (index < 0)
			throw new ArgumentException();

		if (index < list.Count)
			return list[index];
		else {
			list.ExtendWithNew(index);
			return list[index];
		}
	}
}
