/*
 * Recovers the en-us form of an exception's message and routes string formatting through a
 * replaceable localizer. Each probe runs on a new thread whose CurrentUICulture is set before
 * Start and which is joined at once, so resource lookups made while reading Message or running a
 * constructor use that culture and leave the caller's own culture alone. Constructor probes are
 * memoized per constructor, and reverse resource lookups match text in the exception's assembly.
 */
using System.Runtime.CompilerServices;
using static System.Diagnostics.Debug;

public static class ExceptionMessages {
    /// <summary>
    /// All Localize, LocalizeText and Format* helpers delegate to whatever formatter this public
    /// field holds at call time, so replacing it changes every one of them.
    /// </summary>
    public static IStringFormatter Localizer = new DefaultLocalizer();
    private static System.Lazy<MemoCache<System.Reflection.ConstructorInfo, string>> constructorMessages = new System.Lazy<MemoCache<System.Reflection.ConstructorInfo, string>>(CreateConstructorMessageCache);
    private static System.Lazy<IConstructorMessageLookup<System.Reflection.ConstructorInfo, System.Globalization.CultureInfo, string>> localizedConstructorMessages = new System.Lazy<IConstructorMessageLookup<System.Reflection.ConstructorInfo, System.Globalization.CultureInfo, string>>(CreateLocalizedConstructorMessageCache);
    internal static readonly System.Lazy<System.Globalization.CultureInfo> NeutralCulture = new System.Lazy<System.Globalization.CultureInfo>(CreateNeutralCulture);
    private static System.Lazy<IResourceLookup<System.Reflection.Assembly, System.Globalization.CultureInfo, string, string>> resourceMessages = new System.Lazy<IResourceLookup<System.Reflection.Assembly, System.Globalization.CultureInfo, string, string>>(CreateResourceMessageCache);

public static string Localize(string s)  {
    return Localizer.Format(s);
}
    /// <summary>
    /// Returns Message as is under en-us. Otherwise it compares the message probed under en-us with
    /// the default-constructor texts, falls back to a reverse resource lookup, and prefixes the
    /// result with the exception's full type name.
    /// </summary>
    internal static string GetLocalizedMessage(this System.Exception _this) {

        var current = System.Threading.Thread.CurrentThread.CurrentUICulture;
        // Compared by value: the UI culture is seldom the cached instance that GetCultureInfo hands back.
        if (current.Equals(NeutralCulture.Value)) return _this.Message;

        // Join blocks until the en-us thread has read Message and ToString, so the probe's fields
        // are filled in before they are used below.
        var ans = new ExceptionProbe(_this);
        var t = new System.Threading.Thread(ans.Capture);
        t.CurrentUICulture = NeutralCulture.Value;
        t.Start();
        t.Join();

        var msg_en_US = default(string);

        // Any exception here is swallowed, leaving msg_en_US null and going on to the resource
        // lookup.
        try {
            var type = _this.GetType();
            var emptyctor = type.GetConstructor(System.Type.EmptyTypes);
            if (emptyctor != null) { // serializable exceptions without parameterless constructors?
                // Message of an instance built with no arguments on an en-us thread, computed once
                // per constructor; null if construction failed.
                var message = constructorMessages.Value.GetOrCreate(emptyctor);
                if (message != null) {
                    // The same construction, run under the caller's UI culture.
                    var message_en_US = localizedConstructorMessages.Value.Get(emptyctor, current);
                    if (message_en_US != null) {
                        // A match means the exception carries its stock message, so the en-us
                        // default text is returned without the label. Otherwise that text is kept
                        // and quoted in the labeled result.
                        if (ans.message == message
                            || ans.message == message_en_US) return message; // don't use localized/resources message
                        msg_en_US = message;
                    }
                }
            }
        }
        catch {}

        // Looks for a resource in the exception's assembly whose current-culture value equals
        // Message and takes the en-us string under the same key; null when none is found.
        var resourced_message = resourceMessages.Value.Get(_this.GetType().Assembly, current, _this.Message);
        var en_US = resourced_message != null;
        // For example, type N.E under de-DE with no constructor text and no resource match gives
        // ORIGINAL N.E MESSAGE: (no en-US MESSAGE RESOURCE FOR German (Germany) FOUND) followed
        // directly by the en-us probed message.
        return "ORIGINAL " + _this.GetType().FullName + " MESSAGE:"
            + (msg_en_US != null ? " \"" + msg_en_US + "\"" : string.Empty)
            + (en_US ? string.Empty : " (no en-US MESSAGE RESOURCE FOR " + System.Threading.Thread.CurrentThread.CurrentUICulture.EnglishName + " FOUND)")
            + (en_US ? resourced_message : ans.message);
    }
    /// <summary>
    /// Returns the full ToString text, stack trace included, as produced under en-us.
    /// </summary>
    internal static string GetNeutralMessage(this System.Exception _this) {
        var ans = new ExceptionProbe(_this);
        var t = new System.Threading.Thread(ans.Capture);
        t.CurrentUICulture = NeutralCulture.Value;
        t.Start();
        t.Join();
        return ans.fullText;
    }
    /// <summary>
    /// Uses the assembly's simple name as the resource base name. It scans the set for culture,
    /// parents included, for the first value equal to message and returns the en_US string for that
    /// key. No match, a missing set or any exception gives null.
    /// </summary>
    private static string ResourceManagerMessage(System.Reflection.Assembly @this, System.Globalization.CultureInfo culture, string message, System.Globalization.CultureInfo en_US) {
        try {
            var rm = new System.Resources.ResourceManager(@this.GetName().Name, @this);
            var rset = rm.GetResourceSet(culture, true, true);
            var rset_en_US = rm.GetResourceSet(en_US, true, true);
            foreach (System.Collections.DictionaryEntry de in rset) {
                if (de.Value.ToString() == message) {
                    return rset_en_US.GetString(de.Key.ToString(), false);
                }
            }
        }
        catch {
            return null;
        }
        return null;
    }
/// <summary>
/// Extension forms that pass their arguments unchanged to the matching Localizer method.
/// </summary>
public static string LocalizeText(this string s)  {
    return Localizer.Format(s);
}
public static string FormatArg(this string s, object p0)  {
    return Localizer.FormatWithArg(s, p0);
}
public static string FormatArgs(this string s, object p0, object p1)  {
    return Localizer.FormatWithTwoArgs(s, p0, p1);
}
public static string FormatArgs(this string s, object p0, object p1, object p2)  {
    return Localizer.FormatWithThreeArgs(s, p0, p1, p2);
}
public static string FormatArgs(this string s, object[] p0)  {
    return Localizer.FormatWithArgs(s, p0);
}
public static string FormatStr(this string s, string p0)  {
    return Localizer.FormatStringsWithOne(s, p0);
}
public static string FormatStrs(this string s, string p0, string p1)  {
    return Localizer.FormatStringsWithTwo(s, p0, p1);
}
public static string FormatStrs(this string s, string p0, string p1, string p2)  {
    return Localizer.FormatStringsWithThree(s, p0, p1, p2);
}
public static string FormatStrArray(this string s, string[] p0)  {
    return Localizer.FormatStringArray(s, p0);
}

