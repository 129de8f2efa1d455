/*
 * Entry point: registers the error handlers, creates the IPC handler, then blocks the main thread
 * forever; Shutdown disposes the handler and ends the process.
 */
using System;
using System.Threading;
using System.Windows;


static class Startup
{
  static ThumbnailIpcHandler ipcHandler;

  [STAThread]
  static void Main()
  {
    ErrorReporter.RegisterGlobalHandlers();
    WorkerStart();
    Thread.Sleep(-1);
  }

  static void WorkerStart()
  {
    ipcHandler = new ThumbnailIpcHandler(true, true);
  }

  internal static void Shutdown()
  {
    ipcHandler.Dispose();
    Environment.Exit(0);
  }
}
