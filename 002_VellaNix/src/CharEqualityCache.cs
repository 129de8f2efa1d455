/*
 * Caches whether two characters count as equal under two rules, each with its own lazily created
 * dictionary keyed by the ordered pair. Both rules strip diacritics from each character before
 * comparing. One rule ignores case using the current culture, and the other compares exactly.
 * Because the key is ordered, (a, b) and (b, a) are cached separately.
 */
using System;
using System.Collections.Generic;

internal static class CharEqualityCache
{
	private struct CharPair
	{
		internal char First;
		internal char Second;
	}
	
	private static System.Lazy<Dictionary<CharEqualityCache.CharPair, bool>> IgnoreCaseCache;
	private static System.Lazy<Dictionary<CharEqualityCache.CharPair, bool>> NormalizedCache;

	static CharEqualityCache() {
		IgnoreCaseCache = new System.Lazy<Dictionary<CharPair, bool>>(delegate { return new Dictionary<CharPair, bool>(); });
		NormalizedCache = new System.Lazy<Dictionary<CharPair, bool>>(delegate { return new Dictionary<CharPair, bool>(); });
	}
	
    internal static bool EqualsIgnoreCase(this char first, char second) {
		var key = new CharEqualityCache.CharPair { First = first, Second = second };
		if (!IgnoreCaseCache.Value.TryGetValue(key, out var equal)) {
			// Identical characters skip the string allocation and the diacritic removal.
			if (first == second)
				equal = true;
			else {
				var firstText = StringExtensions.RemoveDiacritics(first.ToString());
				var secondText = StringExtensions.RemoveDiacritics(second.ToString());
				// The culture is read only on the first call for a pair, so a later culture change
				// does not alter results already cached.
				equal = firstText.Equals(secondText, StringComparison.CurrentCultureIgnoreCase);
			}

			IgnoreCaseCache.Value.Add(key, equal);
		}
		
		return equal;
	}
    
	internal static bool EqualsNormalized(this char first, char second) {
		var key = new CharEqualityCache.CharPair { First = first, Second = second };
		if (!NormalizedCache.Value.TryGetValue(key, out var equal)) {
			if (first == second)
				equal = true;
			else {
				var firstText = StringExtensions.RemoveDiacritics(first.ToString());
				var secondText = StringExtensions.RemoveDiacritics(second.ToString());
				// This is an ordinal comparison, so 'é' against 'e' is true here but 'E' against
				// 'e' is false.
				equal = firstText == secondText;
			}
			
			NormalizedCache.Value.Add(key, equal);
		}
		
		return equal;
	}
}
