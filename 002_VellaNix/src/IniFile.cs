/*
 * Loads a key=value text file into one dictionary keyed by upper-cased section and key, and lets
 * callers read, list, replace and remove entries in memory. Every lookup upper-cases its arguments
 * the same way, so names match without regard to case. Nothing reaches disk until Save, which
 * rebuilds the whole file from the dictionary alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

internal sealed class IniFile
{
    private string filePath;
    /// <summary>
    /// A null value stands for a line that had no '=' and is saved as a bare key.
    /// </summary>
    internal readonly Dictionary<IniKey, string> entries = new Dictionary<IniKey, string>();

    internal IniFile(string path)
    {
        TextReader reader = null;
        string line = null;
        string section = null;
        string[] parts = null;

        filePath = path;
        if (File.Exists(path))
        {
            try
            {
                reader = new StreamReader(path);
                line = reader.ReadLine();
                while (line != null)
                {
                    // Only the whole line is trimmed, so "a = b" gives key "A " and value " b".
                    line = line.Trim();
                    if (line != string.Empty)
                    {
                        if (line.StartsWith("[") && line.EndsWith("]"))
                        {
                            // The brackets are dropped; "[]" yields an empty section name.
                            section = line.Substring(1, line.Length - 2);
                        }
                        else
                        {
                            if (! line.StartsWith("#"))
                            {
                                // Splits at the first '=' only: "a=b=c" gives key "A" and value
                                // "b=c"; a line without '=' keeps a null value.
                                parts = line.Split(new [] {'='}, 2);
                                string value = null;
                                if (section == null)
                                {
                                    // Entries met before any header go under the empty section.
                                    section = "";
                                }

                                IniKey key;
                                key.Section = section.ToUpper();
                                key.Key = parts[0].ToUpper();
                                if (parts.Length > 1)
                                {
                                    value = parts[1];
                                }

                                // A key repeated in the same section makes Add throw; the
                                // exception leaves the constructor after the finally block closes
                                // the reader.
                                entries.Add(key, value);
                            }
                        }
                    }

                    line = reader.ReadLine();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        else
        {
            throw new FileNotFoundException("Fichier non trouvé: " + path);
        }
    }

    internal string GetValue(string section, string key)
    {
        IniKey iniKey;
        iniKey.Section = section.ToUpper();
        iniKey.Key = key.ToUpper();
        try
        {
            // A missing entry throws inside the indexer and comes back as null, the same result as
            // a key stored without a value.
            return entries[iniKey];
        }
        catch (Exception)
        {
            return null;
        }
    }

    internal string[] GetKeys(string section)
    {
        ArrayList keys = new ArrayList();
        // The argument is upper-cased on each comparison; keys come out in dictionary enumeration
        // order.
        foreach (IniKey iniKey in entries.Keys)
        {
            if (iniKey.Section == section.ToUpper())
            {
                keys.Add(iniKey.Key);
            }
        }

        return (string[]) keys.ToArray(typeof(string));
    }

    /// <summary>
    /// Despite the name, this yields the key names of the section, not their values; as an
    /// iterator, nothing runs until the first MoveNext.
    /// </summary>
    internal IEnumerator<string> EnumerateValues(string section)
    {
        foreach (IniKey iniKey in entries.Keys)
        {
            if (iniKey.Section == section.ToUpper())
            {
                yield return iniKey.Key;
            }
        }
    }

    internal void SetValue(string section, string key, string value)
    {
        IniKey iniKey;
        iniKey.Section = section.ToUpper();
        iniKey.Key = key.ToUpper();
        // Removing first turns Add into a replace, since Add throws on an existing key.
        if (entries.ContainsKey(iniKey))
        {
            entries.Remove(iniKey);
        }

        entries.Add(iniKey, value);
    }

    internal void SetKeyWithoutValue(string section, string key)
    {
        SetValue(section, key, null);
    }

    internal void RemoveValue(string section, string key)
    {
        IniKey iniKey;
        iniKey.Section = section.ToUpper();
        iniKey.Key = key.ToUpper();
        if (entries.ContainsKey(iniKey))
        {
            entries.Remove(iniKey);
        }
    }

    internal void Save(string path)
    {
        ArrayList sections = new ArrayList();
        string value = string.Empty;
        string content = string.Empty;
        foreach (IniKey iniKey in entries.Keys)
        {
            // Sections are gathered in the order their first key is met, so each header is written
            // once.
            if (! sections.Contains(iniKey.Section))
            {
                sections.Add(iniKey.Section);
            }
        }

        foreach (string section in sections)
        {
            // Names are written upper-cased, as stored; lines starting with '#' were never kept,
            // so they do not come back.
            content = content + "[" + section + StringResources.ResolveString(-2069680762);
            foreach (IniKey iniKey in entries.Keys)
            {
                if (iniKey.Section == section)
                {
                    value = entries[iniKey];
                    if (value != null)
                    {
                        // Only non-null values get the resolved separator prefix, so a key set by
                        // SetKeyWithoutValue is written alone.
                        value = StringResources.ResolveString(-2069680752) + value;
                    }

                    content = content + iniKey.Key + value + StringResources.ResolveString(-2069680744);
                }
            }

            // Another resolved string closes each section block.
            content += StringResources.ResolveString(-2069680744);
        }

        TextWriter writer;
        try
        {
            // The whole file at path is replaced with the built text.
            writer = new StreamWriter(path);
            writer.Write(content);
            writer.Close();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    internal void Save()
    {
        Save(filePath);
    }

    /// <summary>
    /// Default struct equality compares both strings by value, which lets two separately built keys
    /// find the same entry.
    /// </summary>
    internal struct IniKey
    {
        internal string Section;
        internal string Key;
    }
}
