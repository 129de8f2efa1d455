using System;
using System.IO;

/// <summary>
/// Image request described by a settings file.
/// </summary>
internal sealed class FileImageRequest : ImageRequest
{
    internal readonly string title;
    private readonly string filePath;
    private readonly string location;
    private readonly string fileName;
    private readonly string displayName;
    private readonly string author;
    private readonly string license;
    private readonly bool? isReadOnly;
    private readonly string version;
    private readonly int index;

    internal FileImageRequest(string path)
    {
        // All values come from the same section. Missing or empty version and author become null,
        // and a missing index becomes 0. A non-numeric index makes int.Parse throw
        // FormatException. Location and license are always null and IsReadOnly is always false for
        // this request type.
        IniFile ini = new IniFile(path);
        title = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788639));
        string value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788613));
        version = string.IsNullOrEmpty(value) ? null : value;
        value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788724));
        index = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        value = ini.GetValue(StringResources.ResolveString(916788644), StringResources.ResolveString(916788708));
        author = string.IsNullOrEmpty(value) ? null : value;
        filePath = path;
        location = null;
        fileName = Path.GetFileNameWithoutExtension(path);
        displayName = title;
        license = null;
        isReadOnly = false;
    }

    internal override string ShortcutFilePath()
    {
        return filePath;
    }

    internal override string AlternatePath()
    {
        return location;
    }

    internal override string IconPath()
    {
        return fileName;
    }

    internal override string Description()
    {
        return displayName;
    }

    internal override string WorkingDirectory()
    {
        return author;
    }

    internal override string Arguments()
    {
        return license;
    }

    internal override bool? TargetExists()
    {
        return isReadOnly;
    }

    internal override string IconLocation()
    {
        return version;
    }

    internal override int IconIndex()
    {
        return index;
    }
}
