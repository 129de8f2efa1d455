using System;
using System.IO;

/// <summary>
/// What the launcher knows of one listed file: the file, its target, its label, its description,
/// its working folder and arguments, whether the target exists, and its icon file and index.
/// FromPath picks the reader by the file's extension.
/// </summary>
internal abstract class ImageRequest
{
	internal abstract string ShortcutFilePath();
	internal abstract string TargetPath();
	internal abstract string DisplayName();
	internal abstract string Description();
	internal abstract string WorkingDirectory();
	internal abstract string Arguments();
	internal abstract bool? TargetExists();
	internal abstract string IconLocation();
	internal abstract int IconIndex();

	/// <summary>
	/// The extension is compared without case; for the first two kinds, a reader whose
	/// constructor throws is replaced by a simpler reader of the same kind.
	/// </summary>
	internal static ImageRequest FromPath(string path, Func<string, int, string> nameResolver)
	{
		if (path.EndsWith(StringResources.ResolveString(916789009), true, null))
		{
			try
			{
				return new TemplateCommand(path, nameResolver);
			}
			catch
			{
			}
			return new UrlImageRequest(path, nameResolver);
		}
		if (path.EndsWith(StringResources.ResolveString(916789977), true, null))
		{
			try
			{
				return new ShortcutFile(path, nameResolver);
			}
			catch
			{
			}
			return new LinkInfo(path, nameResolver);
		}
		if (path.EndsWith(StringResources.ResolveString(916789031), true, null))
		{
			return new FileImageRequest(path);
		}
		return new BlankShortcutInfo(path, nameResolver);
	}

	/// <summary>
	/// The localized name that the folder's desktop.ini gives the path, when it has the form
	/// "@library,id" and the resolver finds that text; else null. A folder reads its own
	/// desktop.ini, a file the one of its parent folder.
	/// </summary>
	internal static string ResolveName(string path, Func<string, int, string> nameResolver)
	{
		try
		{
			bool isDirectory = path.EndsWith(Path.DirectorySeparatorChar.ToString()) || Directory.Exists(path);
			IniFile ini = new IniFile((isDirectory ? path : Path.GetDirectoryName(path)) + StringResources.ResolveString(-2069681564));
			string value = isDirectory ? ini.GetValue(StringResources.ResolveString(-2069681584), StringResources.ResolveString(-2069681498)) : ini.GetValue(StringResources.ResolveString(-2069681543), Path.GetFileName(path));
			if (!string.IsNullOrEmpty(value) && value[0] == '@')
			{
				int comma = value.IndexOf(',');
				int id = value.Substring(comma + 1).ParseIntOrDefault(int.MaxValue);
				if (id != int.MaxValue)
				{
					string text = nameResolver(FileSystemHelper.ExpandEnvironmentVariables(value.Substring(1, comma - 1)), Math.Abs(id));
					if (text.HasText())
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
