/*
 * Stores a string-to-string dictionary in user-scoped application settings. StringDictionary
 * writes itself as XML elements, each carrying a key attribute and a value attribute. UserSettings
 * creates the settings object the first time Dictionary is read and saves it when the main window
 * closes. The static constructor subscribes to Application.Current.MainWindow.Closed, so the main
 * window must exist before UserSettings is first used.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WpfPersist
{
    [System.Xml.Serialization.XmlRoot("dictionary")]
    public class StringDictionary : Dictionary<string, string>, IXmlSerializable
    {
        public StringDictionary()
        {
        }

        public XmlSchema? GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Recorded before Read moves past the start element; an empty element has no items and
            // no end tag to consume.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Loops over consecutive sibling elements that have the item name. As written by
            // WriteXml, each item has no content, so one Read moves to the next one, and the loop
            // ends at the first node with another name, normally the end tag.
            while (reader.Name == StringResources.ResolveString(916783296))
            {
                // Dictionary.Add throws if the same key appears twice in the XML.
                Add(reader[StringResources.ResolveString(916783342)], reader[StringResources.ResolveString(916783316)]);
                reader.Read();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only the items; the enclosing element is written by the serializer that calls
            // WriteXml.
            foreach (var key in Keys)
            {
                writer.WriteStartElement(StringResources.ResolveString(916783296));
                writer.WriteAttributeString(StringResources.ResolveString(916783342), key);
                writer.WriteAttributeString(StringResources.ResolveString(916783316), this[key]);
                writer.WriteEndElement();
            }
        }
    }

    public static class UserSettings
    {
        private static Settings? settings;

        static UserSettings()
        {
            Application.Current.MainWindow.Closed += MainWindow_Closed;
        }

        private static void MainWindow_Closed(object? sender, EventArgs e)
        {
#pragma warning disable CS8602
            settings.Save();
#pragma warning restore CS8602
        }

        public static StringDictionary Dictionary
        {
            get
            {
                if (settings == null)
                {
                    // The key passed to the base constructor keeps this set of values apart from
                    // other instances of the same settings class.
                    settings = new Settings(StringResources.ResolveString(916783420));
                }

                return settings.Dictionary;
            }

        }

        [SettingsGroupName("AppPersist")]
        private sealed class Settings : ApplicationSettingsBase
        {
            internal Settings(string settingsKey) : base(settingsKey)
            {
            }

            [UserScopedSetting()]
            public StringDictionary Dictionary
            {
                get
                {
                    // A missing stored value is replaced by an empty dictionary on first read, so
                    // this getter never returns null.
                    if (this[StringResources.ResolveString(916783311)] == null)
                    {
                        this[StringResources.ResolveString(916783311)] = new StringDictionary();
                    }

                    return ((StringDictionary)(this[StringResources.ResolveString(916783311)]));
                }
                set
                {
                    this[StringResources.ResolveString(916783311)] = value;
                }
            }
        }
    }
}
