/*
 * Provides string helpers and two small XML and resource types. Comparisons can ignore accents by
 * decomposing text and dropping combining marks, or ignore case ordinally or by culture. Every
 * replace overload funnels into ReplaceCounted, which rebuilds the text in one left-to-right pass
 * and reports how many matches it replaced. WildcardMatch matches '*' and '?' by walking both
 * strings with a backtracking point, reading characters through CharAt and IsAtEnd, which return a
 * sentinel past the end instead of throwing. XmlMenuBuilder fills an XML template with one element
 * per row and one nested cell per string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Has nothing beyond a public parameterless constructor.
/// </summary>
internal sealed class PlaceholderMarker
{
    public PlaceholderMarker()
    {
    }
}

/// <summary>
/// Passes the path and resolver to the ShellShortcutFile base unchanged and adds no members of its
/// own.
/// </summary>
internal sealed class FallbackResourceProvider : ShellShortcutFile
{
    internal FallbackResourceProvider(string path, System.Func<string, int, string> resourceResolver) : base(path, resourceResolver)
    {
    }
}

internal static class PassthroughExtensions
{
    /// <summary>
    /// Returns the same reference it was given, including null.
    /// </summary>
    public static string Self(this string value)
    {
        return value;
    }
}

/// <summary>
/// The public Document field holds the finished tree once the constructor returns.
/// </summary>
internal sealed class XmlMenuBuilder
{
    internal readonly System.Xml.XmlDocument Document = new System.Xml.XmlDocument();
    
    /// <summary>
    /// Loads a template from string resources and uses the first element with the resolved tag as
    /// the parent. It then appends a row element for each inner list, holding one cell-and-data
    /// pair per string, so the tree keeps the shape of the input lists.
    /// </summary>
    internal XmlMenuBuilder(System.Collections.Generic.List<System.Collections.Generic.List<string>> rows)
    {
        Document.LoadXml(StringResources.ResolveString(-2069680550));
        System.Xml.XmlNodeList nodes = Document.GetElementsByTagName(StringResources.ResolveString(-2069683748));
        // The template must contain that tag when rows is non-empty, because the first row is
        // appended to this node.
        System.Xml.XmlNode parent = nodes[0];
        System.String namespaceUri = StringResources.ResolveString(-2069684184);
        foreach (System.Collections.Generic.List<System.String> row in rows)
        {
            System.Xml.XmlElement rowElement = Document.CreateElement(StringResources.ResolveString(-2069684195), namespaceUri);
            foreach (System.String cellText in row)
            {
                System.Xml.XmlElement cellElement = Document.CreateElement(StringResources.ResolveString(-2069684121), namespaceUri);
                System.Xml.XmlElement dataElement = Document.CreateElement(StringResources.ResolveString(-2069684112), namespaceUri);
                // The namespace argument uses the same resource ID as namespaceUri, so the
                // attribute and the elements share one namespace.
                System.Xml.XmlAttribute typeAttribute = Document.CreateAttribute(StringResources.ResolveString(-2069684099), StringResources.ResolveString(-2069684156), StringResources.ResolveString(-2069684184));
                typeAttribute.Value = StringResources.ResolveString(-2069684143);
                dataElement.Attributes.Append(typeAttribute);
                // A null or empty cell still emits an empty data element, so later cells keep
                // their column positions.
                if (!string.IsNullOrEmpty(cellText))
                {
                    System.Xml.XmlText textNode = Document.CreateTextNode(cellText);
                    dataElement.AppendChild(textNode);
                }
                cellElement.AppendChild(dataElement);
                rowElement.AppendChild(cellElement);
            }
            parent.AppendChild(rowElement);
        }
    }
}

internal static class StringExtensions
{
    /// <summary>
    /// Only accents are ignored and the comparison stays ordinal, so "café" equals "cafe" but
    /// "Café" does not.
    /// </summary>
    internal static bool EqualsIgnoreAccents(this String first, String second)
    {
        String firstPlain = first.RemoveDiacritics();
        String secondPlain = second.RemoveDiacritics();
        return firstPlain == secondPlain;
    }

    internal static Boolean EqualsIgnoreAccentsAndCase(this String first, String second)
    {
        String firstPlain = first.RemoveDiacritics();
        String secondPlain = second.RemoveDiacritics();
        // Case folding follows the current culture, unlike EqualsIgnoreCase, which is ordinal.
        return firstPlain.Equals(secondPlain, StringComparison.CurrentCultureIgnoreCase);
    }

    internal static String RemoveDiacritics(this String text)
    {
        // FormD splits a precomposed letter such as "é" into "e" plus a combining acute, which the
        // loop then drops. Letters with no decomposition, such as "ø", pass through unchanged, and
        // the result is not recomposed.
        String normalized = text.Normalize(NormalizationForm.FormD);
        StringBuilder builder = new StringBuilder();
        for (System.Int32 index = 0; index < normalized.Length; index++)
        {
            Char character = normalized[(System.Int32)index];
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(character);
            }
        }
        return builder.ToString();
    }

    internal static Boolean EqualsIgnoreCase(this String first, String second)
    {
        // The static Equals tolerates nulls: two nulls are equal, and one null against a string is
        // not.
        return String.Equals(first, second, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The suffix follows every item, including the last, so ["a","b"] with ";" gives "a;b;". An
    /// empty sequence gives "".
    /// </summary>
    internal static String JoinWithSuffix(this IEnumerable<string> values, string suffix)
    {
        StringBuilder builder = new StringBuilder();
        foreach (string value in values)
        {
            builder.Append(value + suffix);
        }
        return builder.ToString();
    }
    
    /// <summary>
    /// The loop stops before the last item so the separator only falls between items, for example
    /// ["a","b","c"] with "," gives "a,b,c".
    /// </summary>
    internal static String JoinListWithSeparator(this IList<string> values, string separator)
    {
        if (values.Count == 0)
        {
            return string.Empty;
        }
        StringBuilder builder = new StringBuilder();
        for (System.Int32 index = 0; index < values.Count - 1; index++)
        {
            builder.Append(values[index]);
            builder.Append(separator);
        }
        builder.Append(values[values.Count - 1]);
        return builder.ToString();
    }

    internal static String JoinWithSeparator(this IEnumerable<string> values, string separator)
    {
        StringBuilder builder = new StringBuilder();
        // The sequence is enumerated once to count and again to join. With three items, remaining
        // goes 2, 1, 0, so separators follow only the first two.
        System.Int32 count = CollectionExtensions.CountItems<String>(values);
        System.Int32 remaining = count;
        foreach (String value in values)
        {
            builder.Append(value);
            if (--remaining > 0)
            {
                builder.Append(separator);
            }
        }
        return builder.ToString();
    }
   
    internal static Boolean ContainsIgnoreCase(this String text, String value)
    {
        // An empty value is found at index 0, so any non-null text contains it.
        return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1;
    }
   
    internal static String DecodeUtf8(this byte[] bytes)
    {
        // The default UTF8Encoding replaces invalid byte sequences with U+FFFD instead of
        // throwing.
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetString(bytes);
    }
   
    internal static String ReplaceIgnoreCase(this String text, String oldValue, String newValue)
    {
        // A capacity of -1 makes ReplaceCounted size its buffer from the text length.
        return ReplaceWithComparisonLimit(text, oldValue, newValue, StringComparison.OrdinalIgnoreCase, -1);
    }
   
    internal static String ReplaceIgnoreCaseCounted(this string text, string oldValue, string newValue, out System.Int32 count)
    {
        return ReplaceCounted(text, oldValue, newValue, StringComparison.OrdinalIgnoreCase, -1, out count);
    }
    
    internal static string ReplaceWithComparison(this string text, string oldValue, string newValue, StringComparison comparison)
    {
        return ReplaceWithComparisonLimit(text, oldValue, newValue, comparison, -1);
    }
    
    internal static string ReplaceWithComparisonLimit(this string text, string oldValue, string newValue, StringComparison comparison, int capacity)
    {
        System.Int32 count = 0;
        return ReplaceCounted(text, oldValue, newValue, comparison, capacity, out count);
    }
    
    /// <summary>
    /// Null text yields null and an empty oldValue returns the text untouched, both with count 0.
    /// Searching resumes after each replaced match, so inserted text is never rescanned. For
    /// example, "aXbxc" with "x" to "-" under OrdinalIgnoreCase gives "a-b-c" and count 2. A
    /// negative capacity means min(4096, text length).
    /// </summary>
    internal static string ReplaceCounted(this string text, string oldValue, string newValue, StringComparison comparison, int capacity, out System.Int32 count)
    {
        count = 0;
        if (text == null)
        {
            return null;
        }
        if (string.IsNullOrEmpty(oldValue))
        {
            return text;
        }
        System.Int32 start = 0;
        System.Int32 oldLength = oldValue.Length;
        System.Int32 position = text.IndexOf(oldValue, comparison);
        System.Text.StringBuilder builder = new System.Text.StringBuilder((capacity < 0 ? Math.Min(4096, text.Length) : capacity));
        while (position >= 0)
        {
            // Copies the unmatched stretch between the previous match end and this match.
            builder.Append(text, start, position - start);
            builder.Append(newValue);
            start = position + oldLength;
            count++;
            position = text.IndexOf(oldValue, start, comparison);
        }
        // Appends whatever follows the last match, or the whole text when nothing matched.
        builder.Append(text, start, (text.Length - start));
        return builder.ToString();
    }
   
    /// <summary>
    /// '*' matches any run and '?' matches one character, and letters compare case-insensitively.
    /// Tracing "abcd" against "a*d": 'a' matches, the star records pattern index 2 and retry 2, 'd'
    /// then fails on 'b' and 'c', each retry letting the star absorb one more character, and
    /// finally 'd' matches, so the result is true.
    /// </summary>
    internal static Boolean WildcardMatch(this String text, String pattern)
    {
        // A pattern equal to this resolved resource string matches any text without scanning.
        if (pattern == StringResources.ResolveString(-2069681636))
        {
            return true;
        }
        System.Int32 retryTextIndex = 0;
        System.Int32 starPatternIndex = 0;
        System.Int32 patternIndex = 0;
        System.Int32 textIndex = 0;
        // Past the pattern's end CharAt yields '\0', which fails to match, so text longer than a
        // star-free pattern returns false here.
        while (!IsAtEnd(text, textIndex) && CharAt(pattern, patternIndex) != '*')
        {
            if (!CharsEqualIgnoreCase(CharAt(pattern, patternIndex), CharAt(text, textIndex)) && CharAt(pattern, patternIndex) != '?')
            {
                return false;
            }
            patternIndex++;
            textIndex++;
        }
        while (!IsAtEnd(text, textIndex))
        {
            if (CharAt(pattern, patternIndex) == '*')
            {
                patternIndex++;
                if (IsAtEnd(pattern, patternIndex))
                {
                    return true;
                }
                starPatternIndex = patternIndex;
                // Records where to resume if the rest fails: the star will then swallow one more
                // text character.
                retryTextIndex = textIndex + 1;
                continue;
            }
            if (CharsEqualIgnoreCase(CharAt(pattern, patternIndex), CharAt(text, textIndex)) || CharAt(pattern, patternIndex) == '?')
            {
                patternIndex++;
                textIndex++;
                continue;
            }
            // Rewinds the pattern to just after the last star and advances the text start by one.
            patternIndex = starPatternIndex;
            textIndex = (retryTextIndex++);
        }
        // Trailing stars may match nothing, so they are skipped before checking that the pattern
        // is used up.
        while (CharAt(pattern, patternIndex) == '*')
        {
            patternIndex++;
        }
        return IsAtEnd(pattern, patternIndex);
    }
   
    internal static Match MatchRegex(this String text, String pattern)
    {
        return Regex.Match(text, ToWildcardRegex(pattern), RegexOptions.IgnoreCase);
    }
   
    internal static MatchCollection MatchesRegex(this String text, String pattern)
    {
        return Regex.Matches(text, ToWildcardRegex(pattern), RegexOptions.IgnoreCase);
    }
    
    internal static String ToWildcardRegex(String pattern)
    {
        // Escaping first makes every regex metacharacter literal, so only the two resolved tokens
        // get rewritten.
        return Regex.Escape(pattern).Replace(StringResources.ResolveString(-2069680519), StringResources.ResolveString(-2069680576)).Replace(StringResources.ResolveString(-2069680565), StringResources.ResolveString(-2069680558));
    }
    
    /// <summary>
    /// Returns '\0' for null, empty or past-end input, letting the wildcard loops read past either
    /// end safely.
    /// </summary>
    static Char CharAt(String text, System.Int32 index)
    {
        if (String.IsNullOrEmpty(text))
        {
            return '\0';
        }
        if (index >= text.Length)
        {
            return '\0';
        }
        return text[index];
    }
    
    static Boolean IsAtEnd(String text, System.Int32 index)
    {
        if (String.IsNullOrEmpty(text))
        {
            return true;
        }
        if (index >= text.Length)
        {
            return true;
        }
        return false;
    }
    
    static Boolean CharsEqualIgnoreCase(Char first, Char second)
    {
        // Char.ToLower uses the current culture.
        return Char.ToLower(first).Equals(Char.ToLower(second));
    }
    
    internal static Byte[] EncodeUtf8(this String text)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetBytes(text);
    }
    
    /// <summary>
    /// Any failure returns defaultValue, whether null, bad format or overflow, so both "12a" and
    /// "2147483648" give the default.
    /// </summary>
    internal static System.Int32 ParseIntOrDefault(this String text, int defaultValue)
    {
        try
        {
            return Int32.Parse(text);
        }
        catch
        {
            return defaultValue;
        }
    }
    
    /// <summary>
    /// A null encoding falls back to Encoding.UTF8, which writes a byte-order mark. An existing
    /// file is overwritten, and any write exception becomes false.
    /// </summary>
    internal static bool TrySaveText(this String text, String path, Encoding encoding)
    {
        if (encoding == null)
        {
            encoding = encoding = Encoding.UTF8;
        }
        try
        {
            File.WriteAllText(path, text, encoding);
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    /// <summary>
    /// Uses ordinal ==, so null matches a null item, and it returns the first matching position or
    /// -1.
    /// </summary>
    internal static System.Int32 IndexOfString(this IEnumerable<String> values, String value)
    {
        System.Int32 index = 0;
        foreach (String current in values)
        {
            if (current == value)
            {
                return index;
            }
            index++;
        }
        return -1;
    }
    
    internal static System.Int32 IndexOfContaining(this String[] values, String value)
    {
        for (System.Int32 index = 0; index < values.Length; index++)
        {
            // IndexOf(string) compares by the current culture, and an empty value matches the
            // first element.
            if (values[index].IndexOf(value) >= 0)
            {
                return index;
            }
        }
        return -1;
    }
}
