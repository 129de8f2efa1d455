/*
 * Stores a pattern and notes whether it contains a '?' or '*' wildcard.
 */
using System;
using System.Linq;

sealed class WildcardPattern
{
	internal readonly string Pattern;
	internal readonly bool HasWildcards;

	internal WildcardPattern(string pattern)
	{
		Pattern = pattern;
		HasWildcards = pattern.Contains('?') || pattern.Contains('*');
	}
}
