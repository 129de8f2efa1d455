using System;
using System.IO;

/// <summary>
/// Image request described by a settings file.
/// </summary>
internal sealed class FileImageRequest : ImageRequest
{
    internal readonly string title;
    private readonly string filePath;
    private readonly string targetPath;
    private readonly string displayName;
    private readonly string description;
    private readonly string workingDirectory;
    private readonly string arguments;
    private readonly bool? targetExists;
    private readonly string iconLocation;
    private readonly int iconIndex;

    internal FileImageRequest(string path)
    {
        // All values come from the same section. A missing or empty icon location or working folder
        // becomes null, and a missing icon index becomes 0. A non-numeric index makes int.Parse
        // throw FormatException. The target and arguments are always null and TargetExists is
        // always false for this request type.
        IniFile ini = new IniFile(path);
        title = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788639));
        string value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788613));
        iconLocation = string.IsNullOrEmpty(value) ? null : value;
        value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788724));
        iconIndex = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788708));
        workingDirectory = string.IsNullOrEmpty(value) ? null : value;
        filePath = path;
        targetPath = null;
        displayName = Path.GetFileNameWithoutExtension(path);
        description = title;
        arguments = null;
        targetExists = false;
    }

    internal override string ShortcutFilePath()
    {
        return filePath;
    }

    internal override string TargetPath()
    {
        return targetPath;
    }

    internal override string DisplayName()
    {
        return displayName;
    }

    internal override string Description()
    {
        return description;
    }

    internal override string WorkingDirectory()
    {
        return workingDirectory;
    }

    internal override string Arguments()
    {
        return arguments;
    }

    internal override bool? TargetExists()
    {
        return targetExists;
    }

    internal override string IconLocation()
    {
        return iconLocation;
    }

    internal override int IconIndex()
    {
        return iconIndex;
    }
}
