using System;
using System.ComponentModel;

internal static class ProgramFilter
{
    private static Lazy<ObservableValue<WildcardPattern>> filter = new Lazy<ObservableValue<WildcardPattern>>(CreateFilter);


    // ********************************************************************
    internal static bool Matches(string e)
    {
        var loc3 = filter.Value.Valeur.Pattern;
        var loc4 = filter.Value.Valeur.HasWildcards;


        // ********************************************************************
        if (string.IsNullOrEmpty(loc3))
        {
            return true;
        }

        loc3 = loc3.Trim();

        if (string.IsNullOrEmpty(loc3))
        {
            return true;
        }
        // ********************************************************************


        // ********************************************************************
        if (!loc4)
        {
            if (Matcher.ContainsIgnoreCase(e, loc3))
            {
                return true;
            }
        }
        else if (Matcher.MatchesWildcard(e, loc3))
        {
            return true;
        }

        return false;
    }





    // ********************************************************************
    private static ObservableValue<WildcardPattern> CreateFilter()
    {
        // ********************************************************************
        var loc1 = new ObservableValue<WildcardPattern>();

        loc1.Initialise(CreatePattern, new BindingList {SolvoRia.MainWindow.Instance.Value.searchText});
        // ********************************************************************

        return loc1;
    }

    private static WildcardPattern CreatePattern()
    {
        return new WildcardPattern(SolvoRia.MainWindow.Instance.Value.searchText.Valeur);
    }
}
