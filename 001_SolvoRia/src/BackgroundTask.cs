/*
 * Runs an action on the thread pool through the delegate's BeginInvoke as soon as the value is
 * built, then lets callers poll it, wait with a timeout, or wait with a cancel check. Complete
 * calls EndInvoke, which blocks until the action ends and rethrows any exception it raised.
 * Dispose closes the wait handle, so waits belong before it.
 */
using System;
using System.Diagnostics;

/// <summary>
/// Runs an action asynchronously and lets the caller wait for it.
/// </summary>
internal struct BackgroundTask : IDisposable
{
    private readonly IAsyncResult result;
    private readonly Action action;

    internal BackgroundTask(Action action)
    {
        this.action = action;
        this.result = action.BeginInvoke(null, null);
    }

    internal bool IsDone()
    {
        return this.result.IsCompleted;
    }

    internal void Complete()
    {
        this.action.EndInvoke(this.result);
    }

    internal bool Wait(int timeout)
    {
        this.result.AsyncWaitHandle.WaitOne(timeout);
        return this.result.IsCompleted;
    }

    /// <summary>
    /// Completion, timeout and cancel are checked only between waits of up to interval ms. With
    /// timeout 100 and interval 30, the checks come at about 0, 30, 60, 90 and 120 ms, so the call
    /// can return false up to one interval after the timeout.
    /// </summary>
    internal bool WaitWithCancel(int timeout, Func<bool> cancel, int interval)
    {
        Stopwatch watch = new Stopwatch();
        watch.Start();
        do
        {
            if (this.result.IsCompleted)
                return true;
            if (watch.ElapsedMilliseconds >= timeout)
                return false;
            if (cancel())
                return false;
        } while (!this.result.AsyncWaitHandle.WaitOne(interval));
        return this.result.IsCompleted;
    }

    public void Dispose()
    {
        this.result.AsyncWaitHandle.Close();
    }
}
