/*
 * Builds a tree of launch entries that mirrors the user's Start menu Programs folder, and
 * optionally the all-users one, then keeps it in step through file system watchers.
 * LoadDeclaredApps walks the folders recursively under one root node and selects that root, where
 * the inherited FindItem searches begin. The watcher handlers map create, delete and rename events
 * back to entries by path. Any exception inside a handler is swallowed, so an event whose path
 * matches no entry is dropped. Entries from the all-users folder are marked as requiring
 * elevation.
 */
#pragma warning disable 1591

namespace SolvoRia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    
    /// <summary>
    /// Arborescence de fichiers affichée en colonnes.
    /// </summary>
    internal sealed class ArbreDAppsDéclarées : ArbreDeFichiersEnColonne
    {
        static readonly String dossierMenu = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
        static readonly String communDossierMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);


        public ArbreDAppsDéclarées() {
        }

        internal void LoadDeclaredApps(bool includeCommon) {
            // The root gets an empty child list. Its Path is then switched from the user folder to
            // the common folder, so both load under the same root.
            var items = new LaunchEntry(StringResources.ResolveString(916789941), string.Empty, null, false, false);
            items.SetChildren(new ThreadSafeObservableList<IDisplayItem>());
            items.GetChildren().Clear();
            items.Path = dossierMenu;
            LoadFolder(ref items, false);
            if(includeCommon) {
                items.Path = communDossierMenu;
                LoadFolder(ref items, true);
            }
            // Each watcher includes subdirectories. The common watcher is set up whatever
            // includeCommon says, and only the Created handlers pass a common flag.
            var watcher = new FileSystemWatcher();
            watcher.Path = dossierMenu;
            watcher.IncludeSubdirectories = true;
            watcher.Created += (p, e) => OnCreated(p, e, false);
            watcher.Deleted += OnDeleted;
            watcher.Renamed += OnRenamed;
            watcher.EnableRaisingEvents = true;
            var communWatcher = new FileSystemWatcher();
            communWatcher.Path = communDossierMenu;
            communWatcher.IncludeSubdirectories = true;
            communWatcher.Created += (p, e) => OnCreated(p, e, true);
            communWatcher.Deleted += (p, e) => OnDeleted(p, e);
            communWatcher.Renamed += (p, e) => OnRenamed(p, e);
            communWatcher.EnableRaisingEvents = true;
            this.SetSelectedNode(items);
        }

        private void OnRenamed(object p, RenamedEventArgs e) {
            try {
                var ok = Directory.Exists(e.FullPath);
                // The entry is looked up by its old path and by the kind of the new path, so a
                // renamed folder matches only folder entries. Folders show their full name; files
                // show the name returned by GetNameWithoutRawExtension.
                LaunchEntry app = FindItem(e.OldFullPath, ok);
                app.Path = e.FullPath;
                if(ok) {
                    app.Texte = Path.GetFileName(e.FullPath);
                }
                else {
                    app.Texte = Path.GetFileName(FileSystemHelper.GetNameWithoutRawExtension(e.FullPath));
                }
            }
            catch {
            }
        }

        private void OnDeleted(object p, FileSystemEventArgs e) {
            try {
                // A null kind matches files and folders alike. The change handler is detached
                // before the entry is removed from its parent.
                var app = FindItem(e.FullPath, null);
                app.PropertyChanged -= new PropertyChangedEventHandler(OnEntryPropertyChanged);
                app.GetParent().GetChildren().Remove(app);
            }
            catch {
            }
        }

        private void OnCreated(object p, FileSystemEventArgs e, bool depuisCommun) {
            try {
                bool estUnDossier = Directory.Exists(e.FullPath);
                var dirName = Path.GetDirectoryName(e.FullPath);
                // The parent is looked up as a folder entry by the directory part of the new path,
                // and the new item is added under it.
                LaunchEntry app = FindItem(dirName, true);
                AddEntry(ref app, e.FullPath, estUnDossier, depuisCommun);
            }
            catch {
            }
        }

        static void LoadFolder(ref LaunchEntry app, bool depuisCommun) {
            try {
                var d = new DirectoryInfo(app.Path);
                if(d == null) {
                    return;
                }
                if(!d.Exists) {
                    return;
                }
                // Hidden files are skipped. Directories are not filtered, and each one is loaded
                // recursively, with the same common flag as its parent.
                var fichiers = d.EnumerateFiles();
                if(fichiers != null) {
                    foreach(var f in fichiers) {
                        if ((f.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                            continue;
                        }
                        AddEntry(ref app, f.FullName, false, depuisCommun);
                    }
                }
                var dossiers = d.EnumerateDirectories();
                if(dossiers != null) {
                    foreach(var dd in dossiers) {
                        LaunchEntry items = AddEntry(ref app, dd.FullName, true, depuisCommun);
                        if(items != null) {
                            LoadFolder(ref items, depuisCommun);
                        }
                    }
                }
            }
            catch {
            }
        }
        static void OnEntryPropertyChanged(object p, PropertyChangedEventArgs e) {
            // When the named property changes, the entry is removed from its parent's children and
            // added back.
            if(e.PropertyName == StringResources.ResolveString(916789926)) {
                LaunchEntry app = p as LaunchEntry;
                var cc = app.GetParent();
                cc.GetChildren().Remove(app);
                cc.GetChildren().Add(app);
            }
        }

        private static LaunchEntry AddEntry(ref LaunchEntry app, String path, bool isFolder, bool fromCommon) {
            var items = new LaunchEntry(path, null, null, false, false);
            items.SetParent(app);
            // The expanded flag also marks folders: FindItemIn uses it both to filter by kind and
            // to decide which entries to search into.
            items.SetIsExpanded(isFolder);
            items.Path = path;
            items.RequiresElevation = fromCommon;
            app.AddChild(items);
            items.PropertyChanged += new PropertyChangedEventHandler(OnEntryPropertyChanged);
            return items;
        }
    }
}
