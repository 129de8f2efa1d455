/*
 * Maps a Windows module as an image resource and reads entries of its string table by id, either
 * as text or as a raw pointer into the mapped image. The constructor loads the module and throws a
 * Win32Exception carrying the last error when loading fails. GetString and GetStringPointer then
 * read through that handle, and Dispose or the finalizer frees it.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class NativeStringResource : IDisposable
{
    private IntPtr libraryHandle;

    [Flags]
    private enum LoadLibraryFlags : uint
    {
        LoadLibraryAsImageResource = 0x20
    }

    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibraryEx(string fileName, IntPtr reserved, LoadLibraryFlags flags);

    [DllImport("kernel32", EntryPoint = "FreeLibrary", CharSet = CharSet.Auto)]
    private static extern Boolean FreeLibrary(IntPtr module);

    [DllImport("user32", EntryPoint = "LoadString", CharSet = CharSet.Unicode)]
    private static extern System.Int32 LoadString(IntPtr instance, System.Int32 id, out IntPtr buffer, System.Int32 bufferMax);
   
    internal NativeStringResource(string fileName)
    {
        libraryHandle = LoadLibraryEx(fileName, IntPtr.Zero, LoadLibraryFlags.LoadLibraryAsImageResource);
        if (libraryHandle == IntPtr.Zero)
        {
            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }
    }
   
    internal String GetString(System.Int32 id)
    {
        IntPtr buffer;
        // With a buffer size of 0, LoadString stores a pointer to the string inside the mapped
        // resource and returns its length in characters. That text has no terminating null, so the
        // length is passed on to PtrToStringUni. A length of 0, from a missing id or an empty
        // string, gives null.
        System.Int32 length = LoadString(libraryHandle, id, out buffer, 0);
        if (length == 0)
        {
            return null;
        }
        return Marshal.PtrToStringUni(buffer, length);
    }
   
    internal IntPtr GetStringPointer(System.Int32 id)
    {
        IntPtr buffer;
        System.Int32 length = LoadString(libraryHandle, id, out buffer, 0);
        if (length == 0)
        {
            return IntPtr.Zero;
        }
        // This pointer points into the loaded image, so it is usable only until Dispose frees the
        // module.
        return buffer;
    }
    
    public void Dispose()
    {
        FreeLibrary(libraryHandle);
        GC.SuppressFinalize(this);
    }
    
    ~NativeStringResource()
    {
        Dispose();
    }
    
    internal static String ReadStringFallback(String fileName, System.Int32 id)
    {
        return null;
    }
}
