/*
 * String extension helpers: comparison that ignores accents and case, joining, replacement with a
 * chosen StringComparison, and a case-insensitive wildcard matcher using * and ?. Also converts
 * wildcards to regex, and provides parse and file-write helpers that return a default value
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
// ReSharper disable InconsistentNaming

internal static class Matcher
{
  internal static bool EqualsIgnoreAccents(this string text,string other)
  {
    string left=RemoveDiacritics(text);
    string right=RemoveDiacritics(other);

    return (left==right);
  }

  internal static bool EqualsIgnoreAccentsAndCase(this string text,string other)
  {
    string left=RemoveDiacritics(text);
    string right=RemoveDiacritics(other);
    return left.Equals(right,StringComparison.CurrentCultureIgnoreCase);
  }

  /// <summary>
  /// Decomposing to form D turns an accented letter into a base letter followed by combining marks,
  /// and every non-spacing mark is then dropped; for example "é" becomes "e".
  /// </summary>
  internal static string RemoveDiacritics(this string text)
  {
    string normalized=text.Normalize(NormalizationForm.FormD);
    StringBuilder builder=new StringBuilder();
    for(int index=0;index<normalized.Length;index++)
    {
      char character=normalized[index];

      if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(character)!=System.Globalization.UnicodeCategory.NonSpacingMark)
      {
        builder.Append(character);
      }
    }

    return builder.ToString();
  }

  internal static bool EqualsIgnoreCase(this string text,string other)
  {
    return String.Equals(text,other,StringComparison.OrdinalIgnoreCase);
  }

  internal static string JoinWithSuffix(this IEnumerable<string> items,string suffix)
  {
    StringBuilder builder=new StringBuilder();
    foreach(string item in items)
    {
      // The suffix follows every item, the last included: {"a","b"} with "," gives "a,b,".
      builder.Append(item+suffix);
    }

    return builder.ToString();
  }

  internal static string JoinList(this IList<string> items,string separator)
  {
    if (0==items.Count)
    {
      return string.Empty;
    }

    StringBuilder builder=new StringBuilder();
    // The separator goes after every item except the last, which is appended alone: {"a","b","c"}
    // with "-" gives "a-b-c".
    for(int index=0;index<items.Count-1;index++)
    {
      builder.Append(items[index]);
      builder.Append(separator);
    }

    builder.Append(items[items.Count-1]);
    return builder.ToString();
  }

  internal static string JoinEnumerable(this IEnumerable<string> items,string separator)
  {
    StringBuilder builder=new StringBuilder();
    // The sequence is counted first and then enumerated again, so that the separator can be left
    // off after the last item.
    int count=CollectionExtensions.CountItems(items);
    int remaining=count;
    foreach(string item in items)
    {
      builder.Append(item);
      if (0<(--remaining))
      {
        builder.Append(separator);
      }
    }

    return builder.ToString();
  }

  internal static bool ContainsIgnoreCase(this string text,string value)
  {
    return (-1!=text.IndexOf(value,StringComparison.OrdinalIgnoreCase));
  }

  internal static string ToUtf8String(this byte[] bytes)
  {
    UTF8Encoding encoding=new UTF8Encoding();
    return encoding.GetString(bytes);
  }

  internal static string ReplaceIgnoreCase(this string text,string oldValue,string newValue)
  {
    return ReplaceLimited(text,oldValue,newValue,StringComparison.OrdinalIgnoreCase,-1);
  }

  internal static string ReplaceIgnoreCaseCounted(this string text,string oldValue,string newValue,out int count)
  {
    return ReplaceCore(text,oldValue,newValue,StringComparison.OrdinalIgnoreCase,-1,out count);
  }

  internal static string ReplaceWithComparison(this string text,string oldValue,string newValue,StringComparison comparison)
  {
    return ReplaceLimited(text,oldValue,newValue,comparison,-1);
  }

  internal static string ReplaceLimited(this string text,string oldValue,string newValue,StringComparison comparison,int capacity)
  {
    int count=0;
    return ReplaceCore(text,oldValue,newValue,comparison,capacity,out count);
  }

  internal static string ReplaceCore(this string text,string oldValue,string newValue,StringComparison comparison,int capacity,out int count)
  {
    count=0;

    // Sanity check.
    if (null==text)
    {
      return null;
    }

    // An empty or null oldValue returns the text unchanged, because an empty search would match at
    // every index and never advance.
    if (String.IsNullOrEmpty(oldValue))
    {
      return text;
    }
    int start=0;
    int oldLength=oldValue.Length;
    int found=text.IndexOf(oldValue,comparison);
    // The initial capacity is the given capacity if it is non-negative, otherwise the text length
    // capped at 4096. It only presizes the builder.
    StringBuilder builder=new StringBuilder((capacity<0)?Math.Min(4096,text.Length):capacity);
    while (-1!=found)
    {
      builder.Append(text,start,found-start);
      builder.Append(newValue);
      // The search resumes after the replaced match, so matches never overlap and inserted text is
      // never searched: replacing "aa" in "aaa" makes one replacement and keeps the final "a".
      start=found+oldLength;
      count++;
      found=text.IndexOf(oldValue,start,comparison);
    }

    builder.Append(text,start,text.Length-start);
    string result=builder.ToString();
    return result;
  }

  internal static bool MatchesWildcard(this string text,string pattern)
  {
    if ((pattern=="*"))
    {
      return true;
    }

    int retryText=0;
    int retryPattern=0;
    int patternIndex=0;
    int textIndex=0;
    // First phase: characters are matched one by one until the pattern's first *. A mismatch here
    // fails at once, because no * exists yet to absorb it.
    while (!IsEnd(text,textIndex)&&(CharAt(pattern,patternIndex)!='*'))
    {
      if (!CharsEqualIgnoreCase(CharAt(pattern,patternIndex),CharAt(text,textIndex))&&(CharAt(pattern,patternIndex)!='?'))
      {
        return false;
      }

      patternIndex++;
      textIndex++;
    }

    while (!IsEnd(text,textIndex))
    {
      if (CharAt(pattern,patternIndex)=='*')
      {
        // Look for a match.
        patternIndex++;
        if (IsEnd(pattern,patternIndex))
        {
          return true;
        }

        // Record this position.
        retryPattern=patternIndex;
        // Saves the restart point: the pattern just after the *, and the text one past the current
        // position, so the * can later absorb one more character.
        retryText=textIndex+1;
      }
      else if (CharsEqualIgnoreCase(CharAt(pattern,patternIndex),CharAt(text,textIndex))||(CharAt(pattern,patternIndex)=='?'))
      {
        // Regular match.
        patternIndex++;
        textIndex++;
      }
      else
      {
        // Last * didn't entirely match, try the next position by
        // setting new start positions, one for the first filter index
        // and one for the input string.
        patternIndex=retryPattern;
        // Backtracks by retrying the pattern after the last * at the saved text position, then
        // moves that saved position on by one. Example: "a*c" on "abxc" fails with c against b,
        // retries at x, then at c, and matches.
        textIndex=retryText++;
      }
    }

    // Deal with extra stars e.g. "Law*" would fail without this.
    while (CharAt(pattern,patternIndex)=='*')
    {
      patternIndex++;
    }

    // Succeeds only if the pattern is used up; leftover literals fail, as with "ab" against "a".
    return IsEnd(pattern,patternIndex);
  }

  internal static Match RegexMatch(this string text,string pattern)
  {
    return Regex.Match(text,ToRegexPattern(pattern),RegexOptions.IgnoreCase);
  }

  internal static MatchCollection RegexMatches(this string text,string pattern)
  {
    return Regex.Matches(text,ToRegexPattern(pattern),RegexOptions.IgnoreCase);
  }

  internal static string ToRegexPattern(string pattern)
  {
    // Escapes regex metacharacters, then turns the escaped \* and \? back into .* and a dot, so
    // "a*.txt" becomes "a.*\.txt". The result is not anchored, so it can match anywhere in the
    // text.
    return Regex.Escape(pattern).Replace(@"\*",".*").Replace(@"\?",".");
  }

  static char CharAt(string text,int index)
  {
    // Empty text or an index past the end reads as char 0, which lets the wildcard matcher look
    // past the end without its own bounds checks.
    if (String.IsNullOrEmpty(text))
    {
      return (char)0;
    }
    if (index>=text.Length)
    {
      return (char)0;
    }
    return text[index];
  }

  static bool IsEnd(string text,int index)
  {
    if (String.IsNullOrEmpty(text))
    {
      return true;
    }
    if (index>=text.Length)
    {
      return true;
    }
    return false;
  }

  static bool CharsEqualIgnoreCase(char left,char right)
  {
    return Char.ToLower(left).Equals(Char.ToLower(right));
  }

  internal static byte[] ToUtf8Bytes(this string text)
  {
    UTF8Encoding encoding=new UTF8Encoding();
    return encoding.GetBytes(text);
  }

  internal static int ParseIntOrDefault(this string text,int defaultValue)
  {
    try
    {
      return int.Parse(text);
    }
    catch
    {
      ;
    }

    return defaultValue;
  }

  internal static bool TryWriteFile(this string text,string path,Encoding encoding)
  {
    if (null==encoding)
    {
      encoding=encoding=Encoding.UTF8;
    }
    try
    {
      // Returns false on any write failure instead of throwing; a null encoding means UTF-8.
      File.WriteAllText(path,text,encoding);
      return true;
    }
    catch
    {
      ;
    }

    return false;
  }

  internal static int IndexOfString(this IEnumerable<string> items,string value)
  {
    int index=0;
    foreach(string item in items)
    {
      if (item==value)
      {
        return index;
      }

      index++;
    }

    return -1;
  }

  internal static int IndexOfSubstring(this string[] items,string value)
  {
    for(int index=0;index<items.Length;index++)
    {
      // Returns the first element that contains value as a substring (culture-sensitive IndexOf),
      // not the first element equal to it.
      if (-1!=items[index].IndexOf(value))
      {
        return index;
      }
    }

    return -1;
  }
}
