/*
 * A named list of ValueProvider<T> items that adds no members.
 */
using System.Collections.Generic;

public sealed class ItemList<T> : List<ValueProvider<T>>
{
}
