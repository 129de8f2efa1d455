/*
 * Display node for a launchable file path in a tree view: it holds the path, label, expanded
 * state, parent and children, and raises PropertyChanged for bound properties. Details about the
 * file come from an ImageRequest built lazily by ItemLoader.CreateInfo, which also replaces the
 * label with the request's display name when it runs. The icon comes through a RaceValue fed by
 * one provider, either a thumbnail from the request or, when UseFileIcon is set, an icon looked up
 * from the target path. Tooltip text, background and visibility are worked out again on each read.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;

internal class LaunchEntry : INotifyPropertyChanged, IDisplayItem
{
    internal string Path;
    internal bool RequiresElevation;
    /// <summary>
    /// Built on the first call that needs it (GetInfo, Astuce, an icon provider), or during the
    /// constructor when immediate loading is requested.
    /// </summary>
    private Lazy<ImageRequest> _elem;
    protected string text;
    private ThreadSafeObservableList<IDisplayItem> _enfants;
    private bool _expanded;
    private IDisplayItem _parent;
    internal bool UseFileIcon;
    private RaceValue<ImageSource> _iconeAfficheeMem;

    internal LaunchEntry(string pId, string pTexte = null, Lazy<ImageRequest> pElem = null, bool pIconeFichier = false, bool pChargementImmédiat = false)
    {
        ItemLoader Chargeur = new ItemLoader();
        Chargeur.Path = pId;
        Chargeur.Owner = this;
        if (pElem == null)
        {
            // When no request is supplied, ItemLoader builds it from the path and also updates
            // this entry's text when it runs.
            pElem = new Lazy<ImageRequest>(new Func<ImageRequest>(Chargeur.CreateInfo));
        }
        // pChargementImmédiat forces the info to load now, on the constructing thread, instead of on first
        // tooltip or icon access.
        if (pChargementImmédiat) { ImageRequest info = pElem.Value; }
        // Without pChargementImmédiat the text comes from the file name alone, so the info does not have to
        // load just to label the node.
        if (pTexte == null) if (pChargementImmédiat) pTexte = pElem.Value.DisplayName(); else pTexte = FileSystemHelper.GetNameWithoutRawExtension(Chargeur.Path);
        Texte = pTexte;
        _elem = pElem;
        Path = Chargeur.Path;
        UseFileIcon = pIconeFichier;
        // Exactly one provider is added, chosen by UseFileIcon.
        ItemList<ImageSource> Sources = new ItemList<ImageSource>();
        if (!UseFileIcon) Sources.Add(new ValueProvider<ImageSource>(IconeMiniature));
        if (UseFileIcon) Sources.Add(new ValueProvider<ImageSource>(IconeDuType));
        // The priority passed to RaceValue is Lowest for file-type icons and Normal for
        // thumbnails.
        ThreadPriority Priorite = UseFileIcon ? ThreadPriority.Lowest : ThreadPriority.Normal;
        // Icon change notifications go through RaisePropertyChanged; the initial icon value is
        // null.
        _iconeAfficheeMem = new RaceValue<ImageSource>(StringResources.ResolveString(916790076), new MessageHandler(RaisePropertyChanged), Sources, true, (ImageSource)null, Priorite);
        if (pChargementImmédiat)
        {
            // Reads Icone and Texte during construction when immediate loading is requested, so
            // their getters run now rather than on first binding.
            ImageSource TempIcone = Icone;
            string TempTexte = Texte;
        }
    }

    internal ImageRequest GetInfo()
    {
        return _elem.Value;
    }

    internal bool IsInfoLoaded()
    {
        return _elem.IsValueCreated;
    }

    /// <summary>
    /// Built from the display name, an " [alt]" tag when RequiresElevation is set, the description,
    /// the shortcut file path for BlankShortcutInfo, and the target path for LinkInfo or
    /// ShortcutFile, each on its own line. For example, display name "Editor", elevated, with
    /// description "Text", gives "Editor [alt]\nText".
    /// </summary>
    public string Astuce
    {
        get
        {
            string R = GetInfo().DisplayName();
            if (RequiresElevation) R = R + " [alt]";
            if (GetInfo().Description() != null) R = R + "\n" + GetInfo().Description();
            if (GetInfo() is BlankShortcutInfo) R = R + "\n" + GetInfo().ShortcutFilePath();
            if ((GetInfo() is LinkInfo) || (GetInfo() is ShortcutFile)) if (GetInfo().TargetPath() != null) R = R + "\n" + GetInfo().TargetPath();
            return R;
        }
    }

    public ZaldaVik.LinearGradientBrushWithOptionalTransparency Fond
    {
        get
        {
            if (!GetIsExpanded()) return BrushResources.FallbackBrush;
            return BrushResources.SelectionBrush;
        }
    }

    /// <summary>
    /// Returns one color string for the collapsed state and another for the expanded state,
    /// following the same test as Fond.
    /// </summary>
    public string GetStateLabel()
    {
        if (!GetIsExpanded()) return "#FFbffdff";
        return "#FFa5cdb6";
    }

    public Visibility Visible
    {
        get
        {
            // Reads the main window's refreshCheckBox on every call, so the result follows that
            // box's current state.
            bool Alt = SolvoRia.MainWindow.Instance.Value.refreshCheckBox.IsChecked.Value;
            bool LeTexteIndique = ProgramFilter.Matches(Texte);
            // An entry that requires elevation is hidden unless the box is checked; otherwise it
            // is shown only when ProgramFilter matches its text.
            if ((RequiresElevation) && (!Alt)) return Visibility.Collapsed;
            if (LeTexteIndique) return Visibility.Visible;
            return Visibility.Collapsed;
        }
    }

    public ImageSource Icone { get { return _iconeAfficheeMem.Value; } set { _iconeAfficheeMem.Value = value; } }

    public string Texte
    {
        get { return text; }
        set
        {
            // Notifies only on an actual change, so setting the same text twice raises nothing.
            if (text != value)
            {
                text = value;
                RaisePropertyChanged("Texte");
            }
        }
    }

    public ThreadSafeObservableList<IDisplayItem> GetChildren()
    {
        return _enfants;
    }

    public void SetChildren(ThreadSafeObservableList<IDisplayItem> value)
    {
        if (_enfants != value)
        {
            _enfants = value;
            RaisePropertyChanged(StringResources.ResolveString(916790122));
        }
    }

    public bool GetIsExpanded()
    {
        return _expanded;
    }

    public void SetIsExpanded(bool value)
    {
        if (_expanded != value)
        {
            _expanded = value;
            RaisePropertyChanged("IsExpanded");
        }
    }

    public IDisplayItem GetParent()
    {
        return _parent;
    }

    public void SetParent(IDisplayItem value)
    {
        if (_parent != value)
        {
            _parent = value;
            RaisePropertyChanged("Parent");
        }
    }

    internal void AddChild(LaunchEntry pEnfant)
    {
        // The children list is created on the first child, so GetChildren returns null for an
        // entry that never had one.
        if (GetChildren() == null) SetChildren(new ThreadSafeObservableList<IDisplayItem>());
        GetChildren().Add(pEnfant);
    }

    public event PropertyChangedEventHandler PropertyChanged;
    internal void RaisePropertyChanged(string info)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
    }

    /// <summary>
    /// Loads a 32x32 image from the request; when none comes back, the current icon is returned,
    /// which may be null.
    /// </summary>
    private ImageSource IconeMiniature()
    {
        IconImage image = ImageLoader.LoadImage(_elem.Value, 32, 32);
        if (image == null) if (_iconeAfficheeMem.Value != null) return _iconeAfficheeMem.Value; else return null;
        return image.ToImageSource();
    }

    private ImageSource IconeDuType()
    {
        IconImage image = null;
        // Looks up the icon from the target path of the request, also passing this entry's own
        // path, at 32x32; it falls back to the current icon in the same way as IconeMiniature.
        if (GetInfo() != null) image = ImageLoader.LoadFromPath(GetInfo().TargetPath(), 32, 32, Path);
        if (image == null) if (_iconeAfficheeMem.Value != null) return _iconeAfficheeMem.Value; else return null;
        return image.ToImageSource();
    }

    /// <summary>
    /// Carries the path and the owning entry into the lazy factory.
    /// </summary>
    private sealed class ItemLoader
    {
        public LaunchEntry Owner;
        public string Path;

        public ItemLoader()
        {
        }

        public ImageRequest CreateInfo()
        {
            // ResourceText.ReadText is handed over as the reader for resource strings referenced
            // by the file.
            ImageRequest info = ImageRequest.FromPath(Path, new Func<string, int, string>(ResourceText.ReadText));
            // Setting the owner's text raises PropertyChanged on whichever thread first forces the
            // lazy value.
            Owner.Texte = info.DisplayName();
            return info;
        }
    }
}
