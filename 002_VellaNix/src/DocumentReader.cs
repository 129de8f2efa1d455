/*
 * Declares the getters that a reader of one listed file supplies. Create picks the reader class by
 * the path's ending. ResolveResourceString looks up the localized name that an ini file in the
 * folder gives a file or folder, and returns null on any failure.
 */
using System;
using System.IO;

internal abstract class DocumentReader
{
    internal abstract string GetFilePath();
    internal abstract string GetTargetPath();
    internal abstract string GetDisplayName();
    internal abstract string GetDescription();
    internal abstract string GetWorkingDirectory();
    internal abstract string GetArguments();
    internal abstract bool? GetTargetExists();
    internal abstract string GetIconPath();
    internal abstract int GetIconIndex();

    protected DocumentReader()
    {
    }

    /// <summary>
    /// Endings are compared without regard to case. For the first two kinds, a reader whose
    /// constructor throws is replaced by the second reader of that kind. A path that matches no
    /// ending gets a PathItem.
    /// </summary>
    internal static DocumentReader Create(String path, Func<string, int, string> resourceResolver)
    {
        if (path.EndsWith(StringResources.ResolveString(-2069681933), true, null))
        {
            try
            {
                return (new ResolvedItem(path, resourceResolver));
            }
            catch
            {
            }
            return (new FallbackResourceProvider(path, resourceResolver));
        }
        if (path.EndsWith(StringResources.ResolveString(-2069682033), true, null))
        {
            try
            {
                return (new ShortcutFile(path, resourceResolver));
            }
            catch
            {
            }
            return (new ShellShortcutFile(path, resourceResolver));
        }
        if (path.EndsWith(StringResources.ResolveString(-2069681946), true, null))
        {
            return (new ConfigEntry(path));
        }
        return (new PathItem(path, resourceResolver));
    }

    internal static String ResolveResourceString(String path, Func<string, int, string> resourceResolver)
    {
        try
        {
            // A path that ends in a separator or names an existing folder reads the ini file
            // inside that folder. A file reads the ini file of its parent folder.
            Boolean isDirectory = path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) || Directory.Exists(path);
            string iniPath = (isDirectory ? path : Path.GetDirectoryName(path)) + StringResources.ResolveString(-2069681564);
            IniFile ini = (new IniFile(iniPath));
            string value = (isDirectory ? ini.GetValue(StringResources.ResolveString(-2069681584), StringResources.ResolveString(-2069681498)) : ini.GetValue(StringResources.ResolveString(-2069681543), Path.GetFileName(path)));
            if (!string.IsNullOrEmpty(value) && value[0] == '@')
            {
                // For "@x.dll,-12", commaIndex is 6, libraryPath is "x.dll" and the id becomes 12.
                // If there is no comma, Substring gets a negative length and throws, and the catch
                // returns null.
                System.Int32 commaIndex = value.IndexOf(',');
                string libraryPath = value.Substring(1, commaIndex - 1);
                // int.MaxValue is the fallback value here, so a parsed value equal to it is also
                // treated as having no id.
                System.Int32 resourceId = value.Substring(commaIndex + 1).ParseIntOrDefault(System.Int32.MaxValue);
                if (resourceId != System.Int32.MaxValue)
                {
                    if (resourceId < 0)
                    {
                        resourceId = -resourceId;
                    }
                    string expandedPath = AppEnvironment.ExpandEnvironmentVariables(libraryPath);
                    string text;
                    // Without a resolver, the text is read from the library itself, and the using
                    // block disposes it.
                    if (resourceResolver != null)
                    {
                        text = (resourceResolver.Invoke(expandedPath, resourceId));
                    }
                    else
                    {
                        using (NativeStringResource resource = new NativeStringResource(expandedPath))
                        {
                            text = (resource.GetString(resourceId));
                        }
                    }
                    if (CollectionExtensions.HasText(text))
                    {
                        return text;
                    }
                }
            }
        }
        catch
        {
        }
        return null;
    }
}
