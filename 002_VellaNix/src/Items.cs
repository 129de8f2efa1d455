/*
 * Defines two document item types built from fixed data, an item type that passes its work to
 * ShortcutFile, and a routine that scrambles bytes. ConfigEntry reads the settings section of an
 * INI file for its title, icon file, icon index and working directory. PathItem takes its display
 * name from a resource-string resolver, or from the file name when that gives nothing. Both answer
 * DocumentReader's getters from readonly fields and report the target as not existing. ByteCipher
 * rewrites a byte array in place using a keystream seeded from three bytes of a reply.
 */
using System;
using System.IO;

internal sealed class ConfigEntry : DocumentReader
{
    internal readonly string Title;
    readonly string filepath;
    readonly string targetPath;
    readonly string displayName;
    readonly string description;
    readonly string workingDirectory;
    readonly string arguments;
    readonly bool? targetExists;
    readonly string iconPath;
    readonly int iconIndex;

    /// <summary>
    /// A missing key gives null for the icon file and working directory and 0 for the index, while
    /// a non-numeric index makes int.Parse throw. The description repeats Title, and the target
    /// path and arguments stay null.
    /// </summary>
    internal ConfigEntry(string path_)
    {
        var iniFile = new IniFile(path_);
        Title = iniFile.GetValue(Constants.SettingsSection, Constants.TitleKey);
        string tmpData = iniFile.GetValue(Constants.SettingsSection, Constants.IconFileKey);
        iconPath = string.IsNullOrEmpty(tmpData) ? null : tmpData;
        tmpData = iniFile.GetValue(Constants.SettingsSection, Constants.IconIndexKey);
        iconIndex = string.IsNullOrEmpty(tmpData) ? 0 : int.Parse(tmpData);
        tmpData = iniFile.GetValue(Constants.SettingsSection, Constants.WorkingDirectoryKey);
        workingDirectory = string.IsNullOrEmpty(tmpData) ? null : tmpData;
        filepath = path_;
        targetPath = null;
        displayName = Path.GetFileNameWithoutExtension(path_);
        description = Title;
        arguments = null;
        targetExists = false;
    }

    internal override string GetFilePath()
    {
        return filepath;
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

    internal override System.Nullable<bool> GetTargetExists()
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
}

internal static class ByteCipher
{
    /// <summary>
    /// Needs at least 3 bytes in cryptedReply_. Each output byte is input ^ magicKey ^ (iValue + 3)
    /// ^ keystream byte, cut to 8 bits, and the array passed in is changed and returned.
    /// </summary>
    public static byte[] ApplyKeystream(byte[] cryptedReply_, byte[] data_)
    {
        byte magicKey = cryptedReply_[1];
        int dataLen = data_.Length;
        // For 5 data bytes and magicKey 0x10: (5 + 11) ^ (0x10 + 7) = 16 ^ 23 = 7.
        byte iValue = (byte)((dataLen + 11) ^ (magicKey + 7));
        // Reply bytes 2 and 0 form a 16-bit value, to which iValue times 8 is added: bytes 0x34
        // and 0x12 with iValue 7 give 0x1234 + 56 = 0x126C.
        uint seed = (uint)(cryptedReply_[2] << 8 | cryptedReply_[0]) + ((uint)iValue << 3);
        ushort stream = 0x0000;
        for (int i = 0; i < dataLen; i++)
        {
            // A new 16-bit keystream value is made on every even index. The even byte uses its low
            // 8 bits and the next odd byte its high 8 bits.
            if ((i & 0x0001) == 0)
            {
                seed = seed * 0x343FD + 0x269EC3;
                stream = (ushort)(seed >> 16);
            }
            byte pl_1 = (byte)stream;
            stream >>= 8;
            byte saveData = data_[i];
            data_[i] = (byte)(saveData ^ magicKey ^ (iValue + 3) ^ pl_1);
            // The next byte chains in this byte's input value, not its output.
            iValue = saveData;
        }

        return data_;
    }
}

internal sealed class PathItem : DocumentReader
{
    readonly string filepath;
    readonly string targetPath;
    readonly string displayName;
    readonly string description;
    readonly string workingDirectory;
    readonly string arguments;
    readonly bool? targetExists;
    readonly string iconPath;
    readonly int iconIndex;

    internal PathItem(string filepath_, Func<string, int, string> resolveText_)
    {
        // Arguments are an empty string here, whereas ConfigEntry leaves them null.
        arguments = string.Empty;
        filepath = filepath_;
        targetPath = null;
        description = null;
        if (resolveText_ != null)
        {
            displayName = DocumentReader.ResolveResourceString(filepath_, resolveText_);
        }
        // Falls back to the file name when there is no resolver or it gave null or empty text.
        if (CollectionExtensions.IsNullOrEmptyText(displayName))
        {
            displayName = AppEnvironment.GetDisplayName(filepath_);
        }
        workingDirectory = null;
        targetExists = false;
        iconPath = null;
        iconIndex = 0;
    }

    internal override string GetFilePath()
    {
        return filepath;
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

    internal override System.Nullable<bool> GetTargetExists()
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
}

internal sealed class ResolvedItem : ShortcutFile
{
    /// <summary>
    /// All construction is done by ShortcutFile with the same two arguments.
    /// </summary>
    internal ResolvedItem(string filepath_, Func<string, int, string> resolveText_)
        : base(filepath_, resolveText_)
    {
    }
}
