/*
 * Keeps a saved, bindable list of launched applications, each with its own launch statistics. The
 * constructor reads a DataContractSerializer file from the local application data folder into
 * RecentApp items. RecordLaunch adds or updates entries in memory, and SaveRecents, which Dispose
 * also runs, writes the whole list back. The file path is resolved lazily once per process and is
 * null when no local data folder is known; in that case nothing is read or written.
 */
namespace SolvoRia {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;
    using System.IO;
    using System.Runtime.Serialization;
    
    internal sealed class AppRécentes : ObservableCollection<RecentApp>, IDisposable {
        static Lazy<string> databasePath;
        bool saved = false;
        object syncRoot = new object();
        internal AppRécentes() {
            // File.Exists returns false for a null path, so when there is no data folder the list
            // simply starts empty.
            if (File.Exists(databasePath.Value)) {
                RecentAppsData dbf = null;
                try {
                    {
                        using (Stream stream = new FileStream(databasePath.Value, FileMode.Open, FileAccess.Read)) {
                            
                            DataContractSerializer serializer = new DataContractSerializer(typeof(RecentAppsData));
                            
                            dbf = serializer.ReadObject(stream) as RecentAppsData;
                            stream.Close();
                        }
                        
                    }
                }
                catch (SerializationException) {
                    // A file that fails to deserialize is deleted, any error from the delete is
                    // ignored, and the list starts empty. Other I/O exceptions are not caught
                    // here.
                    try {
                        File.Delete(databasePath.Value);
                    }
                    catch {
                    }
                }
                if (dbf != null) {
                    foreach (KeyValuePair<string, StatistiqueLancementsApplication> item in dbf) {
                        RecentApp stats_App = new RecentApp(item.Value, item.Key, null);
                        // ComputeEstimate runs on each loaded entry before it is added, so items
                        // enter the collection with their derived values already set.
                        stats_App.Statistics.ComputeEstimate();
                        this.Add(stats_App);
                    }
                }
            }
        }

        static AppRécentes() {
            databasePath = new Lazy<string>(() => {
                if (FileSystemHelper.localAppDataFolder == null) {
                    return null;
                }
                return System.IO.Path.Combine(FileSystemHelper.localAppDataFolder.Value, StringResources.ResolveString(916789864));
            });
        }
        public void Dispose() {
            this.SaveRecents();
        }
        internal void SaveRecents() {
            lock (syncRoot) {
                // The saved flag makes saving one-shot. After the first call, later calls, Dispose
                // included, return without writing, even if launches were recorded since.
                if (saved) {
                    return;
                }
                saved = true;
                if (databasePath.Value != null) {
                    RecentAppsData dbf = new RecentAppsData();
                    foreach (RecentApp app in this) {
                        dbf.Add(app.Path, app.Statistics);
                    }
                    {
                        // FileMode.Create truncates any existing file, so the new dictionary
                        // replaces the previous contents.
                        using (Stream stream = new FileStream(databasePath.Value, FileMode.Create, FileAccess.Write)) {
                            
                            DataContractSerializer serializer = new DataContractSerializer(typeof(RecentAppsData));
                            
                            serializer.WriteObject(stream, dbf);
                            stream.Close();
                        }
                        
                    }
                }
            }
        }

        internal void RecordLaunch(string path) {
            if (string.IsNullOrEmpty(path)) {
                return;
            }
            // An unknown path gets a new entry with fresh statistics before the launch is counted.
            RecentApp stats_App = FindApp(path);
            if (stats_App == null) {
                this.Add(stats_App = new RecentApp(new StatistiqueLancementsApplication(), path, null));
            }
            stats_App.Statistics.RecordLaunch();
            // The change notification is raised on every entry, not only the launched one, so all
            // bound items refresh after each launch.
            foreach (RecentApp app in this) {
                app.RaisePropertyChanged(StringResources.ResolveString(916789775));
            }
        }

        private RecentApp FindApp(string path) {
            for (int i = 0; i < this.Count; i++) {
                // Matches by Matcher.EqualsIgnoreCase rather than ==, so the comparison rule lives in one
                // place.
                if (Matcher.EqualsIgnoreCase(this[i].Path, path)) {
                    return this[i];
                }
            }
            return null;
        }
        [SerializableAttribute()]
        private sealed class RecentAppsData : Dictionary<string, StatistiqueLancementsApplication> {
            internal RecentAppsData() {
                
            }
            /// <summary>
            /// Hands the serialization data to the Dictionary base constructor, the form a
            /// Serializable dictionary subclass uses to be rebuilt from SerializationInfo.
            /// </summary>
            internal RecentAppsData(SerializationInfo info, StreamingContext context) : 
                    base(info, context) {
                
            }
        }
    }
}
