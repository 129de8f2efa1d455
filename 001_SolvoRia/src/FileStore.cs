using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// The helper process that a ServiceClient talks to: an executable beside the launcher's, started
/// by Open unless it already runs, and ended by Dispose if the shutdown command left it running.
/// </summary>
internal sealed class FileStore : IDisposable
{
    private readonly string path;
    private Process process;

    internal FileStore(string fileName)
    {
        path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
    }

    internal void Open()
    {
        Process[] running = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path));
        process = running.Length > 0 ? running[0] : Process.Start(path);
    }

    public void Dispose()
    {
        if (process is null)
        {
            return;
        }
        if (!process.WaitForExit(1000))
        {
            process.Kill();
        }
        process.Dispose();
        process = null;
    }
}
