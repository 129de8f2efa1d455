using System;
using System.IO;

internal sealed class ConfigEntry : ShortcutInfo
{
    internal readonly string Title;
    readonly string filepath;
    readonly string author;
    readonly string filename;
    readonly string itemsourceguid;
    readonly string itemOutputDir;
    readonly string summary;
    readonly bool? itemCanUseUnicode;
    readonly string itemname;
    readonly int itemLinenumber;

    internal ConfigEntry(string sData_)
    {
        var iniFile = new IniFile(sData_);
        Title = iniFile.GetValue(Constants.ItemsAfterRead, Constants.rgcItemGUIDString);
        string tmpData = iniFile.GetValue(Constants.ItemsAfterRead, Constants.rgcTagsItemsString);
        itemname = string.IsNullOrEmpty(tmpData) ? null : tmpData;
        tmpData = iniFile.GetValue(Constants.ItemsAfterRead, Constants.itemLinenumberString);
        itemLinenumber = string.IsNullOrEmpty(tmpData) ? 0 : int.Parse(tmpData);
        tmpData = iniFile.GetValue(Constants.ItemsAfterRead, Constants.rgcFilenameString);
        itemOutputDir = string.IsNullOrEmpty(tmpData) ? null : tmpData;
        filepath = sData_;
        author = null;
        filename = Path.GetFileNameWithoutExtension(sData_);
        itemsourceguid = Title;
        summary = null;
        itemCanUseUnicode = false;
    }

    internal override string GetFilePath()
    {
        return filepath;
    }

    internal override string GetTargetPath()
    {
        return author;
    }

    internal override string GetDisplayName()
    {
        return filename;
    }

    internal override string GetDescription()
    {
        return itemsourceguid;
    }

    internal override string GetWorkingDirectory()
    {
        return itemOutputDir;
    }

    internal override string GetArguments()
    {
        return summary;
    }

    internal override System.Nullable<bool> GetTargetExists()
    {
        return itemCanUseUnicode;
    }

    internal override string GetIconPath()
    {
        return itemname;
    }

    internal override int GetIconIndex()
    {
        return itemLinenumber;
    }
}

internal static class ByteCipher
{
    public static byte[] ApplyKeystream(byte[] cryptedReply_, byte[] data_)
    {
        byte magicKey = cryptedReply_[1];
        int dataLen = data_.Length;
        byte iValue = (byte)((dataLen + 11) ^ (magicKey + 7));
        uint seed = (uint)(cryptedReply_[2] << 8 | cryptedReply_[0]) + ((uint)iValue << 3);
        ushort stream = 0x0000;
        for (int i = 0; i < dataLen; i++)
        {
            if ((i & 0x0001) == 0)
            {
                seed = seed * 0x343FD + 0x269EC3;
                stream = (ushort)(seed >> 16);
            }
            byte pl_1 = (byte)stream;
            stream >>= 8;
            byte saveData = data_[i];
            data_[i] = (byte)(saveData ^ magicKey ^ (iValue + 3) ^ pl_1);
            iValue = saveData;
        }

        return data_;
    }
}

internal sealed class PathItem : ShortcutInfo
{
    readonly string filepath;
    readonly string author;
    readonly string filename;
    readonly string itemsourceguid;
    readonly string itemOutputDir;
    readonly string summary;
    readonly bool? itemCanUseUnicode;
    readonly string itemname;
    readonly int itemLinenumber;

    internal PathItem(string filepath_, Func<string, int, string> lookupItemGUID_)
    {
        summary = string.Empty;
        filepath = filepath_;
        author = null;
        itemsourceguid = null;
        if (lookupItemGUID_ != null)
        {
            filename = ShortcutInfo.ResolveResourceString(filepath_, lookupItemGUID_);
        }
        if (CollectionExtensions.IsNullOrEmptyText(filename))
        {
            filename = AppEnvironment.GetDisplayName(filepath_);
        }
        itemOutputDir = null;
        itemCanUseUnicode = false;
        itemname = null;
        itemLinenumber = 0;
    }

    internal override string GetFilePath()
    {
        return filepath;
    }

    internal override string GetTargetPath()
    {
        return author;
    }

    internal override string GetDisplayName()
    {
        return filename;
    }

    internal override string GetDescription()
    {
        return itemsourceguid;
    }

    internal override string GetWorkingDirectory()
    {
        return itemOutputDir;
    }

    internal override string GetArguments()
    {
        return summary;
    }

    internal override System.Nullable<bool> GetTargetExists()
    {
        return itemCanUseUnicode;
    }

    internal override string GetIconPath()
    {
        return itemname;
    }

    internal override int GetIconIndex()
    {
        return itemLinenumber;
    }
}

internal sealed class ResolvedItem : ShortcutFile
{
    internal ResolvedItem(string filepath_, Func<string, int, string> lookupItemGUID_)
        : base(filepath_, lookupItemGUID_)
    {
    }
}
