/*
 * Decides whether a name passes the main window's search text. The pattern is a lazily built
 * computed ObservableValue that recomputes a WildcardPattern each time searchText changes.
 */
using System;
using System.ComponentModel;

internal static class ProgramFilter
{
    private static Lazy<ObservableValue<WildcardPattern>> filter = new Lazy<ObservableValue<WildcardPattern>>(CreateFilter);

    /// <summary>
    /// Null, empty or whitespace-only patterns accept every name. The trimmed pattern is tested as
    /// a case-insensitive substring, or by wildcard matching when the pattern has wildcards.
    /// </summary>
    internal static bool Matches(string name)
    {
        var pattern = filter.Value.Valeur.Pattern;
        var hasWildcards = filter.Value.Valeur.HasWildcards;

        if (string.IsNullOrEmpty(pattern))
        {
            return true;
        }

        pattern = pattern.Trim();

        if (string.IsNullOrEmpty(pattern))
        {
            return true;
        }

        if (!hasWildcards)
        {
            if (Matcher.ContainsIgnoreCase(name, pattern))
            {
                return true;
            }
        }
        else if (Matcher.MatchesWildcard(name, pattern))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// First use needs MainWindow.Instance ready, since the pattern is computed immediately.
    /// </summary>
    private static ObservableValue<WildcardPattern> CreateFilter()
    {
        var observable = new ObservableValue<WildcardPattern>();

        observable.Initialise(CreatePattern, new BindingList {SolvoRia.MainWindow.Instance.Value.searchText});

        return observable;
    }

    private static WildcardPattern CreatePattern()
    {
        return new WildcardPattern(SolvoRia.MainWindow.Instance.Value.searchText.Valeur);
    }
}
