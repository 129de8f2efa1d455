/*
 * Declares untyped reading and writing of items by integer position.
 */
using System.Reflection;

[DefaultMember("Item")]
internal interface IIndexedList
{
	object GetItem(int index);

	void SetItem(int index, object value);
}
