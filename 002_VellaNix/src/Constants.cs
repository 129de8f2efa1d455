/// <summary>
/// Plain strings the helper names: the system folder whose files a 32-bit process on a 64-bit
/// Windows sees redirected, the long-path prefix taken off the executable's path, and the section
/// and keys of an Internet shortcut (.url) file that ConfigEntry reads.
/// </summary>
internal static class Constants
{
    internal const string DataPathPrefix = "windir";
    internal const string ProfileDataDirectory = "System32";
    internal const string SlashString = @"\\?\";

    internal const string ItemsAfterRead = "InternetShortcut";
    internal const string rgcItemGUIDString = "URL";
    internal const string rgcTagsItemsString = "IconFile";
    internal const string itemLinenumberString = "IconIndex";
    internal const string rgcFilenameString = "WorkingDirectory";
}
