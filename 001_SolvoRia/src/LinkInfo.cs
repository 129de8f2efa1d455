using System;
using System.IO;
using Shell32;

/// <summary>
/// Reads a shortcut file through the Shell's object model, for shortcuts that the Windows Script
/// Host cannot read. A shortcut it cannot open is read again from a copy in a work folder; what
/// fails to load keeps the defaults: no target, TargetExists false, empty arguments.
/// </summary>
internal class LinkInfo : ImageRequest
{
	private string shortcutFilePath;
	private string targetPath;
	private string displayName;
	private string description;
	private string workingDirectory;
	private string arguments;
	private bool? targetExists;
	private string iconLocation;
	private int iconIndex;
	private static Lazy<string> workFolder = new Lazy<string>(CreateWorkFolder);
	private static Lazy<Shell> shell = new Lazy<Shell>(CreateShell);

	internal LinkInfo(string path, Func<string, int, string> nameResolver)
	{
		arguments = string.Empty;
		shortcutFilePath = path;
		targetExists = false;
		if (nameResolver != null)
		{
			displayName = ImageRequest.ResolveName(path, nameResolver);
		}
		if (CollectionExtensions.IsNullOrEmptyText(displayName))
		{
			displayName = FileSystemHelper.GetNameWithoutRawExtension(path);
		}
		TryLoadShortcut(path);

		string expandedPath = Environment.ExpandEnvironmentVariables(shortcutFilePath);
		if (!File.Exists(expandedPath) && !Directory.Exists(expandedPath))
		{
			expandedPath = FileSystemHelper.TrySwapSeparators(expandedPath);
		}
		if (expandedPath != null)
		{
			shortcutFilePath = expandedPath;
		}
	}

	internal override string ShortcutFilePath() => shortcutFilePath;
	internal override string TargetPath() => targetPath;
	internal override string DisplayName() => displayName;
	internal override string Description() => description;
	internal override string WorkingDirectory() => workingDirectory;
	internal override string Arguments() => arguments;
	internal override bool? TargetExists() => targetExists;
	internal override string IconLocation() => iconLocation;
	internal override int IconIndex() => iconIndex;

	private bool TryLoadShortcut(string path)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			return false;
		}
		if (ReadShortcut(path))
		{
			return true;
		}
		string copyPath = Path.Combine(workFolder.Value, Path.GetFileName(path));
		try
		{
			File.Copy(path, copyPath, true);
			return File.Exists(copyPath) && ReadShortcut(copyPath);
		}
		catch
		{
			return false;
		}
		finally
		{
			try
			{
				File.Delete(copyPath);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// A shortcut whose target is known to be missing counts as not read. Each property is read on
	/// its own, so one failing shell call keeps the others.
	/// </summary>
	private bool ReadShortcut(string path)
	{
		try
		{
			FolderItem item = shell.Value.NameSpace(Path.GetDirectoryName(path)).Items().Item(Path.GetFileName(path));
			if (item == null || !item.IsLink)
			{
				return false;
			}
			ShellLinkObject link = (ShellLinkObject)item.GetLink;
			targetExists = FileSystemHelper.CheckExists(link.Path, true, true);
			if (targetExists == false)
			{
				return false;
			}
			try
			{
				string text = link.Description;
				if (!string.IsNullOrEmpty(text))
					description = text;
			}
			catch
			{
			}
			try
			{
				string target = Environment.ExpandEnvironmentVariables(link.Path);
				if (!string.IsNullOrEmpty(target))
					targetPath = target;
			}
			catch
			{
			}
			try
			{
				string directory = Environment.ExpandEnvironmentVariables(link.WorkingDirectory);
				if (!string.IsNullOrEmpty(directory))
					workingDirectory = directory;
			}
			catch
			{
			}
			try
			{
				string text = link.Arguments;
				if (!string.IsNullOrEmpty(text))
					arguments = text;
			}
			catch
			{
			}
			try
			{
				string iconFile;
				iconIndex = link.GetIconLocation(out iconFile);
				if (!CollectionExtensions.IsNullOrEmptyText(iconFile))
					iconLocation = iconFile;
			}
			catch
			{
			}
			return true;
		}
		catch
		{
		}
		return false;
	}

	private static string CreateWorkFolder()
	{
		string folder = Path.Combine(FileSystemHelper.localAppDataFolder.Value, StringResources.ResolveString(-2069681526));
		try
		{
			Directory.CreateDirectory(folder);
		}
		catch
		{
		}
		return folder;
	}

	private static Shell CreateShell()
	{
		return (Shell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(StringResources.ResolveString(-2069681506))));
	}
}

/// <summary>
/// The fallback reader of the template command files, read like a shortcut.
/// </summary>
internal sealed class UrlImageRequest : LinkInfo
{
	internal UrlImageRequest(string path, Func<string, int, string> nameResolver) : base(path, nameResolver)
	{
	}
}
