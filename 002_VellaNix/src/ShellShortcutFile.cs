/*
 * Wraps a shortcut file and reads its target, description, working directory, arguments and icon
 * through the Shell automation COM object. The constructor resolves a display name and loads the
 * shortcut properties. If the shortcut cannot be read where it is, a temporary copy in a work
 * folder is read instead. The shell object and the work folder are created once, on first use, and
 * shared by all instances.
 */
using System;
using System.IO;
using Shell32;

internal class ShellShortcutFile : DocumentReader
{
	private readonly string filePath;
	private string targetPath;
	private string displayName;
	private string description;
	private string workingDirectory;
	private string arguments;
	private bool? targetExists;
	private string iconPath;
	private int iconIndex;
	private static Lazy<string> WorkFolder;
	private static Lazy<Shell> ShellApplication;

	internal ShellShortcutFile() {
	}
	
	/// <summary>
	/// The display name comes from the resolver first and falls back to AppEnvironment when the
	/// result is empty. The properties are loaded before filePath is rewritten, so loading uses the
	/// path as given.
	/// </summary>
	internal ShellShortcutFile(string path, Func<string, int, string> resolveText) {
		arguments = string.Empty;
		filePath = path;
		targetPath = null; 
        description = null;
		if (resolveText != null)
			displayName = DocumentReader.ResolveResourceString(path, resolveText);
		if (displayName.IsNullOrEmptyText())
			displayName = AppEnvironment.GetDisplayName(path);
		workingDirectory = null;
		// Starts as false. ReadShortcut overwrites it with the result of the target check when the
		// link is read.
		targetExists = false;
		iconPath = null;
		iconIndex = 0;
		TryLoadShortcut(path);

		// Expands environment variables in the path. If the result names neither a file nor a
		// folder, the path separators are swapped.
		var expandedPath = Environment.ExpandEnvironmentVariables(GetFilePath());
		if (!File.Exists(expandedPath) && !Directory.Exists(expandedPath))
			expandedPath = AppEnvironment.SwapPathSeparator(expandedPath);
		if (expandedPath != null)
			filePath = expandedPath;

	}

	static ShellShortcutFile() {
		WorkFolder = new Lazy<string>(CreateWorkFolder);
		ShellApplication = new Lazy<Shell>(CreateShell);
	}

	internal override string GetFilePath() {
		return filePath;
	}

	internal override string GetTargetPath() {
		return targetPath;
	}

	internal override string GetDisplayName() {
		return displayName;
	}

	internal override string GetDescription() {
		return description;
	}

	internal override string GetWorkingDirectory() {
		return workingDirectory;
	}

	internal override string GetArguments() {
		return arguments;
	}

	internal override bool? GetTargetExists() {
		return targetExists;
	}

	internal override string GetIconPath() {
		return iconPath;
	}

	internal override int GetIconIndex() {
		return iconIndex;
	}
	
    /// <summary>
    /// Returns false for a null, empty or missing path. It tries the file in place first, then an
    /// overwriting copy in the work folder. The finally block deletes the copy even when the copy
    /// step failed and returned false.
    /// </summary>
    internal bool TryLoadShortcut(string path) {
		if (path == null)
			return false;
		if (path.Length <= 0)
			return false;

		if (!File.Exists(path))
			return false;

		var loaded = ReadShortcut(path);
		if (!loaded) {
			// copy the file to the work folder to get access to the shortcut properties
			var copyPath = Path.Combine(WorkFolder.Value, Path.GetFileName(path));
			try {
				try {
					File.Copy(path, copyPath , true);
					if (File.Exists(copyPath))
						loaded = ReadShortcut(copyPath);
				}
				catch {
					return false;
				}
			}
			finally {
				try {
					File.Delete(copyPath);
				}
				catch {
				}
			}
		}

		return loaded;
	}

	private bool ReadShortcut(string path) {
		try {
			// Splits at the last occurrence of a resolved string. The part before it is opened as
			// a shell namespace folder, and the part after it, minus one character, is looked up
			// as the item name.
			var folderPath = path.Substring(0, path.LastIndexOf(StringResources.ResolveString(-2069681534)));
			var fileName = path.Substring(path.LastIndexOf(StringResources.ResolveString(-2069681534)) + 1);
			var folder = ShellApplication.Value.NameSpace(folderPath);
			var item = folder.Items().Item(fileName);
			if (item == null)
				return false;
			
			if (!item.IsLink)
				return false;
			
			var link = (ShellLinkObject) item.GetLink;
			// A false result stops reading here, so every other field keeps its constructor value.
			// A null result does not stop it.
			targetExists = AppEnvironment.TryCheckPath(link.Path, true, true);
			if (targetExists == false)
				return false;
			
			// Each property is read in its own try block, so one failing read leaves the fields
			// already set and still lets the rest be read.
			try {
				var linkDescription = link.Description;
				if (!string.IsNullOrEmpty(linkDescription))
					description = linkDescription;
			}
			catch {
			}
			try {
				var linkTarget = Environment.ExpandEnvironmentVariables(link.Path);
				if (!string.IsNullOrEmpty(linkTarget))
					targetPath = linkTarget;
			}
			catch {
			}
			try {
				var linkWorkingDirectory = Environment.ExpandEnvironmentVariables(link.WorkingDirectory);
				if (!string.IsNullOrEmpty(linkWorkingDirectory))
					workingDirectory = linkWorkingDirectory;
			}
			catch {
			}
			try {
				var linkArguments = link.Arguments;
				if (!string.IsNullOrEmpty(linkArguments))
					arguments = linkArguments;
			}
			catch {
			}
			
			try {
				// The icon index is stored even when no icon path is returned.
				var linkIconIndex = link.GetIconLocation(out var linkIconPath);
				iconIndex = linkIconIndex;
				if (!linkIconPath.IsNullOrEmptyText())
					iconPath = linkIconPath;
			}
			catch {
			}
			
			return true;
		} catch {
		}
		return false;
	}

	/// <summary>
	/// A failure to create the folder is ignored. The later copy then fails, and TryLoadShortcut
	/// returns false.
	/// </summary>
	private static string CreateWorkFolder() {
		var folder = Path.Combine(AppEnvironment.AppDataFolder.Value, StringResources.ResolveString(-2069681526));
		if (!Directory.Exists(folder)) {
			try {
				Directory.CreateDirectory(folder);
			}
			catch {
			}
		}
		return folder;
	}

	private static Shell CreateShell() {
		// Creates the shell object from a CLSID resolved from the string table.
		return (Shell) Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(StringResources.ResolveString(-2069681506))));
	}
}
