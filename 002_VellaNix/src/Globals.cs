/*
 * Gathers process-wide paths and small helpers. Static fields capture the executable path and
 * folder, the Program Files locations and a per-user profile data folder that is created on first
 * use, and the static constructor then adjusts the Program Files variables for a 32-bit process on
 * a 64-bit system. Path checks return a nullable result, so a caller can tell "no" apart from "not
 * checked". The text helpers expand %NAME% references and pull out quoted values, and the
 * extension tests sort a file into handled, not handled or undecided. A second small class wraps
 * whole-file text reads and writes.
 */
using System;
using System.Diagnostics;
using System.IO;

internal static class AppEnvironment
{
    /// <summary>
    /// Lowercased so that TryCheckPath can match it against a lowercased path; it joins the value
    /// of the variable named by Constants.DataPathPrefix with the profile directory name.
    /// </summary>
    static string profilesPathFolder = Path.Combine(Environment.GetEnvironmentVariable(Constants.DataPathPrefix), Constants.ProfileDataDirectory).ToLower();
    /// <summary>
    /// The main module's file name with every occurrence of Constants.SlashString removed.
    /// </summary>
    public static string ExecutablePath = Process.GetCurrentProcess().MainModule.FileName.Replace(Constants.SlashString, string.Empty);
    public static string ExecutableDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName.Replace(Constants.SlashString, string.Empty));
    static Func<string> initDataPath = new Func<string>(ObtainProfileDataPath);
    /// <summary>
    /// Reading Value runs ObtainProfileDataPath once and caches the result, so the folder is
    /// created on first use rather than at class load; the value is null if creation failed.
    /// </summary>
    public static Lazy<string> AppDataFolder = new Lazy<string>(initDataPath);
    public static string ProgramFiles = Environment.Is64BitOperatingSystem ? Environment.GetEnvironmentVariable("ProgramFiles") : Environment.GetEnvironmentVariable("ProgramW6432");
    public static string ProgramFilesX86 = Environment.Is64BitOperatingSystem ? Environment.GetEnvironmentVariable("ProgramW6432") + " (x86)" : Environment.GetEnvironmentVariable("ProgramW6432");
    /// <summary>
    /// Static field initializers run before this body, so ProgramFiles and ProgramFilesX86 are read
    /// before Normalize64BitEnvironment changes the variables.
    /// </summary>
    static AppEnvironment()
    {
        Normalize64BitEnvironment();
    }

    /// <summary>
    /// Folds the three-way result so that both null (not checked) and false give false.
    /// </summary>
    public static bool FileOrDirectoryExists(string path_, bool file_, bool folder_)
    {
        bool? result = TryCheckPath(path_, file_, folder_);
        if (result.HasValue && result.Value)
            return true;

        return false;
    }

    /// <summary>
    /// Returns false for a null or empty path, and null for a path under the profile data folder on
    /// a 64-bit OS or when a check throws. With neither flag set it returns null. With both flags
    /// set, a found directory turns a false file result into true.
    /// </summary>
    public static bool? TryCheckPath(string path_, bool file_, bool folder_)
    {
        if (string.IsNullOrEmpty(path_))
            return false;

        if (Environment.Is64BitOperatingSystem && path_.ToLower().Contains(profilesPathFolder))
            return null;

        bool? value = null;

        if (file_) try { value = File.Exists(path_); } catch { return null; }
        // For example, with both flags set and a missing file but a present directory, value first
        // becomes false and then true.
        if (folder_) try { var exists = Directory.Exists(path_); value = value.HasValue ? (exists ? true : value) : exists; } catch { return null; }
        return value;
    }

    static public string ReadStreamText(this MemoryStream stream_)
    {
        // Rewinds so the whole buffer is read wherever writing stopped; disposing the reader also
        // closes the stream.
        stream_.Position = 0;
        using (var sr = new StreamReader(stream_))
        {
            return sr.ReadToEnd();
        }
    }

    /// <summary>
    /// Saves the document into memory and reads the bytes back as text, letting the reader detect
    /// the encoding from any byte order mark.
    /// </summary>
    static public string ToXmlString(this System.Xml.XmlDocument doc_)
    {
        using (var sr = new MemoryStream())
        {
            doc_.Save(sr);
            return sr.ReadStreamText();
        }
    }

    /// <summary>
    /// Replaces each %NAME% pair from left to right with the variable's value and copies all other
    /// text unchanged; "x%A%y" with A set to 1 gives "x1y". Throws FormatException when a named
    /// variable is unset or empty, which includes "%%". A lone % stays in the output.
    /// </summary>
    static internal string ExpandEnvironmentVariables(string string_)
    {
        var sb = new System.Text.StringBuilder();
        int pos = 0;
        bool changed;
        do
        {
            changed = false;

            // The search resumes after the previous closing %, so inserted values are never
            // scanned again.
            int percentPos = string_.IndexOf('%', pos);
            if (percentPos >= 0)
            {
                int percentPos2 = string_.IndexOf('%', percentPos + 1);
                if (percentPos2 >= 0)
                {
                    string varname = string_.Substring(percentPos + 1, percentPos2 - percentPos - 1);
                    sb.Append(string_.Substring(pos, percentPos - pos));
                    var envvar = Environment.GetEnvironmentVariable(varname);
                    if (string.IsNullOrEmpty(envvar))
                        throw new FormatException();

                    sb.Append(envvar);
                    pos = percentPos2 + 1;

                    changed = true;
                }
            }
        }
        while (changed);
        // Copies the tail after the last replaced pair, including any unmatched %.
        if (pos < string_.Length)
            sb.Append(string_.Substring(pos));

        return sb.ToString();
    }

    /// <summary>
    /// "\"a b\" -x" gives "a b", and "run \"x\"" gives "run"; a string with no quote comes back
    /// whole. It expects a non-empty string, and an opening quote with no closing one makes
    /// Substring throw.
    /// </summary>
    static internal string ExtractQuotedValue(string string_)
    {
        if (string_[0] == '"')
        {
            string rest = string_.Substring(1);
            return rest.Substring(0, rest.IndexOf('"'));
        }
        else
        {
            int quoteStart = string_.IndexOf('"');
            if (quoteStart > 0)
            {
                return string_.Substring(0, quoteStart).Trim();
            }
        }
        return string_;
    }

    /// <summary>
    /// Leaves path_ unchanged when it contains '/' or "AddFilter(", or starts with '/'. Otherwise
    /// it returns the system-directory path if a file of that name exists there. A rooted path_
    /// makes Path.Combine return path_ itself.
    /// </summary>
    static internal string ResolveSystemPath(string path_)
    {
        string fname_ = path_;
        if (fname_.Contains(Path.AltDirectorySeparatorChar.ToString()) || path_.Contains("AddFilter(") || path_[0] == '/')
            return path_;

        var fnameOnSystemDir = Path.Combine(Environment.SystemDirectory, path_);
        if (File.Exists(fnameOnSystemDir))
        {
            return fnameOnSystemDir;
        }

        return path_;
    }

    /// <summary>
    /// Only in a 32-bit process on a 64-bit OS: adds " (x86)" to ProgramFiles if it is missing and
    /// strips it from ProgramW6432. Only this process's environment changes, and both variables
    /// must be set, since a null value throws.
    /// </summary>
    public static void Normalize64BitEnvironment()
    {
        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
        {
            string pf = Environment.GetEnvironmentVariable("ProgramFiles");
            if (!pf.Contains(" (x86)"))
            {
                Environment.SetEnvironmentVariable("ProgramFiles", pf + " (x86)");
            }

            string pf64 = Environment.GetEnvironmentVariable("ProgramW6432");
            if (pf64.Contains(" (x86)"))
            {
                Environment.SetEnvironmentVariable("ProgramW6432", pf64.Replace(" (x86)", string.Empty));
            }
        }
    }

    /// <summary>
    /// Converts between the \\?\UNC\server form and the \\server form. It returns the converted
    /// path only when a file or directory exists there, and null otherwise, including for paths in
    /// neither form.
    /// </summary>
    public static string SwapPathSeparator(string path_)
    {
        if (path_.Contains(@"\\?\UNC"))
        {
            string pathConv = path_.Replace(@"\\?\UNC\", @"\\");
            if (File.Exists(pathConv) || Directory.Exists(pathConv))
                return pathConv;
        }
        else if (path_.Contains(@"\\"))
        {
            string pathConv = path_.Replace(@"\\", @"\\?\UNC\");
            if (File.Exists(pathConv) || Directory.Exists(pathConv))
                return pathConv;
        }

        return null;
    }

    static internal bool? IsSupportedFileItem(DocumentReader item_)
    {
        // Prefers the target path and uses the item's own path only when the target is null.
        string str = item_.GetTargetPath() != null ? item_.GetTargetPath() : item_.GetFilePath();
        string extension = Path.GetExtension(str);

        return IsKnownExtension(extension);
    }

    /// <summary>
    /// For .w, .p and .lst, the extension comes from the item's file path when
    /// DocumentReader.Create yields an item whose target exists. Otherwise it comes from the name
    /// with its last extension stripped, so "a.cs.w" is judged as ".cs".
    /// </summary>
    static internal bool? IsSupportedExtension(string filepath_, Func<string, int, string> lookupItemGUID_)
    {
        string extension = Path.GetExtension(filepath_).ToLower();
        bool matchesProgressFile = ((extension == ".w") || (extension == ".p") || (extension == ".lst"));
        if (matchesProgressFile)
        {
            DocumentReader item = DocumentReader.Create(filepath_, lookupItemGUID_);
            if ((item != null) && (item.GetTargetExists() == true))
            {
                extension = Path.GetExtension(item.GetFilePath()).ToLower();
            }
            else
            {
                extension = Path.GetExtension(Path.GetFileNameWithoutExtension(filepath_)).ToLower();
            }
        }

        return IsKnownExtension(extension);
    }

    /// <summary>
    /// Case-insensitive. Returns null for a missing or empty extension and for .w, .p and .lst,
    /// which leaves them undecided; returns true for the listed extensions and false for any other.
    /// </summary>
    static internal bool? IsKnownExtension(string extension_)
    {
        if (extension_ == null || extension_.Length == 0)
            return null;

        extension_ = extension_.ToLower();
        bool matchesProgressFile = ((extension_ == ".w") || (extension_ == ".p") || (extension_ == ".lst"));
        if (matchesProgressFile)
        {
            return null;
        }

        return ((extension_ == ".cpp")
            || (extension_ == ".cxx")
            || (extension_ == ".cs")
            || (extension_ == ".c")
            || (extension_ == ".h")
            || (extension_ == ".i")
            || (extension_ == ".cls")
            || (extension_ == ".xml")
            || (extension_ == ".ddf")
            || (extension_ == ".cmd")
            || (extension_ == ".bat")
            || (extension_ == ".html"));
    }

    public static bool HasSpecialExtension(string filepath_)
    {
        var checkExtension = Path.GetExtension(filepath_).ToLower();
        return ((checkExtension == ".w") || (checkExtension == ".cpp"));
    }

    /// <summary>
    /// Only .w and .cpp lose their extension: "x.cpp" gives "x", while "x.h" stays "x.h".
    /// </summary>
    public static string GetDisplayName(string filepath_)
    {
        string filename = Path.GetFileName(filepath_);
        var extension = Path.GetExtension(filepath_).ToLower();
        if ((extension == ".w") || (extension == ".cpp"))
        {
            return Path.GetFileNameWithoutExtension(filename);
        }

        return filename;
    }

    /// <summary>
    /// Builds local application data, then the executable name without its extension, then the
    /// profile directory. It creates the folder when missing and returns null if creation throws.
    /// </summary>
    static string ObtainProfileDataPath()
    {
        string PathSubFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Path.GetFileNameWithoutExtension(ExecutablePath),
                Constants.ProfileDataDirectory);

        if (!Directory.Exists(PathSubFolder))
        {
            try
            {
                Directory.CreateDirectory(PathSubFolder);
            }
            catch
            {
                return null;
            }
        }
        return PathSubFolder;
    }

}

/// <summary>
/// Thin wrappers over File, so its exceptions reach the caller unchanged.
/// </summary>
internal static class FileIO
{
    internal static string ReadText(string path_)
    {
        return File.ReadAllText(path_);
    }

    internal static void WriteText(string path_, string text_, System.Text.Encoding encoding_)
    {
        File.WriteAllText(path_, text_, encoding_);
    }

    internal static string[] ReadLines(string path_)
    {
        return File.ReadAllLines(path_);
    }
}
