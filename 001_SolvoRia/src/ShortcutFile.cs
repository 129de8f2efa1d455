/*
 * Reads a Windows shortcut file through the WSH COM shell into expanded, checked fields, and can
 * write a new shortcut to an existing file. The constructor fills each field once: environment
 * variables are expanded, a missing target or working directory is retried with separators
 * swapped, the icon location is split into file and index, and the display name comes from the
 * resolver or the file name. BlankShortcutInfo fills the same ImageRequest members with only the
 * path and a name set.
 */
using System;
using System.IO;

internal class ShortcutFile : ImageRequest
{
	private readonly string shortcutFilePath;
	private readonly string targetPath;
	private readonly string displayName;
	private readonly string description;
	private readonly string workingDirectory;
	private readonly string arguments;
	private readonly bool? targetExists;
	private readonly string iconLocation;
	private readonly int iconIndex;
	/// <summary>
	/// Built by the static constructor as a Lazy, so the COM shell is created on first use and
	/// shared by all calls.
	/// </summary>
	private static Lazy<IWshRuntimeLibrary.WshShell> shell;

	internal ShortcutFile(string path, Func<string, int, string> nameResolver)
	{
		if (!File.Exists(path))
			throw new FileNotFoundException(path);
		if (shell == null)
			throw new Exception();

		IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.Value.CreateShortcut(path);
		if (shortcut == null)
			throw new Exception();

		shortcutFilePath = path;

		string target = Environment.ExpandEnvironmentVariables(shortcut.TargetPath);
		if (!string.IsNullOrEmpty(target))
		{
			targetPath = target;
		}
		// targetExists stays null when the shortcut has no target.
		if (targetPath != null)
		{
			targetExists = FileSystemHelper.CheckExists(targetPath, true, true);
			// Only a false result triggers the retry, and the swapped path replaces the original
			// only when one is returned.
			if (targetExists == false)
			{
				string swappedTarget = FileSystemHelper.TrySwapSeparators(targetPath);
				if (swappedTarget != null)
				{
					targetPath = swappedTarget;
					targetExists = FileSystemHelper.CheckExists(targetPath, true, true);
				}
			}
		}

		string icon = Environment.ExpandEnvironmentVariables(shortcut.IconLocation);
		if (!string.IsNullOrEmpty(icon))
		{
			string iconFile;
			iconIndex = ParseIconLocation(icon, out iconFile);
			if (!string.IsNullOrEmpty(iconFile))
			{
				iconLocation = iconFile;
			}
		}

		string directory = Environment.ExpandEnvironmentVariables(shortcut.WorkingDirectory);
		if (!string.IsNullOrEmpty(directory))
		{
			workingDirectory = directory;
			if (!Directory.Exists(WorkingDirectory()))
			{
				string swappedDirectory = FileSystemHelper.TrySwapSeparators(WorkingDirectory());
				if (!string.IsNullOrEmpty(swappedDirectory))
				{
					workingDirectory = swappedDirectory;
				}
			}
		}

		if (nameResolver != null)
		{
			displayName = ImageRequest.ResolveName(path, nameResolver);
		}
		// A resolver that gives null or empty text falls back to the file name without its
		// extension.
		if (CollectionExtensions.IsNullOrEmptyText(displayName))
		{
			displayName = FileSystemHelper.GetNameWithoutRawExtension(path);
		}

		// Reading Description or Arguments may throw from COM; a failure just leaves that field
		// null.
		try
		{
			string text = shortcut.Description;
			if (!string.IsNullOrEmpty(text))
			{
				description = text;
			}
		}
		catch
		{
		}

		try
		{
			string commandLine = shortcut.Arguments;
			if (!string.IsNullOrEmpty(commandLine))
			{
				arguments = commandLine;
			}
		}
		catch
		{
		}
	}

	static ShortcutFile()
	{
		shell = new Lazy<IWshRuntimeLibrary.WshShell>(CreateShell);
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

	/// <summary>
	/// Scans back over digits and minus signs: "app.exe,-2" gives file "app.exe" and index -2,
	/// while "app.ico" gives the whole string and 0.
	/// </summary>
	private static int ParseIconLocation(string location, out string iconFile)
	{
		int position = location.Length - 1;
		for (; position >= 0; position--)
		{
			if ((location[position] < '0' || location[position] > '9') && location[position] != '-')
				break;
		}

		// A comma followed by no digits, as in "app.exe,", makes int.Parse throw out of the
		// constructor.
		if (position >= 0 && location[position] == ',')
		{
			iconFile = location.Substring(0, position);
			return int.Parse(location.Substring(position + 1));
		}

		iconFile = location;
		return 0;
	}

	/// <summary>
	/// Returns false when the target file is missing; otherwise writes name plus the resolved
	/// suffix into directory, with the target's folder as working directory and its base name as
	/// description.
	/// </summary>
	internal static bool CreateShortcutFile(string target, string directory, string name)
	{
		if (!File.Exists(target))
			return false;
		if (string.IsNullOrEmpty(name))
		{
			name = FileSystemHelper.GetNameWithoutRawExtension(target);
		}
		if (shell == null)
			return false;

		IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.Value.CreateShortcut(Path.Combine(directory, name + StringResources.ResolveString(916789977)));
		if (shortcut == null)
			return false;

		shortcut.TargetPath = target;
		shortcut.WorkingDirectory = Path.GetDirectoryName(target);
		shortcut.Description = FileSystemHelper.GetNameWithoutRawExtension(target);
		shortcut.Save();
		return true;
	}

	private static IWshRuntimeLibrary.WshShell CreateShell()
	{
		return new IWshRuntimeLibrary.WshShell();
	}
}

/// <summary>
/// Placeholder ImageRequest where only the path and display name carry data, Arguments is empty
/// rather than null, and TargetExists is false.
/// </summary>
internal sealed class BlankShortcutInfo : ImageRequest
{
	private readonly string shortcutFilePath;
	private readonly string targetPath;
	private readonly string displayName;
	private readonly string description;
	private readonly string workingDirectory;
	private readonly string arguments;
	private readonly bool? targetExists;
	private readonly string iconLocation;
	private readonly int iconIndex;

	internal BlankShortcutInfo(string path, Func<string, int, string> nameResolver)
	{
		arguments = string.Empty;
		shortcutFilePath = path;
		targetPath = null;
		description = null;
		if (nameResolver != null)
		{
			displayName = ImageRequest.ResolveName(path, nameResolver);
		}
		if (CollectionExtensions.IsNullOrEmptyText(displayName))
		{
			displayName = FileSystemHelper.GetNameWithoutRawExtension(path);
		}
		workingDirectory = null;
		targetExists = false;
		iconLocation = null;
		iconIndex = 0;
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
}
