/*
 * Pairs a three-field value key with a paged sorted index that maps T0 keys to int values.
 * MemoTripleKey compares, hashes and prints its three fields together and exposes them by position
 * 0 to 2. DiskIndex keeps in _racines the lowest key of each page with that page's number, finds a
 * page by binary search over those keys, loads it from PageFile on demand into _pages, and splits
 * any page that grows past the page size, chaining pages in key order through NextPage. Put,
 * TryGetValue, GetPositions and Delete hold _verrou; changes stay in memory until Flush writes
 * dirty pages and Save writes the roots and the free list, then closes the file.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Equality and hashing call Equals and GetHashCode on each field itself, so all three fields must
/// be non-null for these members to work.
/// </summary>
public struct MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> : System.IEquatable<MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>>, System.Collections.Generic.IEqualityComparer<MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>>, IIndexedList
{
    public ElementTypeT1 First;
    public ElementTypeT2 Second;
    public ElementTypeT3 Third;

    #region Constructor
    public MemoTripleKey(ElementTypeT1 _ItemT1, ElementTypeT2 _ItemT2, ElementTypeT3 _ItemT3)
    {
        First = _ItemT1;
        Second = _ItemT2;
        Third = _ItemT3;
    }
    #endregion

    #region Equality Comparison
    public static bool operator ==(MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseOne, MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseTwo)
    {
        // Compares field by field through the left operand's Equals and stops at the first
        // mismatch.
        return _PleaseOne.First.Equals(_PleaseTwo.First) && _PleaseOne.Second.Equals(_PleaseTwo.Second) && _PleaseOne.Third.Equals(_PleaseTwo.Third);
    }

    public static bool operator !=(MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseOne, MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseTwo)
    {
        return !_PleaseOne.First.Equals(_PleaseTwo.First) || !_PleaseOne.Second.Equals(_PleaseTwo.Second) || !_PleaseOne.Third.Equals(_PleaseTwo.Third);
    }

    public override bool Equals(object _Other)
    {
        MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _Tuple = (MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>)_Other;
        return this == _Tuple;
    }

    #region IEquatable Members

    bool System.IEquatable<MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>>.Equals(MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _Other)
    {
        return this == _Other;
    }

    #endregion

    #region IEqualityComparer Members

    bool System.Collections.Generic.IEqualityComparer<MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>>.Equals(MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseOne, MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseTwo)
    {
        return _PleaseOne == _PleaseTwo;
    }

    #endregion

    public override int GetHashCode()
    {
        // The XOR of the three field hashes gives equal keys equal hashes, but swapping two fields
        // of the same type gives the same hash as well: with int fields, (1, 2, 3) and (2, 1, 3)
        // both give 1^2^3 = 0.
        return First.GetHashCode() ^ Second.GetHashCode() ^ Third.GetHashCode();
    }

    #region IEqualityComparer Members

    int System.Collections.Generic.IEqualityComparer<MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3>>.GetHashCode(MemoTripleKey<ElementTypeT1, ElementTypeT2, ElementTypeT3> _PleaseOne)
    {
        return _PleaseOne.GetHashCode();
    }

    #endregion
    #endregion

    public override string ToString()
    {
        return "(" + First.ToString() + " ; " + Second.ToString() + " ; " + Third.ToString() + ")";
    }

    /// <summary>
    /// Positions 0, 1 and 2 map to First, Second and Third; any other index throws
    /// IndexOutOfRangeException.
    /// </summary>
    public object GetItem(int _Index)
    {
        switch (_Index)
        {
            case 0:
                return First;
            case 1:
                return Second;
            case 2:
                return Third;
            default:
                throw new IndexOutOfRangeException();
        }
    }

    /// <summary>
    /// The value is cast to the field's type, so a value of another type throws
    /// InvalidCastException.
    /// </summary>
    public void SetItem(int _Index, object _Value)
    {
        switch (_Index)
        {
            case 0:
                First = (ElementTypeT1)_Value;
                return;
            case 1:
                Second = (ElementTypeT2)_Value;
                return;
            case 2:
                Third = (ElementTypeT3)_Value;
                return;
            default:
                throw new IndexOutOfRangeException();
        }
    }
}

/// <summary>
/// Sorted index spread over pages. _racines maps each page's lowest key to a Point2 whose X is the
/// page number. Pages load on demand into _pages, and Flush writes back those with Dirty set.
/// </summary>
internal sealed class DiskIndex<T0> where T0 : IComparable<T0>
{
    private PageFile<T0> _fichier;
    /// <summary>
    /// Holds the value passed to the most recent Put, starting from the value that Load reads from
    /// the file; GetLastIndex returns it.
    /// </summary>
    private int _derniereValeur;
    private int _taillePage;
    /// <summary>
    /// Running total of the seconds spent in Divise, written to the log by Flush and returned by
    /// GetStats as Minimum.
    /// </summary>
    private double _dureeDivisions;
    private IMemberInvoker _journal = LogFactory.GetLogger(typeof(DiskIndex<T0>));
    /// <summary>
    /// X of each Point2 is the page number; when Divise records a page, Y is that page's entry
    /// count.
    /// </summary>
    private SynchronizedSortedList<T0, Point2> _racines = new SynchronizedSortedList<T0, Point2>();
    private PageDictionary<int, IndexPage<T0>> _pages = new PageDictionary<int, IndexPage<T0>>();
    /// <summary>
    /// Load fills this list and Save writes it back; nothing else in this class changes it.
    /// </summary>
    private List<int> _libres = new List<int>();
    /// <summary>
    /// When true, Put keeps a per-key history of values in the file each time an existing key is
    /// overwritten.
    /// </summary>
    private bool _historique = true;
    private object _verrou = new object();

    public DiskIndex(string pFolderName, string pModel, byte pTailleCle, ushort pTaillePage, bool pMaj)
    {
        _historique = pMaj;
        _fichier = new PageFile<T0>(pFolderName + System.IO.Path.DirectorySeparatorChar + pModel, pTailleCle, pTaillePage);
        _taillePage = pTaillePage;
        _fichier.Load(_libres, _racines, out _derniereValeur);
        // An empty index gets one empty page keyed by the serializer's default value, so
        // TrouvePage has a root at index 0 to return.
        if (_racines.Count() == 0)
        {
            IndexPage<T0> Page = new IndexPage<T0>();
            Page.LowestKey = (T0)SerializerFactory<T0>.GetDefaultValue();
            Page.Number = _fichier.NewPage();
            Page.Dirty = true;
            _racines.Add(Page.LowestKey, new Point2(Page.Number, 0, 0));
            _pages.Add(Page.Number, Page);
        }
    }

    public int GetLastIndex()
    {
        return _derniereValeur;
    }

    public void Put(T0 pEntree, int pValeur)
    {
        lock (_verrou)
        {
            Point2 Position;
            IndexPage<T0> Page = TrouvePage(pEntree, out Position);
            IndexPair Paire;
            // For an existing key with history on, Historise first seeds a history with the old
            // value if there is none, then the new value is appended, so the history ends with the
            // value being stored.
            if (Page.Entries.TryGetValue(pEntree, out Paire))
            {
                if (_historique)
                {
                    Historise(pEntree, ref Paire);
                    _fichier.AddToHistory(Paire.Second, pValeur);
                }
                Paire.First = pValeur;
                Page.Entries.Set(pEntree, Paire);
            }
            else
            {
                Paire = new IndexPair(pValeur);
                Position.Y = Position.Y + 1;
                Page.Entries.Add(pEntree, Paire);
            }
            // A page splits once it holds more than _taillePage keys.
            if (Page.Entries.Count() > _taillePage)
            {
                // After the split, Page keeps the lower half of the keys; the Dirty flag set just
                // below covers it, and Divise marks the new page itself.
                Divise(Page);
            }
            // Updated on every Put, whether the key was overwritten or added.
            _derniereValeur = pValeur;
            Page.Dirty = true;
        }
    }

    public bool TryGetValue(T0 pEntree, out int pValeur)
    {
        // -1 is what the caller receives when the key is absent.
        pValeur = (-1);
        lock (_verrou)
        {
            Point2 Position;
            IndexPage<T0> Page = TrouvePage(pEntree, out Position);
            IndexPair Paire;
            bool Trouve = Page.Entries.TryGetValue(pEntree, out Paire);
            if (Trouve)
            {
                pValeur = Paire.First;
            }
            return Trouve;
        }
    }

    /// <summary>
    /// Only pages with Dirty set are written, in ascending page number, and the flag is then cleared.
    /// Roots and the free list are written by Save, not here.
    /// </summary>
    public void Flush()
    {
        _journal.RaiseChanged(StringResources.ResolveString(916784126) + _dureeDivisions, new object[0]);
        _journal.RaiseChanged(StringResources.ResolveString(916784088) + _racines.Count(), new object[0]);
        // Page numbers are sorted so dirty pages reach the file in ascending order.
        int[] Numeros = _pages.GetKeys();
        Array.Sort(Numeros);
        foreach (int Numero in Numeros)
        {
            IndexPage<T0> Page = _pages.Get(Numero);
            if (Page.Dirty)
            {
                _fichier.WritePage(Page);
                Page.Dirty = false;
            }
        }
        _fichier.Flush();
    }

    /// <summary>
    /// Writes only the roots and the free list before closing the file; pages still dirty in memory
    /// are written only by Flush, so Flush has to run before Save to keep them.
    /// </summary>
    public void Save()
    {
        _fichier.Save(_racines, _libres);
        _fichier.Close();
    }

    /// <summary>
    /// Starts at the first key not below pEntree in its page, then takes every key of each
    /// following page through NextPage until -1. With page keys {3, 7, 9} and pEntree 5, BinarySearch
    /// returns ~1, so the walk starts at 7.
    /// </summary>
    public IEnumerable<KeyValuePair<T0, int>> GetEntries(T0 pEntree)
    {
        List<KeyValuePair<T0, int>> R = new List<KeyValuePair<T0, int>>();
        Point2 Position;
        IndexPage<T0> Page = TrouvePage(pEntree, out Position);
        T0[] Cles = Page.Entries.GetKeys();
        Array.Sort(Cles);
        int Debut = Array.BinarySearch(Cles, pEntree);
        if (Debut < 0) Debut = ~Debut;
        for (int i = Debut; i < Cles.Length; i++)
        {
            R.Add(new KeyValuePair<T0, int>(Cles[i], Page.Entries.Get(Cles[i]).First));
        }
        while (Page.NextPage != -1)
        {
            Page = LirePage(Page.NextPage);
            Cles = Page.Entries.GetKeys();
            Array.Sort(Cles);
            foreach (T0 Cle in Cles)
            {
                R.Add(new KeyValuePair<T0, int>(Cle, Page.Entries.Get(Cle).First));
            }
        }
        return R;
    }

    public IEnumerable<int> GetPositions(T0 pEntree)
    {
        // Returns the key's recorded history when it has one, and an empty list when the key is
        // missing or was never overwritten with history on.
        lock (_verrou)
        {
            Point2 Position;
            IndexPage<T0> Page = TrouvePage(pEntree, out Position);
            IndexPair Paire;
            bool Trouve = Page.Entries.TryGetValue(pEntree, out Paire);
            // A Second of -1 means no history was ever started for this key.
            if (Trouve && Paire.Second != -1)
            {
                return _fichier.GetHistory(Paire.Second);
            }
            return new List<int>();
        }
    }

    public void SetLastIndex(int pPosition)
    {
        _fichier.SetLastIndex(pPosition);
    }

    /// <summary>
    /// The page is marked dirty even when nothing was removed; an emptied page keeps its root entry
    /// and stays in the NextPage chain.
    /// </summary>
    public bool Delete(T0 pEntree)
    {
        lock (_verrou)
        {
            Point2 Position;
            IndexPage<T0> Page = TrouvePage(pEntree, out Position);
            bool Supprime = Page.Entries.Remove(pEntree);
            if (Supprime)
            {
                Position.Y = Position.Y - 1;
            }
            Page.Dirty = true;
            return Supprime;
        }
    }

    public ValueRange GetStats()
    {
        ValueRange R = new ValueRange();
        R.Minimum = _dureeDivisions;
        R.Count = _racines.Count();
        return R;
    }

    /// <summary>
    /// Moves the upper half of the sorted keys to a new page linked right after pPage. With keys
    /// {1, 2, 3, 4, 5}, the loop starts at 5 / 2 = 2, so 3, 4 and 5 move and the new page's lowest
    /// key is 3, while 1 and 2 stay.
    /// </summary>
    private void Divise(IndexPage<T0> pPage)
    {
        DateTime Debut = LocalClock.LocalNow();
        IndexPage<T0> Nouvelle = new IndexPage<T0>();
        Nouvelle.Number = _fichier.NewPage();
        Nouvelle.NextPage = pPage.NextPage;
        Nouvelle.Dirty = true;
        pPage.NextPage = Nouvelle.Number;
        T0[] Cles = pPage.Entries.GetKeys();
        Array.Sort(Cles);
        for (int i = Cles.Length / 2; i < Cles.Length; i++)
        {
            Nouvelle.Entries.Add(Cles[i], pPage.Entries.Get(Cles[i]));
            pPage.Entries.Remove(Cles[i]);
        }
        Nouvelle.LowestKey = Cles[Cles.Length / 2];
        // pPage's root is removed under its old lowest key and re-added under its actual smallest
        // key Cles[0], with Y set to the count left after the move.
        _racines.Remove(pPage.LowestKey);
        _racines.Remove(Cles[0]);
        _racines.Add(Cles[0], new Point2(pPage.Number, pPage.Entries.Count(), 0));
        pPage.LowestKey = Cles[0];
        _racines.Add(Nouvelle.LowestKey, new Point2(Nouvelle.Number, Nouvelle.Entries.Count(), 0));
        _pages.Add(Nouvelle.Number, Nouvelle);
        // Adds the elapsed seconds to the total that Flush logs and GetStats reports.
        _dureeDivisions += LocalClock.LocalNow().Subtract(Debut).TotalSeconds;
    }

    /// <summary>
    /// A null key skips the search and takes the root at index 0; the chosen page is read from the
    /// file and cached in _pages only if it is not already there.
    /// </summary>
    private IndexPage<T0> TrouvePage(T0 pEntree, out Point2 pPosition)
    {
        int Numero = -1;
        bool Trouve = false;
        int Indice = 0;
        if (pEntree != null)
        {
            Indice = ChercheRacine(pEntree, ref Trouve);
        }
        pPosition = _racines.ValueAt(Indice);
        Numero = pPosition.X;
        IndexPage<T0> Page;
        if (!_pages.TryGetValue(Numero, out Page))
        {
            Page = _fichier.ReadPage(Numero);
            _pages.Add(Numero, Page);
        }
        return Page;
    }

    /// <summary>
    /// Same cache-or-read step as TrouvePage, but by page number, used to follow NextPage links.
    /// </summary>
    private IndexPage<T0> LirePage(int pNumero)
    {
        IndexPage<T0> Page;
        if (!_pages.TryGetValue(pNumero, out Page))
        {
            Page = _fichier.ReadPage(pNumero);
            _pages.Add(pNumero, Page);
        }
        return Page;
    }

    private void Historise(T0 pEntree, ref IndexPair pPaire)
    {
        // The first value is recorded when the history starts; Put records each later one.
        if (pPaire.Second == -1)
        {
            pPaire.Second = _fichier.NewHistory();
            _fichier.AddToHistory(pPaire.Second, pPaire.First);
        }
    }

    /// <summary>
    /// Binary search over the root keys that returns the index of an exact match, otherwise of the
    /// last root key below pEntree, or 0 when every root key is above it. With roots {0, 10, 20}
    /// and pEntree 15: Milieu 1 gives 10 &lt; 15, so Dernier = 1 and Bas = 2; Milieu 2 gives 20
    /// &gt; 15, so Haut = 1; the loop ends and the result is 1, the page starting at 10.
    /// </summary>
    private int ChercheRacine(T0 pEntree, ref bool pTrouve)
    {
        if (_racines.Count() == 0)
        {
            return 0;
        }
        int Dernier = 0;
        int Bas = 0;
        int Haut = _racines.Count() - 1;
        int Milieu = 0;
        while (Bas <= Haut)
        {
            Milieu = (Bas + Haut) >> 1;
            T0 Cle = _racines.KeyAt(Milieu);
            int Comparaison = Cle.CompareTo(pEntree);
            if (Comparaison < 0)
            {
                Dernier = Milieu;
                Bas = Milieu + 1;
            }
            if (Comparaison == 0)
            {
                pTrouve = true;
                return Milieu;
            }
            if (Comparaison > 0)
            {
                Haut = Milieu - 1;
            }
        }
        return Dernier;
    }
}
