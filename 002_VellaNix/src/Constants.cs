/// <summary>
/// The strings the helper names, hidden as their twins in the launcher hide them: the system
/// folder and its variable (FileSystemHelper), the prefix taken off the executable's path, and
/// the section and keys that ConfigEntry reads (FileImageRequest).
/// </summary>
internal static class Constants
{
    internal static readonly string DataPathPrefix = StringResources.ResolveString(916788832);
    internal static readonly string ProfileDataDirectory = StringResources.ResolveString(916788845);
    internal static readonly string SlashString = StringResources.ResolveString(916788828);

    internal static readonly string SettingsSection = StringResources.ResolveString(916788644);
    internal static readonly string TitleKey = StringResources.ResolveString(916788639);
    internal static readonly string IconFileKey = StringResources.ResolveString(916788613);
    internal static readonly string IconIndexKey = StringResources.ResolveString(916788724);
    internal static readonly string WorkingDirectoryKey = StringResources.ResolveString(916788708);
}
