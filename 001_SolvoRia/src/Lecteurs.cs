/*
 * Holds a formatter and several small helpers. DefaultLocalizer returns plain text unchanged and,
 * in its format methods, passes the format string through ExceptionMessages.LocalizeText before
 * string.Format; the Strings variants also localize each string argument. ArgumentsCache and
 * StructKeyedBase cache a factory's result per key. ResourceText reads a string resource by id
 * from a native library file and falls back to the thumbnail IPC client.
 */
using System;
using System.Collections.Generic;

public sealed class DefaultLocalizer : IStringFormatter
{
    public DefaultLocalizer()
    {
    }

    /// <summary>
    /// No localization here: the text comes back exactly as given.
    /// </summary>
    public string Format(string QQch)
    {
        return QQch;
    }

    public string FormatWithArg(string ForFormat, object Param1)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), Param1);
    }

    public string FormatWithTwoArgs(string ForFormat, object Param1, object Param2)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), Param1, Param2);
    }

    public string FormatWithThreeArgs(string ForFormat, object Param1, object Param2, object Param3)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), Param1, Param2, Param3);
    }

    public string FormatWithArgs(string ForFormat, params object[] Params)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), Params);
    }

    public string FormatStringsWithOne(string ForFormat, string Param1)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), ExceptionMessages.LocalizeText(Param1));
    }

    public string FormatStringsWithTwo(string ForFormat, string Param1, string Param2)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), ExceptionMessages.LocalizeText(Param1), ExceptionMessages.LocalizeText(Param2));
    }

    public string FormatStringsWithThree(string ForFormat, string Param1, string Param2, string Param3)
    {
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), ExceptionMessages.LocalizeText(Param1), ExceptionMessages.LocalizeText(Param2), ExceptionMessages.LocalizeText(Param3));
    }

    /// <summary>
    /// Each string argument is localized before formatting, so "{0}-{1}" with "a" and "b" formats
    /// the localized forms of "a" and "b" into the localized format string.
    /// </summary>
    public string FormatStringArray(string ForFormat, params string[] Params)
    {
        List<object> NonTrad = new List<object>(Params.Length);
        foreach (string Param in Params) NonTrad.Add(ExceptionMessages.LocalizeText(Param));
        return string.Format(ExceptionMessages.LocalizeText(ForFormat), NonTrad.ToArray());
    }
}

internal sealed class ArgumentsCache<T0>
{
    private MemoCache<ObjectList, T0> _dict;
    private readonly Func<IList<object>, T0> _fonc;

    internal ArgumentsCache(Func<IList<object>, T0> f)
    {
        _fonc = f;
        // The argument array is wrapped in an ObjectList to serve as the key, and the factory
        // receives the wrapped items.
        _dict = new MemoCache<ObjectList, T0>(k => _fonc(k.Items));
    }

    internal T0 Get(object[] Args)
    {
        return _dict.GetOrCreate(new ObjectList(Args));
    }

    /// <summary>
    /// Removes the cached result for these arguments, so the next Get with the same arguments calls
    /// the factory again.
    /// </summary>
    internal void Reset(object[] Args)
    {
        _dict.Remove(new ObjectList(Args));
    }
}

/// <summary>
/// Adds only the requirement that keys implement IEquatable; caching comes from the base class.
/// </summary>
internal sealed class EquatableMemoizer<T0, T1> : StructKeyedBase<T0, T1> where T0 : IEquatable<T0>
{
    internal EquatableMemoizer(StructKeyedBase<T0, T1>.ValueFactory pFabrique) : base(pFabrique)
    {
    }
}

internal class StructKeyedBase<T0, T1>
{
    private readonly Dictionary<T0, T1> _valeurs;
    private readonly ValueFactory _fabrique;

    internal StructKeyedBase(ValueFactory pFabrique)
    {
        _fabrique = pFabrique;
        _valeurs = new Dictionary<T0, T1>();
    }

    internal T1 GetOrCreate(T0 pCle)
    {
        // The factory runs inside the lock, so concurrent callers wait while a value is built and
        // a key's factory runs at most once; if the factory throws, nothing is cached and the
        // exception reaches the caller.
        lock (_valeurs)
        {
            T1 R;
            if (_valeurs.TryGetValue(pCle, out R)) return R;
            R = _fabrique(pCle);
            _valeurs.Add(pCle, R);
            return R;
        }
    }

    internal delegate T1 ValueFactory(T0 p0);
}

internal static class ResourceText
{
    internal static string ReadText(string pFichier, int pId)
    {
        string R = Lire(pFichier, pId);
        // Null or empty text becomes null.
        if (string.IsNullOrEmpty(R)) return null;
        // One trailing NUL is stripped, so "Open\0" becomes "Open".
        if (R[R.Length - 1] == '\0') return R.Substring(0, R.Length - 1);
        return R;
    }

    private static string Lire(string pFichier, int pId)
    {
        try
        {
            // The library is disposed after the read; any exception, or a string without text,
            // falls through to the IPC client.
            using (NativeLibrary Bibliotheque = new NativeLibrary(pFichier))
            {
                string Texte = Bibliotheque.GetString(pId);
                if (CollectionExtensions.HasText(Texte)) return Texte;
            }
        }
        catch
        {
        }
        // Returns null when no IPC client instance exists.
        return ThumbnailIpcClient.Instance.Value?.GetText(pFichier, pId);
    }
}
