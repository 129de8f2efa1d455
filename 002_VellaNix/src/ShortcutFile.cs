/*
 * Opens a shortcut through a lazily created Windows Script Host shell object and expands
 * environment variables in its target, icon location and working directory before storing them in
 * read-only fields. Values the shortcut leaves empty stay null, and a target or working directory
 * that does not exist is retried with its separators swapped. A static helper writes a new
 * shortcut through the same shell object.
 */
using System;
using System.IO;
using IWshRuntimeLibrary;

/// <summary>
/// Reads one shortcut file through the Windows Script Host and keeps its fields for the
/// DocumentReader getters.
/// </summary>
internal class ShortcutFile : DocumentReader
{
    private readonly string filePath;
    private readonly string targetPath;
    private readonly string displayName;
    private readonly string description;
    private readonly string workingDirectory;
    private readonly string arguments;
    private readonly Boolean? targetExists;
    private readonly string iconPath;
    private readonly int iconIndex;
    /// <summary>
    /// Shared by the constructor and CreateShortcut; the COM object is created on first Value
    /// access.
    /// </summary>
    private static Lazy<WshShell> shell;

    internal ShortcutFile(string path, Func<string, int, string> resourceResolver)
    {
        if (! System.IO.File.Exists(path))
        {
            throw new FileNotFoundException(path);
        }

        if (shell == null)
        {
            throw new Exception();
        }

        // CreateShortcut on an existing path opens that shortcut for reading; nothing is written
        // here.
        IWshShortcut shortcut = (IWshShortcut) shell.Value.CreateShortcut(path);
        if (shortcut == null)
        {
            throw new Exception();
        }

        filePath = path;

        // An empty target after expansion leaves targetPath null, and then targetExists stays null
        // too.
        string target = Environment.ExpandEnvironmentVariables(shortcut.TargetPath);
        if (! string.IsNullOrEmpty(target))
        {
            targetPath = target;
        }

        if (targetPath != null)
        {
            targetExists = AppEnvironment.TryCheckPath(targetPath, true, true);
            // Only a definite false triggers the retry; a null from TryCheckPath is kept. The
            // swapped path replaces the original only when SwapPathSeparator returns one, and is
            // then checked again.
            if (targetExists != null && (bool) ! targetExists)
            {
                string swappedTarget = AppEnvironment.SwapPathSeparator(targetPath);
                if (swappedTarget != null)
                {
                    targetPath = swappedTarget;
                    targetExists = AppEnvironment.TryCheckPath(targetPath, true, true);
                }
            }
        }

        string iconLocation = Environment.ExpandEnvironmentVariables(shortcut.IconLocation);
        if (! string.IsNullOrEmpty(iconLocation))
        {
            string iconFile;
            // For "app.dll,-21" the index is -21 and "app.dll" becomes iconPath; without a
            // trailing number the index is 0 and the whole string is the file.
            iconIndex = ParseIconLocation(iconLocation, out iconFile);
            if (! string.IsNullOrEmpty(iconFile))
            {
                iconPath = iconFile;
            }
        }

        string directory = Environment.ExpandEnvironmentVariables(shortcut.WorkingDirectory);
        if (! string.IsNullOrEmpty(directory))
        {
            workingDirectory = directory;
            // GetWorkingDirectory returns workingDirectory, so this checks the directory just assigned above.
            if (! Directory.Exists(GetWorkingDirectory()))
            {
                // The swapped form replaces the directory when it is not empty; it is not checked
                // again.
                string swappedDirectory = AppEnvironment.SwapPathSeparator(GetWorkingDirectory());
                if (! string.IsNullOrEmpty(swappedDirectory))
                {
                    workingDirectory = swappedDirectory;
                }
            }
        }

        if (resourceResolver != null)
        {
            // The resource-based name wins; GetDisplayName of the shortcut path fills in only when
            // that gives no text or no resolver was passed.
            displayName = DocumentReader.ResolveResourceString(path, resourceResolver);
        }

        if (CollectionExtensions.IsNullOrEmptyText(displayName))
        {
            displayName = AppEnvironment.GetDisplayName(path);
        }

        // Reading Description or Arguments can throw; either failure just leaves that field null.
        try
        {
            string shortcutDescription = shortcut.Description;
            if (! string.IsNullOrEmpty(shortcutDescription))
            {
                description = shortcutDescription;
            }
        }
        catch (Exception)
        {
        }

        try
        {
            string shortcutArguments = shortcut.Arguments;
            if (! string.IsNullOrEmpty(shortcutArguments))
            {
                arguments = shortcutArguments;
            }
        }
        catch (Exception)
        {
        }
    }

    static ShortcutFile()
    {
        shell = new Lazy<WshShell>(CreateShell);
    }

    internal override string GetFilePath()
    {
        return filePath;
    }

    internal override string GetTargetPath()
    {
        return targetPath;
    }

    internal override string GetDisplayName()
    {
        return displayName;
    }

    internal override string GetDescription()
    {
        return description;
    }

    internal override string GetWorkingDirectory()
    {
        return workingDirectory;
    }

    internal override string GetArguments()
    {
        return arguments;
    }

    internal override Boolean? GetTargetExists()
    {
        return targetExists;
    }

    internal override string GetIconPath()
    {
        return iconPath;
    }

    internal override int GetIconIndex()
    {
        return iconIndex;
    }

    private static int ParseIconLocation(string location, out string iconFile)
    {
        // Scans back over trailing digits and '-' signs and splits only if a comma comes right
        // before them: "app.dll,-21" stops at index 7, giving iconFile "app.dll" and -21;
        // "app.ico" or "21" keep the whole string with index 0. A comma followed by nothing, as in
        // "app.dll,", makes int.Parse throw.
        int position = location.Length - 1;
        for (; position >= 0; position--)
        {
            if ((location[position] < '0' || location[position] > '9') && location[position] != '-')
            {
                break;
            }
        }

        if (position >= 0 && location[position] == ',')
        {
            iconFile = location.Substring(0, position);
            return int.Parse(location.Substring(position + 1));
        }

        iconFile = location;
        return 0;
    }

    internal static bool CreateShortcut(string target, string folder, string name)
    {
        // Returns false without writing when the target file is missing or no shortcut object is
        // obtained.
        if (! System.IO.File.Exists(target))
        {
            return false;
        }

        if (string.IsNullOrEmpty(name))
        {
            // A missing name defaults to the target's display name.
            name = AppEnvironment.GetDisplayName(target);
        }

        if (shell == null)
        {
            return false;
        }

        // The file name is the name plus a resolved suffix inside folder, and Save writes the file
        // there.
        IWshShortcut shortcut = (IWshShortcut) shell.Value.CreateShortcut(Path.Combine(folder, name + StringResources.ResolveString(-2069682033)));
        if (shortcut == null)
        {
            return false;
        }

        shortcut.TargetPath = target;
        // The working directory is the target's own folder and the description its display name.
        shortcut.WorkingDirectory = Path.GetDirectoryName(target);
        shortcut.Description = AppEnvironment.GetDisplayName(target);
        shortcut.Save();
        return true;
    }

    private static WshShell CreateShell()
    {
        // Activator creates the COM object from a class id resolved at run time, and the result is
        // cast to WshShell.
        return (WshShell) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(StringResources.ResolveString(-2069681461))));
    }
}
