/// <summary>
/// Observable list of launch entries where AddIfMissing and InsertIfMissing skip any entry whose
/// path already matches one in the list, compared case-insensitively through FindByPath, which
/// scans the list in order and returns the first match or null.
/// </summary>
internal class ShortcutCollectionBase : ThreadSafeObservableList<LaunchEntry>
{
    public ShortcutCollectionBase() : base()
    {
    }

    internal void AddIfMissing(LaunchEntry P)
    {
        LaunchEntry Temp;
        Temp = FindByPath(P.Path);
        if ((Temp != null)) return;
        Add(P);
    }

    internal void InsertIfMissing(int I, LaunchEntry P)
    {
        LaunchEntry Temp;
        Temp = FindByPath(P.Path);
        if ((Temp != null)) return;
        Insert(I, P);
    }

    internal LaunchEntry FindByPath(string pChemin)
    {
        foreach (LaunchEntry Element in this)
        {
            if (Matcher.EqualsIgnoreCase(Element.Path, pChemin)) return Element;
        }
        return null;
    }
}