    private static MemoCache<System.Reflection.ConstructorInfo, string> CreateConstructorMessageCache() {
        return new MemoCache<System.Reflection.ConstructorInfo, string>(ConstructInvokeMessage);
    }
    private static IConstructorMessageLookup<System.Reflection.ConstructorInfo, System.Globalization.CultureInfo, string> CreateLocalizedConstructorMessageCache() {
        return new IConstructorMessageLookup<System.Reflection.ConstructorInfo, System.Globalization.CultureInfo, string>(ConstructInvokeMessageIn);
    }
    private static System.Globalization.CultureInfo CreateNeutralCulture() {
        return System.Globalization.CultureInfo.GetCultureInfo("en-us");
    }
    private static IResourceLookup<System.Reflection.Assembly, System.Globalization.CultureInfo, string, string> CreateResourceMessageCache() {
        return new IResourceLookup<System.Reflection.Assembly, System.Globalization.CultureInfo, string, string>(NeutralResourceMessage);
    }
    /// <summary>
    /// Records what an instance made by the constructor reports. The fields stay null if invocation
    /// fails or the result is not an Exception, because the resulting error is swallowed.
    /// </summary>
    private sealed class ConstructorProbe {
        private readonly System.Reflection.ConstructorInfo constructor;
        internal ConstructorProbe(System.Reflection.ConstructorInfo constructor) {
            this.constructor = constructor;
        }
        internal string message;
        internal string fullText;
        internal void Invoke() {
            try {
                var constructor_instance = constructor.Invoke(null) as System.Exception;
                message = constructor_instance.Message;
                fullText = constructor_instance.ToString();
            }
            catch {
                ;
            }
        }
    }
    /// <summary>
    /// Probes under en-us. The MemoCache stores the result, null included, so each constructor is
    /// invoked this way only once.
    /// </summary>
    private static string ConstructInvokeMessage(System.Reflection.ConstructorInfo constructor) {
        try {
            var caller = new ConstructorProbe(constructor);
            var t = new System.Threading.Thread(caller.Invoke);
            t.CurrentUICulture = NeutralCulture.Value;
            t.Start();
            t.Join();
            return caller.message;
        }
        catch {
            return null;
        }
    }
    private static string ConstructInvokeMessageIn(System.Reflection.ConstructorInfo constructor, System.Globalization.CultureInfo culture) {
        try {
            var caller = new ConstructorProbe(constructor);
            var t = new System.Threading.Thread(caller.Invoke);
            t.CurrentUICulture = culture;
            t.Start();
            t.Join();
            return caller.message;
        }
        catch {
            return null;
        }
    }
    /// <summary>
    /// Reads from an existing exception on whichever thread calls Capture, which is how callers
    /// choose the culture.
    /// </summary>
    private sealed class ExceptionProbe {
        private readonly System.Exception exception;
        internal ExceptionProbe(System.Exception exception) {
            this.exception = exception;
        }
        internal string message;
        internal string fullText;
        internal void Capture() {
            message = exception.Message;
            fullText = exception.ToString();
        }
    }
    private static string NeutralResourceMessage(System.Reflection.Assembly assembly, System.Globalization.CultureInfo culture, string message) {
        return ResourceManagerMessage(assembly, culture, message, NeutralCulture.Value);
    }
}
