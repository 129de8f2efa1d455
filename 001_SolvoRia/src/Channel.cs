/*
 * Holds the client side of a named-pipe request/reply channel, plus two small helpers.
 * PipeClientBase owns one NamedPipeClientStream. ServiceClient builds on it: it can open a
 * FileStore for a server name, creates a BinaryReader and BinaryWriter when it connects, and
 * serializes each struct argument into a framed MessageHeader whose reply must echo the request's
 * sequence number. All sends share one lock and one counter, so exchanges run strictly one after
 * another. XmlMenuBuilder fills an XML template from resources with row and cell elements, and
 * KeyedCache computes a value once per key under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml;

internal abstract class PipeClientBase : IDisposable
{
    private NamedPipeClientStream pipe;
    internal readonly string PipeName;
    private object syncRoot = new object();

    /// <summary>
    /// With connect false the pipe exists but is not connected, so Connect must be called before
    /// any I/O; ServiceClient always passes false so it can store its own state first.
    /// </summary>
    internal PipeClientBase(string pipeName, bool connect = true)
    {
        this.PipeName = pipeName;
        this.SetPipe(new NamedPipeClientStream(this.PipeName));
        if (connect) this.Connect();
    }

    internal NamedPipeClientStream GetPipe()
    {
        return pipe;
    }

    private void SetPipe(NamedPipeClientStream value)
    {
        pipe = value;
    }

    /// <summary>
    /// Returns true at once if already connected. With a timeout in milliseconds,
    /// NamedPipeClientStream.Connect throws TimeoutException when no server appears in time;
    /// without one it blocks until a server is available.
    /// </summary>
    internal virtual bool Connect(int? timeout = null)
    {
        if (!this.GetPipe().IsConnected)
        {
            if (timeout.HasValue)
            {
                this.GetPipe().Connect(timeout.Value);
            }
            else
            {
                this.GetPipe().Connect();
            }
        }

        return this.GetPipe().IsConnected;
    }

    /// <summary>
    /// After this, GetPipe returns null, so Connect and Send must not be called again; a second
    /// Dispose finds null and does nothing.
    /// </summary>
    public void Dispose()
    {
        lock (syncRoot)
        {
            if (this.GetPipe() is not null)
            {
                this.GetPipe().Dispose();
                this.SetPipe(null);
            }
        }
    }
}

/// <summary>
/// Each inner list becomes one row element under the first element bearing the template's tag, and
/// each string becomes a cell wrapping a data element that carries a namespaced attribute. For
/// example, rows [["a", ""]] give one row with two cells, the second data element having no text
/// node, because null or empty strings add no text.
/// </summary>
internal sealed class XmlMenuBuilder
{
    internal readonly System.Xml.XmlDocument Document = new System.Xml.XmlDocument();
    internal XmlMenuBuilder(System.Collections.Generic.List<System.Collections.Generic.List<string>> rows)
    {
        Document.LoadXml(StringResources.ResolveString(916785418));

        var parent = Document.GetElementsByTagName(StringResources.ResolveString(916786824))[0];

        var ns = StringResources.ResolveString(916786932);
        foreach (var row in rows)
        {
            var rowElement = Document.CreateElement(StringResources.ResolveString(916786891), ns);
            foreach (var text in row)
            {
                var cell = Document.CreateElement(StringResources.ResolveString(916786993), ns);
                var data = Document.CreateElement(StringResources.ResolveString(916787004), ns);

                var type = Document.CreateAttribute(StringResources.ResolveString(916786987), StringResources.ResolveString(916786960), ns);
                type.Value = StringResources.ResolveString(916786975);

                data.Attributes.Append(type);

                if (!string.IsNullOrEmpty(text))
                {
                    data.AppendChild(Document.CreateTextNode(text));
                }

                cell.AppendChild(data);

                rowElement.AppendChild(cell);
            }

            parent.AppendChild(rowElement);
        }
    }
}

/// <summary>
/// T0 is the item, T1 the key derived from it and T2 the cached value. The factory runs inside the
/// lock, so concurrent requests for one key never build it twice, but every other key waits
/// meanwhile. If the factory throws, nothing is stored and the next call retries. A null key makes
/// Dictionary throw ArgumentNullException.
/// </summary>
internal sealed class KeyedCache<T0, T1, T2> where T0 : class
{
    private readonly System.Collections.Generic.Dictionary<T1, T2> cache;
    private readonly ValueFactory valueFactory;
    private readonly KeySelector keySelector;

    internal KeyedCache(ValueFactory valueFactory, KeySelector keySelector)
    {
        this.valueFactory = valueFactory;
        this.keySelector = keySelector;
        cache = new System.Collections.Generic.Dictionary<T1, T2>();
    }

    internal T2 GetOrAdd(T0 item)
    {
        lock (cache)
        {
            var key = keySelector(item);
            T2 value;
            if (cache.TryGetValue(key, out value)) return value;

            value = valueFactory(item);
            cache.Add(key, value);

            return value;
        }
    }

    internal delegate T2 ValueFactory(T0 p0);

    internal delegate T1 KeySelector(T0 p0);
}

internal abstract class ServiceClient : PipeClientBase, IDisposable
{
    private BinaryReader reader;
    private BinaryWriter writer;
    private readonly Lazy<IFormatter> formatter;
    private FileStore server;
    private readonly string serverName;
    private readonly object sendLock = new object();
    private int nextMessageId;

    [Obsolete("Utiliser le constructeur qui crée le serveur en même temps.")]
    internal ServiceClient(string pipeName) : this(pipeName, true)
    {
    }

    [Obsolete("Utiliser le constructeur qui crée le serveur en même temps.")]
    internal ServiceClient(string pipeName, bool connect) : this(pipeName, connect, null)
    {
    }

    /// <summary>
    /// The store and the connection are set up only when both serverName is non-null and connect is
    /// true; otherwise Connect must be called later before Send can reach anything.
    /// </summary>
    internal ServiceClient(string pipeName, bool connect, string serverName) : base(pipeName, false)
    {
        this.serverName = serverName;
        this.StartServer(connect);
        formatter = new Lazy<IFormatter>(CreateFormatter);
    }

    /// <summary>
    /// Send also calls this when a reply cannot be read, creating and opening a fresh store for the
    /// same name and reconnecting.
    /// </summary>
    private void StartServer(bool connect)
    {
        if (serverName is not null)
        {
            this.server = new FileStore(serverName);
            if (connect)
            {
                this.server.Open();
                this.Connect();
            }
        }
    }

    /// <summary>
    /// Unlike the base version, a timed connect that fails returns false instead of throwing, while
    /// an untimed connect still propagates errors. The reader and writer are created only when this
    /// call establishes the connection, so they stay null until the first successful connect.
    /// </summary>
    internal override bool Connect(int? timeout = null)
    {
        if (!this.GetPipe().IsConnected)
        {
            if (timeout.HasValue)
            {
                try
                {
                    this.GetPipe().Connect(timeout.Value);
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                this.GetPipe().Connect();
            }

            reader = new BinaryReader(this.GetPipe());
            writer = new BinaryWriter(this.GetPipe());
        }

        return this.GetPipe().IsConnected;
    }

    /// <summary>
    /// Runs Call through delegate asynchronous invocation; EndCall wraps the same Call signature to
    /// collect its result.
    /// </summary>
    internal IAsyncResult BeginCall<TParameters, TResult>(short command, TParameters parameters, int? timeout) where TParameters : struct where TResult : struct
    {
        return new Func<short, TParameters, int?, TResult>(this.Call<TParameters, TResult>).BeginInvoke(command, parameters, timeout, null, null);
    }

    internal TResult EndCall<TParameters, TResult>(IAsyncResult result) where TParameters : struct where TResult : struct
    {
        return new Func<short, TParameters, int?, TResult>(this.Call<TParameters, TResult>).EndInvoke(result);
    }

    /// <summary>
    /// The reply object is accepted when it is a TResult. A SerializedReturnState equal to 0
    /// becomes default (null) only when TResult is a reference type; anything else throws
    /// InvalidDataException carrying the object's text. If Send returns null, building the reply
    /// stream throws ArgumentNullException.
    /// </summary>
    internal TResult Call<TParameters, TResult>(short command, TParameters parameters, int? timeout) where TParameters : struct
    {
        var formatter = this.formatter.Value;
        byte[] reply;

        using (var request = new MemoryStream())
        {
            formatter.Serialize(request, parameters);
            reply = this.Send(command, request.ToArray(), timeout);
        }

        using (var replyStream = new MemoryStream(reply, false))
        {
            var result = formatter.Deserialize(replyStream);

            if (result is TResult)
            {
                return (TResult)result;
            }
            else if (result is SerializedReturnState && (SerializedReturnState)result == 0 && typeof(TResult).IsClass)
            {
                return default(TResult);
            }
            else
            {
                throw new InvalidDataException(result.ToString());
            }
        }
    }

    /// <summary>
    /// The lock keeps each write-then-read exchange whole, so a reply always pairs with its own
    /// request. Sequences count up from 0 per client; the request goes out with Id 0, and the reply
    /// must come back with Id 1, the same sequence and Flags 0. The length check exists because the
    /// header stores the payload length as an int. Command -1 expects no reply. If the reply cannot
    /// be read, the store is restarted and null is returned without resending.
    /// </summary>
    internal byte[] Send(short command, byte[] payload, int? timeout)
    {
        lock (sendLock)
        {
            if (payload.LongLength > Int32.MaxValue)
            {
                throw new ArgumentOutOfRangeException();
            }

            var pipe = this.GetPipe();

            if (!pipe.IsConnected) return null;

            this.Connect(timeout);

            int sequence = nextMessageId++;

            var request = new MessageHeader { Id = 0, Sequence = sequence, PayloadLength = payload.Length, Flags = 0, Command = command, Payload = payload };
            request.Write(writer);
            writer.Flush();
            // Both the writer buffer and the pipe are flushed so the request has left before the
            // blocking reply read.
            pipe.Flush();

            if (command != -1)
            {
                var reply = new MessageHeader();

                if (!reply.TryRead(reader))
                {
                    this.StartServer(true);
                    return null;
                }

                if (reply.Id != 1 || reply.Sequence != sequence || reply.Flags != 0)
                {
                    throw new InvalidDataException();
                }

                return reply.Payload;
            }
        }

        return null;
    }

    /// <summary>
    /// This hides the base Dispose, so it runs only through a ServiceClient reference or
    /// IDisposable, which this class re-declares. The -1 message must go out before base.Dispose
    /// clears the pipe, and the store is disposed last.
    /// </summary>
    public new void Dispose()
    {
        if (this.server is not null)
        {
            this.Send(-1, new byte[] {}, default(int?));
        }

        base.Dispose();

        if (this.server is not null)
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// Deserialized type names are resolved through SolvoRia.IPC.MessageBinder.
    /// </summary>
    private static IFormatter CreateFormatter()
    {
        return new BinaryFormatter { Binder = new SolvoRia.IPC.MessageBinder() };
    }
}
