/*
 * Serves a named pipe: a background thread accepts clients, and each connection runs on its own
 * worker thread. Start launches that thread, which calls Connect for as long as the running flag
 * is set. Connect waits for a client in 100 ms slices so that Stop can end the wait, then hands
 * the stream to a worker that calls the subclass's DoProcess. Stop clears the flag, waits a
 * bounded time for the accepting thread and the workers, and aborts any still alive.
 * BinaryPipeServer sessions read a 16-byte header and a payload, deserialize it, pass it to
 * HandleCommand and send back a header with the serialized result.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Threading;

internal abstract class PipeServer : IDisposable
{
    /// <summary>
    /// In milliseconds: ReadChunk polls in slices of at most this, and Stop allows this plus 500.
    /// </summary>
    internal readonly int Timeout;
    bool isDisposed = false;
    Thread threadConnecting;
    /// <summary>
    /// Set by the accepting thread as it leaves its loop, so StopWithTimeout can stop waiting
    /// early.
    /// </summary>
    EventWaitHandle connectionTimeoutHandle = null;
    /// <summary>
    /// Parallel to workerThreads: index i in one belongs to index i in the other, and both are
    /// always added to and pruned together.
    /// </summary>
    private readonly System.Collections.Generic.List<AutoResetEvent> workerHandles = new System.Collections.Generic.List<AutoResetEvent>();
    internal readonly string PipeName;
    readonly System.Collections.Generic.List<Thread> workerThreads;
    private readonly bool exitWhenClientLeaves;
    /// <summary>
    /// Each session adds one when it starts and one when it ends.
    /// </summary>
    private int sessionEventCount;
    bool running;
    object lockThis = new object();

    internal abstract void DoProcess(NamedPipeServerStream pipeStream);

    /// <summary>
    /// With startConnectFirstly_ true, Start runs inside this constructor, so accepting begins
    /// before any derived constructor body has run.
    /// </summary>
    internal PipeServer(string pipeName_, bool startConnectFirstly_ = true, bool exitWhenClientLeaves_ = false, int iTimeout_ = 500)
    {
        exitWhenClientLeaves = exitWhenClientLeaves_;
        PipeName = pipeName_;
        Timeout = iTimeout_;
        workerThreads = new System.Collections.Generic.List<Thread>();
        if (startConnectFirstly_)
            Start();
    }

    protected internal bool IsRunning()
    {
        return running;
    }

    void SetIsRunning(bool isRunning)
    {
        running = isRunning;
    }

    /// <summary>
    /// Does nothing if already running or disposed. Each start resets the session count and creates
    /// a fresh timeout handle.
    /// </summary>
    internal void Start()
    {
        lock (lockThis)
        {
            if (IsRunning() || isDisposed)
                return;

            sessionEventCount = 0;
            connectionTimeoutHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

            SetIsRunning(true);

            threadConnecting = new Thread(delegate ()
            {
                while (IsRunning())
                {
                    Connect();
                }
                connectionTimeoutHandle.Set();
            })
            {
                IsBackground = true,
                Name = "NamedPipeServerStream " + "pipeName"
            };
            threadConnecting.Start();
        }
    }
    internal void Stop()
    {
        // With the default Timeout of 500, Stop waits up to 1000 ms.
        StopWithTimeout(Timeout + 500);
    }
    /// <summary>
    /// Waits in steps of min(100, connectionTimeout), so 1000 gives at most 10 waits of 100 ms,
    /// ending early once the accepting thread exits. Interrupt breaks that thread out of a blocking
    /// wait, and Connect catches the resulting ThreadInterruptedException.
    /// </summary>
    internal void StopWithTimeout(int connectionTimeout)
    {
        lock (lockThis)
        {
            SetIsRunning(false);

            int minimumTick = Math.Min(100, connectionTimeout);

            if (threadConnecting != null)
            {
                threadConnecting.Interrupt();
                if (threadConnecting.IsAlive)
                {
                    int tickTimeout = 0;
                    do
                    {
                        connectionTimeoutHandle.WaitOne(minimumTick);
                        tickTimeout += minimumTick;
                    }
                    while ((tickTimeout < connectionTimeout) && threadConnecting.IsAlive);

                    if (threadConnecting.IsAlive)
                    {
                        threadConnecting.Abort();
                    }
                }
                threadConnecting = null;
                try
                {
                    if (connectionTimeoutHandle != null)
                    {
                        connectionTimeoutHandle.Dispose();
                        connectionTimeoutHandle = null;
                    }
                }
                catch
                {
                }
            }

            // Waits for all worker handles together up to the timeout, then closes each handle and
            // aborts any worker still alive. The calling thread is skipped, since a worker reaches
            // here through KillCurrentProcess.
            if (workerThreads.Any(o => o.IsAlive))
            {
                WaitHandle.WaitAll(workerHandles.ToArray(), connectionTimeout);
                for (int i_ = 0; i_ < workerThreads.Count; i_++)
                {
                    workerHandles[i_].Close();
                    workerHandles[i_] = null;

                    Thread thread2Close = workerThreads[i_];
                    if ((thread2Close != Thread.CurrentThread) && (thread2Close.IsAlive))
                    {
                        thread2Close.Abort();
                    }
                    workerThreads[i_] = null;
                }
            }

            workerThreads.Clear();
            workerHandles.Clear();
        }
    }

    /// <summary>
    /// Runs on a worker thread. Setting the handle after the pipe closes lets StopWithTimeout's
    /// WaitAll see the session end.
    /// </summary>
    private void Process(AutoResetEvent handle, NamedPipeServerStream pipeStream)
    {
        Interlocked.Increment(ref sessionEventCount);
        try
        {
            DoProcess(pipeStream);
        }
        catch
        {
            // A malformed or refused request ends its own session, not the server.
        }

        pipeStream.Close();
        pipeStream.Dispose();
        handle.Set();

        Interlocked.Increment(ref sessionEventCount);
        // The count is exactly 2 here when the first session to run ends before any other has
        // begun; the current process is then shut down.
        if (exitWhenClientLeaves && (sessionEventCount == 2))
        {
            KillCurrentProcess();
        }
    }

    /// <summary>
    /// Starts the blocking wait on another thread and checks the running flag every 100 ms,
    /// returning false as soon as it is cleared.
    /// </summary>
    private bool WaitForConnection(NamedPipeServerStream pipeStream)
    {
        Action aWaitConnection = pipeStream.WaitForConnection;
        IAsyncResult aResult = aWaitConnection.BeginInvoke(null, null);
        do
        { // loop instead if complex condition for clarity
            if (!IsRunning())
            {
                aResult.AsyncWaitHandle.Dispose();
                return false;
            }
        }
        while (!aResult.AsyncWaitHandle.WaitOne(100));
        aResult.AsyncWaitHandle.Dispose();

        return true;
    }

    private void Connect()
    {
        try
        {
            // Allows up to 254 server instances of this pipe name, which lets clients connect
            // while earlier sessions are still being served.
            NamedPipeServerStream pipeStream = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 254);
            try
            {
                if (WaitForConnection(pipeStream) == false)
                {
                    pipeStream.Dispose();
                    return;
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                pipeStream.Dispose();
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Trace.WriteLine("***INTERRUPT*** " + PipeName + " (PipeServer.Connect)"); 
                return;
            }
            AutoResetEvent are = new AutoResetEvent(false);

            Thread thread = new Thread(delegate ()
            {
                Process(are, pipeStream);
            });
            // Ended sessions are dropped, so the lists hold only the live ones.
            for (int i_ = workerThreads.Count - 1; i_ >= 0; i_--)
            {
                if (!workerThreads[i_].IsAlive)
                {
                    workerHandles[i_].Close();
                    workerThreads.RemoveAt(i_);
                    workerHandles.RemoveAt(i_);
                }
            }
            workerThreads.Add(thread);
            workerHandles.Add(are);

            thread.IsBackground = true;
            // The number is the worker's index in the list at start time.
            thread.Name = string.Format("PipeServer.Connect-{0}", workerThreads.Count - 1);
            thread.Start();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns 0 when the server stops or on any exception, so a caller cannot tell a stop or a
    /// failure from end of stream. It has no time limit of its own and waits for as long as the
    /// server runs.
    /// </summary>
    internal int ReadChunk(Stream stream_, byte[] buffer_, int offset_, int count_)
    {
        int localTimeout = Math.Min(100, Timeout);
        try
        {
            int read = 0;
            IAsyncResult aResult = stream_.BeginRead(buffer_, offset_, count_, null, null);
            while (!aResult.AsyncWaitHandle.WaitOne(localTimeout))
            {
                if (IsRunning() == false)
                {
                    aResult.AsyncWaitHandle.Dispose();
                    return 0;
                }
            }
            read = stream_.EndRead(aResult);
            aResult.AsyncWaitHandle.Dispose();
            return read;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Returns the bytes read so far when a chunk yields 0, so callers compare the result with
    /// count_; for 16 requested, chunks of 10 and then 0 give 10.
    /// </summary>
    internal int ReadExactly(Stream stream_, byte[] buffer_, int offset_, int count_)
    {
        int read = 0;
        while (read < count_)
        {
            int readPartial = ReadChunk(stream_, buffer_, offset_ + read, count_ - read);
            if (readPartial == 0)
                return read;
            read += readPartial;
        }
        return read;
    }

    /// <summary>
    /// Acts only once. isDisposed is set before Stop, so Start refuses to run again afterwards.
    /// </summary>
    public void Dispose()
    {
        lock (lockThis)
        {
            if (isDisposed)
                return;

            isDisposed = true;

            this.Stop();
        }
    }

    /// <summary>
    /// Stops the server first, then asks the main window to close, waiting 500 ms if a close
    /// message was sent, and kills the process in any case. The lock is re-entrant, so the nested
    /// Dispose can take it again.
    /// </summary>
    private void KillCurrentProcess()
    {            
        lock (lockThis)
        {
            Dispose();

            System.Diagnostics.Process theProcess = System.Diagnostics.Process.GetCurrentProcess();
            bool attemptLeave = false;

            // polite try
            try
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;
                attemptLeave = theProcess.CloseMainWindow();
            }
            catch
            {
                // nothing to do, will kill
            }
            try
            {
                if (attemptLeave)
                {
                    System.Threading.Thread.Sleep(500);
                }
                theProcess.Kill();
                theProcess.Close();
            }
            catch
            {
            }
        }
    }
}

internal abstract class BinaryPipeServer : PipeServer
{
    /// <summary>
    /// Receives the header's command and the deserialized payload; a null return is sent as
    /// SerializedReturnState.Null.
    /// </summary>
    internal abstract object HandleCommand(short packetType_, object bundleIn_);
    internal abstract void OnShutdownRequested();

    internal BinaryPipeServer(string pipeName_, bool startConnectFirstly_ = true, bool exitWhenClientLeaves_ = false, int iTimeout_ = 500)
        : base(pipeName_, startConnectFirstly_, exitWhenClientLeaves_, iTimeout_)
    {
    }

    /// <summary>
    /// One session per connection, served until the client leaves or a read or check throws.
    /// </summary>
    internal override void DoProcess(NamedPipeServerStream pipeStream)
    {
        PipeSession pipeSession = new PipeSession(this, pipeStream);
        pipeSession.ServeRequests();
    }

    internal sealed class PipeSession : IDisposable
    {
        private readonly BinaryPipeServer server;
        readonly NamedPipeServerStream pipeStream;
        BinaryWriter bw;
        private readonly System.Lazy<IFormatter> formatter;
        // A request holds a file name and a few numbers; a longer payload is refused unread.
        private const int MaxRequestLength = 1 << 20;
        internal PipeSession(BinaryPipeServer server_, NamedPipeServerStream pipeStream_)
        {
            server = server_;
            pipeStream = pipeStream_;
            bw = new BinaryWriter(pipeStream_);
            formatter = new System.Lazy<IFormatter>(() => new BinaryFormatter { Binder = new SolvoRia.IPC.MessageBinder() });
        }

        /// <summary>
        /// Each request is a 16-byte header and then exactly PayloadLength bytes, with Flags
        /// required to be 0. A read of zero header bytes ends the session quietly, and any other
        /// mismatch throws InvalidDataException, which Process catches.
        /// </summary>
        internal void ServeRequests()
        {
            while (pipeStream.IsConnected)
            {
                MessageHeader header = new MessageHeader();
                byte[] headerData = new byte[16];
                int read_ = server.ReadExactly(pipeStream, headerData, 0, 16);
                if (read_ == 0)
                    return;
                if (read_ != 16)
                    throw new System.IO.InvalidDataException();

                header.ParseHeader(headerData);

                // OnShutdownRequested runs before the payload is read, and the request is then
                // handled like any other.
                if (header.Command == -1)
                    server.OnShutdownRequested();

                // Checking before allocating keeps a header from making the server reserve more
                // than 1 MiB.
                if (header.PayloadLength < 0 || header.PayloadLength > MaxRequestLength)
                    throw new System.IO.InvalidDataException();
                header.Payload = new byte[header.PayloadLength];
                read_ = server.ReadExactly(pipeStream, header.Payload, 0, header.PayloadLength);
                if (read_ != header.PayloadLength)
                    throw new System.IO.InvalidDataException();
                if (header.Flags != 0)
                    throw new System.IO.InvalidDataException();

                object rawBundleIn_;
                using (MemoryStream mStrRead = new MemoryStream(header.Payload))
                {
                    rawBundleIn_ = formatter.Value.Deserialize(mStrRead);
                }

                var oBundleOut = server.HandleCommand(header.Command, rawBundleIn_);
                if (oBundleOut == null) { oBundleOut = SerializedReturnState.Null; }

                byte[] responseData;
                using (MemoryStream mStrWrite = new MemoryStream())
                {
                    // If the result cannot be serialized, the stream is emptied and a marker value
                    // is sent instead, so the client still gets a reply.
                    try
                    {
                        formatter.Value.Serialize(mStrWrite, oBundleOut);
                    }
                    catch
                    {
                        mStrWrite.SetLength(0);
                        formatter.Value.Serialize(mStrWrite, SerializedReturnState.ErrorWhileSerializingReturnValue);
                    }
                    responseData = mStrWrite.ToArray();
                }
                // Rejects a reply too long for the 32-bit length field.
                if (responseData.LongLength > int.MaxValue)
                    throw new System.NotSupportedException("PRGDT_UNION return data too big. Chunking to be supported.");

                // Echoing Sequence and Command lets the client match the reply to its request.
                MessageHeader outObject = new MessageHeader()
                {
                    Sequence = header.Sequence,
                    PayloadLength = responseData.Length,
                    Flags = 0,
                    Command = header.Command,
                    Payload = responseData,
                };
                outObject.Id = 1;
                outObject.Write(bw);
                bw.Flush();
                pipeStream.Flush();
            }
        }

        /// <summary>
        /// Disposing the writer also closes the pipe stream under it.
        /// </summary>
        public void Dispose()
        {
            if (bw != null)
            {
                bw.Dispose();
                bw = null;
            }
        }
    }
}
