/*
 * Holds options kept between sessions, such as the licence-accepted flag, and stores them as XML
 * in a file under the local application data folder. Charge reads that file back and falls back to
 * a fresh instance when the file is absent or cannot be read. XmlSerializer builds objects through
 * the parameterless constructor, so every instance, loaded or new, subscribes to the main window's
 * Closed event and writes itself out through Sauvegarde when that window closes. For that reason
 * Application.Current.MainWindow must already exist before any instance is created.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SolvoRia
{
    public class OptionsMémorisées
    {

        // Respect de la licence d’utilisation
        public bool LicenceAcceptée = false;

        public OptionsMémorisées()
        {
            // Sauvegarde du fichier au moment de la fermeture de l'application :
            System.Windows.Application.Current.MainWindow.Closed += Sauvegarde_auto;
        }

        /// <summary>
        /// Computed once when the type is first used; the file name part comes from the string
        /// resources.
        /// </summary>
        private static string Nom_Fichier_Sauvegarde = System.IO.Path.Combine(FileSystemHelper.localAppDataFolder.Value, StringResources.ResolveString(916790950));
        private void Sauvegarde_auto(object sender, EventArgs e)
        {
            Sauvegarde();
        }

        /// <summary>
        /// Any exception while opening or deserializing is swallowed and a default instance is
        /// returned, so an unreadable file resets the options.
        /// </summary>
        public static OptionsMémorisées Charge()
        {
            if ((Nom_Fichier_Sauvegarde != null))
            {
                if (File.Exists(Nom_Fichier_Sauvegarde))
                {
                    try
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(OptionsMémorisées));

                        using (TextReader reader = new StreamReader(Nom_Fichier_Sauvegarde))
                        {
                            OptionsMémorisées obj = default(OptionsMémorisées);
                            obj = (OptionsMémorisées)(ser.Deserialize(reader));
                            reader.Close();

                            return obj;
                        }
                    }
                    catch
                    {
                    }
                }  
            }
            
            return new OptionsMémorisées();
        }

        public void Sauvegarde()
        {
            if ((Nom_Fichier_Sauvegarde != null))
            {

                // Write failures are swallowed as well, so closing the window never throws from
                // here.
                try
                {


                    XmlSerializer ser_meilleur = new XmlSerializer(typeof(OptionsMémorisées));

                    using (TextWriter writer_meilleur = new StreamWriter(Nom_Fichier_Sauvegarde))
                    {
                        ser_meilleur.Serialize(writer_meilleur, this);
                        writer_meilleur.Close();
                    }

                }
                catch
                {
                }

            }

        }

            
        }


}
