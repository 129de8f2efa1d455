/*
 * Keeps favourite shortcuts on top of ShortcutCollectionBase and persists only their paths, in a
 * file whose location the derived class supplies through GetStoragePath. The constructor reads
 * that file with DataContractSerializer and adds one LaunchEntry per stored path through
 * AddIfMissing. SaveShortcuts, also reached through Dispose, writes the current paths back with
 * the same serializer. A lock and a flag make the write happen at most once per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows;

namespace SolvoRia
{

    /// <summary>
    /// Cet enregistrement mémorise la liste des raccourcis favoris.
    /// </summary>
    /// <remarks></remarks>
    abstract class RaccourcisFavoris : ShortcutCollectionBase, IDisposable
    {
        /// <summary>
        /// Derived classes supply the path lazily; it is read through Value at every use rather
        /// than cached here.
        /// </summary>
        abstract protected Lazy<string> GetStoragePath();
        private bool déjà_disposé = false;
        private object objet_de_verrou_pour_dispose = new object();
        
        internal RaccourcisFavoris()
        {
            // When there is no file, the collection starts with no entries loaded from disk.
            if (File.Exists(GetStoragePath().Value))
            {
                ListeRaccourcisFavoris Liste_sauvegardée = null;
                try
                {

                    using (Stream Flux_de_lecture = new FileStream(GetStoragePath().Value, FileMode.Open, FileAccess.Read))
                    {
                        XmlObjectSerializer Convertisseur = new DataContractSerializer(typeof(ListeRaccourcisFavoris));
                        Liste_sauvegardée = Convertisseur.ReadObject(Flux_de_lecture) as ListeRaccourcisFavoris;
                        Flux_de_lecture.Close();
                    }
                }
                catch (SerializationException)
                {
                    // Le format du fichier n'est pas reconnu : on efface le fichier et on continue
                    try
                    {
                        // A file in an unrecognised format is deleted so that the next save starts
                        // fresh; a failed delete is ignored. Other exception types are not caught
                        // here.
                        File.Delete(GetStoragePath().Value);
                    }
                    catch
                    {
                    }
                }
                if ((Liste_sauvegardée != null))
                {
                    foreach (string Nom_Complet in Liste_sauvegardée)
                    {
                        // Only the path is restored from disk; every other constructor argument is
                        // null or false.
                        LaunchEntry nouveau = new LaunchEntry(Nom_Complet, null, null, false, false);
                        AddIfMissing(nouveau);
                    }
                }
            }
        }

        /// <summary>
        /// Pour être sûr que la finalisation sera appelée, on implemente IDisposable.
        /// Cette méthode fera un stockage enregistrement éventuel du fichier.
        /// </summary>
        /// <remarks></remarks>
        public void Dispose()
        {
            SaveShortcuts();
        }

        internal void SaveShortcuts()
        {

            lock (objet_de_verrou_pour_dispose)
            {

                // After the first call, every later SaveShortcuts or Dispose returns at once
                // without writing, so changes made afterwards are not written by this instance.
                if (déjà_disposé)
                { return; }

                // Set before the write, so a write that throws is not attempted again by a later
                // call.
                déjà_disposé = true;

                if ((GetStoragePath().Value != null))
                {
                    // Réalise la sauvegarde
                    ListeRaccourcisFavoris Liste_sauvegardée = new ListeRaccourcisFavoris();
                    // Only each entry's Path is kept; the remaining LaunchEntry data is rebuilt
                    // with defaults on the next load.
                    foreach (LaunchEntry RaccourciCourant in this)
                    {
                        Liste_sauvegardée.Add(RaccourciCourant.Path);
                    }

                    // FileMode.Create truncates any existing file. Exceptions from opening or
                    // writing are not caught here and reach the caller.
                    using (Stream Flux_de_sortie = new FileStream(GetStoragePath().Value, FileMode.Create, FileAccess.Write))
                    {
                        XmlObjectSerializer Convertisseur = new DataContractSerializer(typeof(ListeRaccourcisFavoris));
                        Convertisseur.WriteObject(Flux_de_sortie, Liste_sauvegardée);
                        Flux_de_sortie.Close();
                    }

                }
            }
        }

        /// <summary>
        /// Cette classe représente la liste sauvegardée sur le disque.
        /// </summary>
        /// <remarks></remarks>
        [Serializable()]
        private sealed class ListeRaccourcisFavoris : List<string>
        {
            public ListeRaccourcisFavoris()
            {
            }
        }
    }
}
