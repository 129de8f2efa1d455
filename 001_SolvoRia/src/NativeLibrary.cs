using System.Runtime.InteropServices;
using System;
using System.ComponentModel;

internal sealed class NativeLibrary : IDisposable
{
    [Flags]
    internal enum LoadFlags : uint {
        /// <summary>
        /// If this value is used, and the executable module is a DLL, the system does not call DllMain for process and thread initialization and termination.
        /// Also, the system does not load additional executable modules that are referenced by the specified module.
        /// </summary>
        DONT_RESOLVE_DLL_REFERENCES = 0x00000001,

        /// <summary>
        /// If this value is used, the system does not check AppLocker rules or apply SAFER restrictions. Code integrity checks are still enforced, if enabled.
        /// </summary>
        /// <remarks>
        /// Starting with Windows 8:  This value is not supported for Windows Store apps.
        /// </remarks>
        LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,

        /// <summary>
        /// If this value is used, the system maps the file into the calling process's virtual address space as if it were a data file.
        /// Nothing is done to execute or prepare to execute the mapped file. Therefore, you cannot call functions like GetModuleFileName, GetModuleHandle or GetProcAddress with this DLL.
        /// Using this value causes writes to read-only memory to raise an access violation.
        /// Use this flag when you want to load a DLL only to extract messages or resources from it.
        /// </summary>
        /// <remarks>
        /// Windows XP:  This value is not supported until Windows XP with SP1.
        /// </remarks>
        LOAD_LIBRARY_AS_DATAFILE = 0x00000002,

        /// <summary>
        /// If this value is used, the system maps the file into the process's virtual address space as an image file, for loading resources only.
        /// </summary>
        LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
    }

    private IntPtr module;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibraryEx(string lpLibFileName, IntPtr hFile, LoadFlags dwFlags);

    [DllImport("kernel32", CharSet = CharSet.Auto)]
    private static extern bool FreeLibrary(IntPtr hModule);

    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern int LoadString(IntPtr hinst, int uID, out IntPtr lpBuffer, int nBufferMax);

    internal NativeLibrary(string library) // throws Win32Exception
    {
        // Mapped as an image resource only, so the module's code is never run and only its string
        // resources are read.
        module = LoadLibraryEx(library, IntPtr.Zero, LoadFlags.LOAD_LIBRARY_AS_IMAGE_RESOURCE);
        if (module == IntPtr.Zero)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }

    internal string GetString(int nativeResourceId)
    {
        IntPtr handle;
        // A buffer size of zero asks LoadString for a read-only pointer into the loaded module,
        // not a copy; the returned length excludes any terminator.
        int length = LoadString(module, nativeResourceId, out handle, 0);

        // Zero means the resource is missing or empty; both give null.
        if (length == 0)
        {
            return null;
        }

        return Marshal.PtrToStringUni(handle, length);
    }

    /// <summary>
    /// The pointer is only valid while this library stays loaded.
    /// </summary>
    internal IntPtr GetStringPointer(int nativeResourceId)
    {
        IntPtr handle;
        int length = LoadString(module, nativeResourceId, out handle, 0);

        if (length == 0)
        {
            return IntPtr.Zero;
        }

        return handle;
    }

    /// <summary>
    /// Finalizer and Dispose both call FreeLibrary with the same handle.
    /// </summary>
    public void Dispose() { FreeLibrary(module); GC.SuppressFinalize(this); }
    ~NativeLibrary() { Dispose(); }

    internal static string ResolvePath(string library, int resourceId)
    {
        return null;
    }
}
