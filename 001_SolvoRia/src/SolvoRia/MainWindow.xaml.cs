/*
 * A launcher's main window: construction loads saved options and, until a license is accepted,
 * shows it in a dialog, then defers binding setup and per-list handler wiring to the dispatcher.
 * On Loaded, a worker thread builds the recent, shortcut, favorites and library stores and posts
 * their ListBox bindings and sort orders to the UI thread at Background priority. Enter,
 * double-click or a menu item on a list takes its selected LaunchEntry to LancerDepuisFichier,
 * which tries a direct shell start and then a start through a system-root executable, and on
 * success records the entry in the recent list or the library. Drag and drop reorders or adds
 * entries in lists bound to RaccourcisFavoris, closing saves the recent list, shortcuts and
 * favorites, and AutoStartup keeps files in the user's Startup folder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.Xml;
using System.Windows.Markup;
using System.Reflection;
using ZaldaVik;
using GarleRa;

namespace SolvoRia
{
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Lazy defers the lookup to first use of Value, and Lazy caches whatever FindCurrent
        /// returns, so a read made before Application.Current.MainWindow is set keeps returning
        /// null from then on.
        /// </summary>
        public static Lazy<MainWindow> Instance = new Lazy<MainWindow>(FindCurrent);
        static MainWindow FindCurrent()
        {
            return Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Resource keys for the two context menus that ListBox_ContextMenuOpeningAEclipser chooses
        /// between: the favorites menu for appsListBox and favoritesListBox, the recents menu for
        /// every other list.
        /// </summary>
        public static readonly string CleMenuFavoris = StringResources.ResolveString(916789632);
        public static readonly string CleMenuRecents = StringResources.ResolveString(916789695);

        public MainWindow()
        {
            // InitializeComponent must run first: everything below uses the named controls it
            // creates.
            InitializeComponent();

            ErrorReporter.Register();

            // If the license is refused, Close is called from inside the constructor, but the
            // constructor still goes on and queues the deferred setup below.
            ChargerOptionsEtLicence();

            // Queued rather than run inline, so bindings, DataContext and the per-list wiring
            // happen only after the constructor has returned and the dispatcher reaches this item.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CréerOptions();
                this.DataContext = this;
                // Called with each list the declared-apps tree hands over. The list gets the same
                // launch, drag and context-menu handlers as the other lists, the shared item
                // template, and a background bound to a property of a brush resource.
                declaredAppsTree.SelectionCallbackHandler = (e, v, f) =>
                {
                    e.MouseMove += ListBox_MouseMove;
                    e.ContextMenuOpening += ListBox_ContextMenuOpening;
                    e.MouseDoubleClick += ListBox_MouseDoubleClick;
                    e.KeyDown += ListBox_KeyDown;
                    // The as casts yield null if the resource is missing or has another type,
                    // which leaves the list with no template or a binding with a null source.
                    DataTemplate template = Application.Current.Resources[StringResources.ResolveString(916789620)] as DataTemplate;
                    e.ItemTemplate = template;
                    LinearGradientBrushWithOptionalTransparency cb = Application.Current.Resources[StringResources.ResolveString(916789590)] as LinearGradientBrushWithOptionalTransparency;
                    Binding bind = new Binding(StringResources.ResolveString(916789576));
                    bind.Source = cb;
                    e.SetBinding(ListBox.BackgroundProperty, bind);

                };
                // Closed is hooked here, so the thumbnail client is disposed on close only once
                // this deferred setup has run.
                this.Closed += new EventHandler(MainWindow_Closed);
            }));
        }

        /// <summary>
        /// Checks IsValueCreated first, so closing never creates a thumbnail client just to dispose
        /// it.
        /// </summary>
        void MainWindow_Closed(object sender, EventArgs e)
        {
            if (ThumbnailIpcClient.Instance.IsValueCreated)
            {
                ThumbnailIpcClient.Instance.Value.Dispose();
            }
        }

        Debouncer debouncer = new Debouncer(5d);

        /// <summary>
        /// Width of the left panel column, linked both ways with isPanelVisible in CréerOptions.
        /// </summary>
        BoundValue<System.Windows.GridLength> colonnePanneauGauche;

        internal BoundValue<bool?> isPanelVisible;
        internal BoundValue<string> searchText;

        private OptionsMémorisées options;
        /// <summary>
        /// Text built from the running assembly: "Version" and its four-part version, a new line,
        /// the file name, " du " and the UTC last-write date as year/month/day with no zero
        /// padding, so month 3 is written "/3", not "/03".
        /// </summary>
        public string VersionDuLogiciel
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                FileInfo info = new FileInfo(assembly.Location);
                DateTime date = info.LastWriteTimeUtc;
                string str = "Version " + assembly.GetName().Version.ToString() +
                    Environment.NewLine + info.Name +
                    " du " +
                    date.Year.ToString() +
                    "/" + date.Month +
                    "/" + date.Day;
                // An extra version line is appended only when Updater returns a non-empty value;
                // anything Updater throws is ignored and the base text is returned.
                try
                {
                    string clickOnceVersion = Updater.GetCurrentVersion();
                    if (!string.IsNullOrEmpty(clickOnceVersion))
                    {
                        str += Environment.NewLine + "ClickOnce " + clickOnceVersion;
                    }
                }
                catch
                {
                }
                return str;
            }
        }

        /// <summary>
        /// The column width is derived from isPanelVisible (true gives 200, false gives 0), and
        /// isPanelVisible is derived from width &gt; 0. Each is listed as the other's dependency,
        /// so checking the toggle button widens the column to 200, and a column brought to 0
        /// unchecks the button.
        /// </summary>
        void CréerOptions()
        {
            colonnePanneauGauche = new BoundValue<GridLength>();
            isPanelVisible = new BoundValue<bool?>();
            searchText = new BoundValue<string>();
            colonnePanneauGauche.Initialise(new DeferredValue<GridLength>(() => new GridLength(isPanelVisible.Valeur.Value ? 200 : 0)), new BindingList { isPanelVisible }, true);
            colonnePanneauGauche.Apply(leftColumn, ColumnDefinition.WidthProperty, true);
            isPanelVisible.Initialise(new DeferredValue<bool?>(() =>
            {
                return (colonnePanneauGauche.Valeur.Value > 0);
            }), new BindingList { colonnePanneauGauche }, true
            );
            isPanelVisible.Apply(toggleButton, ToggleButton.IsCheckedProperty, true);
            // The search text has no derived value and no dependencies; it only mirrors
            // searchBox.Text.
            searchText.Initialise(null, null, false);
            searchText.Apply(searchBox, TextBox.TextProperty, true);
        }

        void ChargerOptionsEtLicence()
        {
            // Options are loaded first because the license flag lives in them.
            options = OptionsMémorisées.Charge();
            if (!options.LicenceAcceptée)
            {
                PrésenteLaLicence fenêtreLicence = new PrésenteLaLicence();
                fenêtreLicence.licenseTextBox.Document = new FlowDocument();
                try
                {
                    // FileMode.Open throws when the license file is missing, and that failure,
                    // like any failure to load it as RTF, falls to the plain-text fallback below.
                    using (FileStream flux = new FileStream(StringResources.ResolveString(916789384), FileMode.Open))
                    {
                        fenêtreLicence.licenseTextBox.Selection.Load(flux, DataFormats.Rtf);
                    }
                }
                catch
                {
                    // The fallback text is turned into bytes with Encoding.Default and loaded back
                    // as plain text into the same document.
                    using (MemoryStream flux = new MemoryStream(Encoding.Default.GetBytes(StringResources.ResolveString(916789503))))
                    {
                        fenêtreLicence.licenseTextBox.Selection.Load(flux, DataFormats.Text);
                    }
                }
                fenêtreLicence.ShowDialog();
                // Refusing the dialog closes the window and leaves LicenceAcceptée false; only
                // acceptance sets the flag on the loaded options.
                if (!fenêtreLicence.IsAccepted)
                {
                    Close();
                    return;
                }
                options.LicenceAcceptée = fenêtreLicence.IsAccepted;
            }
        }

        /// <summary>
        /// Each save has its own try, so a failure in one, or a store the worker thread has not
        /// created yet, does not stop the others.
        /// </summary>
        void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                arbreApplicationsHistorique.SaveRecents();
            }
            catch
            {
            }
            try
            {
                raccourcisApps.SaveShortcuts();
            }
            catch
            {
            }
            try
            {
                favoris.SaveShortcuts();
            }
            catch
            {
            }
        }


        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The filling thread is started and not awaited, so the window stays responsive while
            // lists are built.
            Thread initArbresThread = new Thread(new ThreadStart(Initialisation));
            initArbresThread.Start();
            try
            {
                // Registers a global Ctrl+Alt hot key with the default KeyCode; the handler passes
                // focus true, so an inactive window is brought to front rather than hidden. If
                // registration throws, the app runs with no hot key.
                raccourciShako = new GlobalHotKey(ModifierKeys.Alt | ModifierKeys.Control, default(KeyCode),
                    this);
                if (raccourciShako != null)
                {
                    raccourciShako.AddPressedHandler(touche => ToggleWindowVisibility(true));
                }
            }
            catch
            {
            }
        }
        GlobalHotKey raccourciShako;
        /// <summary>
        /// True if any of the three Startup files exists. The setter does nothing when the value is
        /// unchanged; otherwise it removes all three files and, when enabling, creates a shortcut
        /// in the Startup folder, copying the Updater shortcut path to the non-elevated name when
        /// CreateShortcutFile returns false. A copy failure is ignored, and the property can then
        /// still read false.
        /// </summary>
        public bool AutoStartup
        {
            get { return File.Exists(fichierStartupVbs) || File.Exists(fichierStartupNonÉlevé) || File.Exists(fichierStartup); }
            set
            {
                if (AutoStartup != value)
                {
                    SupprimerStartup();
                    if (value)
                    {
                        string exeWpfPath = Updater.GetShortcutPath();
                        bool élevé = ShortcutFile.CreateShortcutFile(Updater.GetShortcutPath(), Path.GetDirectoryName(fichierStartup), nomBaseExe);
                        if (!élevé)
                        {
                            try
                            {
                                File.Copy(exeWpfPath, fichierStartupNonÉlevé, true);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }

        #region cheminsStartup
        /// <summary>
        /// fichierStartup and fichierStartupVbs use the same suffix, added to the full file name
        /// here and to the name without extension below: for an executable named app.exe and a
        /// suffix S they give app.exeS and appS.
        /// </summary>
        static string fichierStartup = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(FileSystemHelper.executablePath) + StringResources.ResolveString(916789977));
        static string nomBaseExe = Path.GetFileNameWithoutExtension(FileSystemHelper.executablePath);
        /// <summary>
        /// The executable's file name with one resolved substring replaced by another, in the
        /// Startup folder.
        /// </summary>
        static string fichierStartupNonÉlevé = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), Path.GetFileName(FileSystemHelper.executablePath).Replace(StringResources.ResolveString(916789290), StringResources.ResolveString(916789265)));
        static string fichierStartupVbs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), nomBaseExe + StringResources.ResolveString(916789977));
        #endregion

        /// <summary>
        /// Deletes each of the three Startup files that exists; a File.Delete failure propagates to
        /// the AutoStartup setter.
        /// </summary>
        static void SupprimerStartup()
        {
            if (File.Exists(fichierStartup))
                File.Delete(fichierStartup);
            if (File.Exists(fichierStartupNonÉlevé))
                File.Delete(fichierStartupNonÉlevé);
            if (File.Exists(fichierStartupVbs))
                File.Delete(fichierStartupVbs);
        }
        LibraryStore bibliothèque;
        AppRécentes arbreApplicationsHistorique;
        FavoriteShortcuts raccourcisApps;
        FavoritesStore favoris;
        /// <summary>
        /// Major 5 with any minor other than 0: versions 5.1 and 5.2 give true, 5.0 and any 6.x
        /// give false. This flag changes which start attempts LancerDepuisFichier makes.
        /// </summary>
        static bool isWindowsXP = (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor != 0);
        /// <summary>
        /// Passed through ExceptionMessages.LocalizeText before each display.
        /// </summary>
        static string messageCleIntrouvableOuInvalide = "Clé introuvable ou invalide.";


        /// <summary>
        /// Runs on the worker thread from MainWindow_Loaded. Each step that touches a control is
        /// posted to the UI thread at Background priority, in the order declared apps, recent sort,
        /// recent binding, shortcuts; the recent store is built on this thread and the library on a
        /// further thread.
        /// </summary>
        void Initialisation()
        {
            UiDispatcher.RunOnUiWithPriority(new Action(() =>
            {
                declaredAppsTree.LoadDeclaredApps(true);
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Assigned from this thread and read from UI handlers, which check it for null because
            // a launch can happen before it is set.
            arbreApplicationsHistorique = new AppRécentes();
            RefreshRecentApps();

            UiDispatcher.RunOnUiWithPriority(new Action(() =>
            {
                recentAppsListBox.ItemsSource = arbreApplicationsHistorique;
            }), System.Windows.Threading.DispatcherPriority.Background);

            UiDispatcher.RunOnUiWithPriority(new Action(RemplirRaccourcis), System.Windows.Threading.DispatcherPriority.Background);

            // The library is built on its own thread, so its loading runs alongside the posted UI
            // work instead of after it.
            Thread remplirBibliothèque = new Thread(RemplirAffichageBibliothèque);
            remplirBibliothèque.Start();
        }

        /// <summary>
        /// trie la bibliothèque par ordre croissant
        /// </summary>
        public void SortLibraryAscending()
        {
            // Clearing before adding keeps a single sort description however often this is called.
            // It touches the ItemCollection, so it must run on the UI thread, as both of its
            // callers do.
            libraryListBox.Items.SortDescriptions.Clear();
            libraryListBox.Items.SortDescriptions.Add(new SortDescription(
                StringResources.ResolveString(916789926),
                ListSortDirection.Ascending));
        }

        /// <summary>
        /// force la mise a jour du tri des applications récentes
        /// </summary>
        public void RefreshRecentApps()
        {
            // Posts to the UI thread, so the worker thread can call it. Removing and re-adding the
            // descending sort makes the view sort again, so an entry moved by RecordLaunch shows
            // in its new place.
            UiDispatcher.RunOnUiWithPriority(new Action(
                () =>
                {
                    recentAppsListBox.Items.SortDescriptions.Clear();
                    recentAppsListBox.Items.SortDescriptions.Add(new SortDescription(StringResources.ResolveString(916789775), ListSortDirection.Descending));
                }),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Return launches; every other key passes through unhandled.
                if (e.Key != Key.Return)
                    return;
                LancerAppSélectionnée(sender);
            }
            catch
            {
            }
        }

        void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                LancerAppSélectionnée(sender);
            }
            catch
            {
            }
        }
        void ListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                GérerClicDroitApplications(sender, e);
            }
            catch
            {
            }
        }

        void ListBox_ContextMenuOpeningAEclipser(object sender, ContextMenuEventArgs e)
        {
            // Shift, either side, replaces the application menu with the native shell menu for the
            // selected file.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                GérerClicDroitApplications(sender, e);
                return;
            }
            System.Windows.Controls.ContextMenu menu = (((sender == appsListBox) || (sender == favoritesListBox))
                ?
            (Resources[CleMenuFavoris] as ContextMenu)
                :
            (Resources[CleMenuRecents] as ContextMenu));
            // PlacementTarget is how MenuItemLancer_Click and EffacerFavoris find the list the
            // menu was opened on.
            menu.PlacementTarget = sender as UIElement;
            menu.IsOpen = true;
        }

        void GérerClicDroitApplications(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // The shell menu is built for a single file: the selected entry's shortcut file if
                // it has one, otherwise the entry's own path; with no usable selection nothing is
                // shown.
                System.Windows.Controls.ListBox arbre = sender as System.Windows.Controls.ListBox;

                FileInfo fichierDossierSélectionné = TrouverFichierSélectionné(arbre);
                if (fichierDossierSélectionné == null)
                    return;
                ShellMenu menuShell = new ShellMenu();
                if (menuShell == null)
                {
                    return;
                }
                FileInfo[] selection = new FileInfo[] { fichierDossierSélectionné };
                System.Windows.Point point;
                // Cursor coordinates are relative to the list; PointToScreen turns them into
                // screen coordinates. Without event args the menu opens at the list's top-left
                // corner.
                if (e != null)
                {
                    point = arbre.PointToScreen(new Point(e.CursorLeft, e.CursorTop));
                }
                else
                {
                    point = arbre.PointToScreen(new Point());
                }
                // Truncated to whole pixels for the shell menu, so 120.7 becomes 120.
                System.Drawing.Point pointDX = new System.Drawing.Point((int)point.X, (int)point.Y);
                menuShell.Show(selection, pointDX);
            }
            catch { }
        }

        void MenuItemLancer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Walks MenuItem, then its ContextMenu, then the list the menu was placed on; a
                // null anywhere along the chain throws, is swallowed, and nothing launches.
                System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
                System.Windows.Controls.ContextMenu parentMenu = item.Parent as System.Windows.Controls.ContextMenu;
                System.Windows.Controls.ListBox liste = parentMenu.PlacementTarget as System.Windows.Controls.ListBox;
                LancerAppSélectionnée(liste);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lancer l'application représentée par l'item sélectionné.
        /// </summary>
        void LancerAppSélectionnée(object sender)
        {
            try
            {
                // An empty selection or a non-ListBox sender returns silently; only an exception
                // shows the localized error message.
                LaunchEntry fichierProgrammeSélectionné = TrouverSélectionCourante(sender);

                if (fichierProgrammeSélectionné == null)
                    return;

                LancerDepuisFichier(fichierProgrammeSélectionné);

            }
            catch
            {
                System.Windows.MessageBox.Show(ExceptionMessages.LocalizeText(messageCleIntrouvableOuInvalide));
            }
        }

        /// <summary>
        /// Sets up a shell-executed start with a resolved verb and, if the entry has shortcut data,
        /// its arguments and working directory, otherwise the folder of its path. Nothing is
        /// attempted unless CheckExists reports the file as present; a null result counts as
        /// absent. Up to two start attempts follow, and a successful start with a shortcut path is
        /// recorded in the recent list or the library.
        /// </summary>
        void LancerDepuisFichier(LaunchEntry fichierProgrammeSélectionné)
        {
            try
            {
                if (fichierProgrammeSélectionné == null) return;
                bool processDémarré = false;

                Process process = new Process();
                if (process != null)
                {
                    String s = fichierProgrammeSélectionné.Path;
                    process.StartInfo.FileName = s;

                    if (fichierProgrammeSélectionné.GetInfo() == null)
                        process.StartInfo.WorkingDirectory = Path.GetDirectoryName(fichierProgrammeSélectionné.Path);
                    else
                    {
                        process.StartInfo.Arguments = fichierProgrammeSélectionné.GetInfo().Arguments();
                        process.StartInfo.WorkingDirectory = fichierProgrammeSélectionné.GetInfo().WorkingDirectory();
                    }
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Verb = StringResources.ResolveString(916789728);
                    if (FileSystemHelper.CheckExists(process.StartInfo.FileName, true, true).GetValueOrDefault())
                    {
                        // On a system other than XP this first direct start is always attempted.
                        // On XP it runs only when the target exists, and the second branch below
                        // handles the case where it does not. An entry without shortcut data is
                        // its own target, which the check above found.
                        if (isWindowsXP == false || fichierProgrammeSélectionné.GetInfo() == null || fichierProgrammeSélectionné.GetInfo().TargetExists() == true)
                        {
                            try
                            {
                                if (fichierProgrammeSélectionné.GetInfo() == null || fichierProgrammeSélectionné.GetInfo().TargetExists() == true)
                                {
                                    processDémarré = process.Start();
                                    // Start returns false when no new process is started, so
                                    // success is also counted when the process has a name; reading
                                    // ProcessName throws when no process is attached, and the
                                    // catch keeps Start's result.
                                    processDémarré |= string.IsNullOrEmpty(process.ProcessName) == false;
                                }
                            }
                            catch { }
                        }
                        // && binds tighter than ||. Outside version 5.x this runs whenever the
                        // first attempt did not start; on 5.x only for an entry with shortcut data
                        // whose target is missing, the case the first block skipped.
                        if (isWindowsXP == false || fichierProgrammeSélectionné.GetInfo() != null && fichierProgrammeSélectionné.GetInfo().TargetExists() != true)
                        {
                            if (processDémarré == false)
                            {
                                try
                                {
                                    // On 5.x the shortcut file itself is started instead of its
                                    // missing target.
                                    if (isWindowsXP == true && fichierProgrammeSélectionné.GetInfo() != null)
                                    {
                                        process.StartInfo.FileName = fichierProgrammeSélectionné.GetInfo().ShortcutFilePath();
                                    }
                                    String cheminSystemRoot = Environment.ExpandEnvironmentVariables(StringResources.ResolveString(916789743));
                                    // Arguments are built from the current FileName before
                                    // FileName is replaced, so this order must stay: the
                                    // system-root executable receives the original file name
                                    // wrapped on both sides in a resolved string.
                                    process.StartInfo.Arguments = (StringResources.ResolveString(916789707) + process.StartInfo.FileName + StringResources.ResolveString(916789707));
                                    process.StartInfo.FileName = cheminSystemRoot;
                                    processDémarré = process.Start();
                                    processDémarré |= string.IsNullOrEmpty(process.ProcessName) == false;
                                }
                                catch { }
                            }
                        }
                        // Only started entries with a shortcut path are recorded, so entries built
                        // with no shortcut data, such as the license file, leave no trace.
                        if (processDémarré == true && fichierProgrammeSélectionné.GetInfo() != null && fichierProgrammeSélectionné.GetInfo().ShortcutFilePath() != null)
                        {
                            // IsImageFile returns bool?, and only true goes to the recent list;
                            // false and null both store the entry in the library.
                            bool? estImage = FileSystemHelper.IsImageFile(fichierProgrammeSélectionné.GetInfo());
                            if (estImage == true)
                            {
                                // ajouter à la liste récente
                                if (arbreApplicationsHistorique != null)
                                {
                                    arbreApplicationsHistorique.RecordLaunch(fichierProgrammeSélectionné.Path);
                                    RefreshRecentApps();
                                }
                            }
                            else
                            {
                                if (bibliothèque != null)
                                {
                                    bibliothèque.SaveToFolder(fichierProgrammeSélectionné.Path, fichierProgrammeSélectionné.GetInfo().ShortcutFilePath());
                                    SortLibraryAscending();
                                }
                            }
                        }
                    }
                }

                // On 5.x no message is shown, even when neither attempt started anything.
                if (processDémarré == false && isWindowsXP == false)
                {
                    System.Windows.MessageBox.Show(ExceptionMessages.LocalizeText(messageCleIntrouvableOuInvalide));
                }
            }
            catch
            {
                System.Windows.MessageBox.Show(ExceptionMessages.LocalizeText(messageCleIntrouvableOuInvalide));
            }

        }


        LaunchEntry TrouverSélectionCourante(object sender)
        {
            // Accepts any sender; anything that is not a ListBox gives null instead of throwing.
            System.Windows.Controls.ListBox TreeViewSource = sender as System.Windows.Controls.ListBox;
            if (TreeViewSource == null)
                return null;
            return TrouverSélectionCourante(TreeViewSource);
        }

        LaunchEntry TrouverSélectionCourante(System.Windows.Controls.ListBox TreeViewSource)
        {
            if (TreeViewSource == null)
                return null;
            // A selection that is not a LaunchEntry, or no selection, gives null.
            LaunchEntry item = TreeViewSource.SelectedItem as LaunchEntry;
            return item;
        }

        System.IO.FileInfo TrouverFichierSélectionné(System.Windows.Controls.ListBox TreeViewSource)
        {
            if (TreeViewSource == null)
                return null;
            LaunchEntry item = TreeViewSource.SelectedItem as LaunchEntry;
            if (item == null)
            {
                return null;
            }
            string path = null;
            // The shortcut file is preferred when it is non-empty; an entry whose shortcut path is
            // empty or null falls back to its own Path.
            if (item.GetInfo() != null && !string.IsNullOrEmpty(item.GetInfo().ShortcutFilePath()))
                path = item.GetInfo().ShortcutFilePath();
            if (path == null)
            {
                path = item.Path;
            }
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // The FileInfo constructor throws for malformed paths; the calling handler's catch
            // absorbs it.
            System.IO.FileInfo fi = new System.IO.FileInfo(path);
            return fi;
        }

        /// <summary>
        /// Posted to the UI thread, so both stores are created on it and bound at once.
        /// </summary>
        void RemplirRaccourcis()
        {
            raccourcisApps = new FavoriteShortcuts();
            appsListBox.ItemsSource = raccourcisApps;
            favoris = new FavoritesStore();
            favoritesListBox.ItemsSource = favoris;
        }

        /// <summary>
        /// Runs on its own thread. The sort and the binding are posted separately; the sort is
        /// queued first, and it applies to the view whatever source is bound later.
        /// </summary>
        void RemplirAffichageBibliothèque()
        {
            bibliothèque = new LibraryStore();
            UiDispatcher.RunOnUiWithPriority(new Action(SortLibraryAscending), System.Windows.Threading.DispatcherPriority.Background);
            UiDispatcher.RunOnUiWithPriority(new Action(() =>
            {
                libraryListBox.ItemsSource = bibliothèque;
            }),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        private void item_ContextMenu_Parametres_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rebuilds the declared-apps tree's columns; errors are ignored.
                declaredAppsTree.RefreshColumns();
            }
            catch
            {
            }
        }

        private void trayIcon_TrayMiddleMouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleWindowVisibility(false);
            }
            catch
            {
            }
        }

        private void trayIcon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleWindowVisibility(false);
            }
            catch
            {
            }
        }

        private void trayIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleWindowVisibility(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides only when the window is not minimized, is visible, and either focus is false or
        /// the window is active. With focus true, a window that is visible but behind others is
        /// brought forward instead of hidden. Hiding minimizes when the window has a taskbar button
        /// and hides it otherwise, so it can still be reached.
        /// </summary>
        public void ToggleWindowVisibility(bool focus)
        {
            if (this.WindowState != WindowState.Minimized && this.Visibility == Visibility.Visible && (!focus || this.IsActive))
            {
                if (this.ShowInTaskbar)
                    this.WindowState = WindowState.Minimized;
                else
                    this.Visibility = Visibility.Hidden;
            }
            else
            {
                // Restoring before Show and Activate makes a minimized window come back at normal
                // size rather than staying minimized.
                if (this.WindowState == WindowState.Minimized)
                    this.WindowState = WindowState.Normal;
                this.Show();
                this.Activate();
            }
        }
        private void MenuItemNotifyIconOpenConfigWindow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleWindowVisibility(false);
            }
            catch
            {
            }
        }

        private void MenuItemQuitter_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marks the click handled and focuses the window before SendWait, so the resolved
                // key sequence goes to this window, and SendWait returns only once the keys are
                // processed.
                e.Handled = true;
                this.Focus();
                System.Windows.Forms.SendKeys.SendWait(StringResources.ResolveString(916790835));
            }
            catch
            {
            }
        }

        private void buttonMiseAJour_Click(object sender, RoutedEventArgs e)
        {
            Updater.CheckAndInstallUpdate();
        }

        private void buttonLicence_Click(object sender, RoutedEventArgs e)
        {
            // The license file goes through the same launch path with no shortcut data, so it is
            // opened by its file association in its own folder and is never recorded.
            LaunchEntry licence = new LaunchEntry(StringResources.ResolveString(916789384), null, null, false, false);
            LancerDepuisFichier(licence);
        }

        private void buttonRapportErreur_Click(object sender, RoutedEventArgs e)
        {
            // The error log is built as XML, turned into a string, then handed to the reporter.
            XmlDocument journal = ErrorLog.BuildReport();
            string texte = FileSystemHelper.ToXmlString(journal);
            ErrorReporter.ReportError(texte);
        }

        private void Explorer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process process = new Process();
                if (process == null)
                {
                    return;
                }
                // Starts the system-root executable with fixed resolved arguments. Neither sender
                // nor args are read, which lets MainWindow_KeyDown pass null.
                String cheminSystemRoot = Environment.ExpandEnvironmentVariables(StringResources.ResolveString(916789743));
                process.StartInfo.Arguments = StringResources.ResolveString(916790840);
                process.StartInfo.FileName = cheminSystemRoot;
                process.Start();
            }
            catch
            { }
        }

        private void ClearSearch_Click(object sender, RoutedEventArgs e)
        {
            searchBox.Text = String.Empty;
        }

        void searchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Refreshing each list makes every view evaluate its items again after the search text
            // changes.
            Action action = new Action(() =>
            {
                try
                {
                    declaredAppsTree.RefreshColumns();
                    recentAppsListBox.Items.Refresh();
                    libraryListBox.Items.Refresh();
                    appsListBox.Items.Refresh();
                    favoritesListBox.Items.Refresh();
                }
                catch
                {
                }
            });
            try
            {
                // ContextIdle runs the refresh after pending input and layout work; every
                // keystroke queues one more refresh.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, action);
            }
            catch
            {
            }
        }


        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only F1 is handled here, opening the same target as Explorer_Click.
                if (e.Key == Key.F1)
                {
                    Explorer_Click(this, null);
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void ListBox_MouseMove(object sender, MouseEventArgs e)
        {
            // The declared-app lists start drags as Copy; listBoxClient_MouseMove uses Move.
            StartDragOnMouseMove(sender, e, System.Windows.DragDropEffects.Copy);
        }

        /// <summary>
        /// A drag starts only while the left button is down and the list has a LaunchEntry
        /// selected. The data carries the entry and its source list, which the drop handler
        /// compares to tell a reorder from a copy. DoDragDrop blocks until the drop ends.
        /// </summary>
        private void StartDragOnMouseMove(object sender, MouseEventArgs e, System.Windows.DragDropEffects effets)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    System.Windows.Controls.ListBox listBoxDragSource = sender as System.Windows.Controls.ListBox;
                    if (listBoxDragSource != null)
                    {
                        LaunchEntry selectedItem = listBoxDragSource.SelectedItem as LaunchEntry;
                        if (selectedItem != null)
                        {
                            DataObject dataObj = new DataObject(typeof(LaunchEntry), selectedItem);
                            dataObj.SetData(typeof(System.Windows.Controls.ListBox), listBoxDragSource);
                            DragDrop.DoDragDrop(listBoxDragSource, dataObj, effets);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Accepts drops only on lists bound to RaccourcisFavoris. A negative drop index, as the
        /// branches below treat it, means append. LaunchEntry drops return early without touching
        /// Effects; only a drop that matches no branch, or a file drop with no existing path, sets
        /// Effects to None.
        /// </summary>
        private void listBoxTous_Drop(object sender, DragEventArgs e)
        {
            try
            {
                System.Windows.Controls.ListBox myListBox = sender as System.Windows.Controls.ListBox;
                if (myListBox == null)
                {
                    return;
                }
                RaccourcisFavoris casting = myListBox.ItemsSource as RaccourcisFavoris;
                if (casting == null)
                {
                    return;
                }
                int index = ExtensionHelpers.GetItemIndexAt(myListBox, e.GetPosition(myListBox));
                if (e.Data.GetDataPresent(typeof(LaunchEntry)))
                {
                    System.Windows.Controls.ListBox prioritiListBox = e.Data.GetData(typeof(System.Windows.Controls.ListBox)) as System.Windows.Controls.ListBox;
                    bool cbx = (prioritiListBox == myListBox);
                    LaunchEntry selectedItem = e.Data.GetData(typeof(LaunchEntry)) as LaunchEntry;

                    if (cbx)
                    {
                        int selected = prioritiListBox.SelectedIndex;
                        // Same-list reorder from the selected index to the drop index. With A B C
                        // D E, selected 1 and dropped on 3, removing B gives A C D E, and
                        // inserting it at 3 gives A C D B E. Dropping off an item or on itself
                        // changes nothing.
                        if (selected >= 0 && index >= 0 && selected != index)
                        {
                            casting.RemoveAt(selected);
                            casting.InsertIfMissing(index, selectedItem);
                        }
                    }
                    else
                    {
                        if (selectedItem != null)
                        {
                            // Entries from another list are copied as path and text only, without
                            // shortcut data, and AddIfMissing or InsertIfMissing leave the list
                            // unchanged when the entry is already there.
                            LaunchEntry target = new LaunchEntry(selectedItem.Path, selectedItem.Texte, null, false, false);
                            if (index < 0)
                                casting.AddIfMissing(target);
                            else
                                casting.InsertIfMissing(index, target);
                        }
                    }
                    return;
                }
                else if (e.Data.GetDataPresent(StringResources.ResolveString(916790798)))
                {
                    string[] paths = e.Data.GetData(StringResources.ResolveString(916790798)) as string[];
                    if (paths != null)
                    {
                        // Only the first path that exists is added; the return ends the loop, so
                        // the other dropped files are ignored.
                        foreach (string apl in paths)
                        {
                            if (FileSystemHelper.CheckExists(apl, true, true).Value)
                            {
                                LaunchEntry target = new LaunchEntry(apl, null, null, false, false);
                                if (index < 0)
                                    casting.AddIfMissing(target);
                                else
                                    casting.InsertIfMissing(index, target);
                                return;
                            }
                        }
                    }
                }

                e.Effects = DragDropEffects.None;
            }
            catch
            {
            }
        }

        private void listBoxFavoris_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // Shows Copy only for LaunchEntry data; file drops get None here while
                // listBoxTous_Drop still handles them.
                if (e.Data.GetDataPresent(typeof(LaunchEntry)))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            catch
            {
            }
        }

        private void listBoxFavoris_DragLeave(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Finds the list through the context menu's PlacementTarget and removes its selected item.
        /// Two collection types are tried in turn; for any other source, or an index past the end,
        /// nothing is removed.
        /// </summary>
        void EffacerFavoris(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
                System.Windows.Controls.ContextMenu parentMenu = item.Parent as System.Windows.Controls.ContextMenu;
                System.Windows.Controls.ListBox adminListPanel = parentMenu.PlacementTarget as System.Windows.Controls.ListBox;
                int selectedItem = adminListPanel.SelectedIndex;
                if (selectedItem >= 0 && adminListPanel.ItemsSource != null)
                {
                    System.Collections.ObjectModel.ObservableCollection<LaunchEntry> obs = adminListPanel.ItemsSource as System.Collections.ObjectModel.ObservableCollection<LaunchEntry>;
                    if (obs != null && obs.Count > selectedItem)
                    {
                        obs.RemoveAt(selectedItem);
                        return;
                    }
                    ThreadSafeObservableList<LaunchEntry> mybs = adminListPanel.ItemsSource as ThreadSafeObservableList<LaunchEntry>;
                    if (mybs != null && mybs.Count > selectedItem)
                    {
                        mybs.RemoveAt(selectedItem);
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        private void listBoxClient_MouseMove(object sender, MouseEventArgs e)
        {
            StartDragOnMouseMove(sender, e, System.Windows.DragDropEffects.Move);
        }

        private void CommandBinding_Executed(object sender, RoutedEventArgs e)
        {
            // A fixed resolved path launched through the same path as list items, with no shortcut
            // data.
            LaunchEntry a = new LaunchEntry(StringResources.ResolveString(916790910), null, null, false, false);
            LancerDepuisFichier(a);
        }

        /// <summary>
        /// Sends typed text to the search box from anywhere in the window. The original event is
        /// marked handled, the search box is focused if needed, and the text is raised on it as a
        /// new TextInput event whose composition keeps the previously focused element as its
        /// source.
        /// </summary>
        private void Window_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = true;
                string appended = e.Text;
                IInputElement focusSource = Keyboard.FocusedElement;
                RoutedEvent routedEvent = TextCompositionManager.TextInputEvent;
                if (!searchBox.IsFocused)
                    searchBox.Focus();
                TextBox searchTarget = searchBox;
                // The raised event is the bubbling TextInput, not the preview event, so this
                // handler does not intercept it a second time.
                searchTarget.RaiseEvent(new TextCompositionEventArgs(InputManager.Current.PrimaryKeyboardDevice, new TextComposition(InputManager.Current, focusSource, appended)) { RoutedEvent = routedEvent });
            }
            catch
            {
            }
        }
    }
}
