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


    internal PipeClientBase(string e, bool x = true)
    {
        this.PipeName = e;
        this.SetPipe(new NamedPipeClientStream(this.PipeName));
        if (x) this.Connect2();
    }


    internal NamedPipeClientStream GetPipe()
    {
        return pipe as NamedPipeClientStream;
    }

    private void SetPipe(NamedPipeClientStream e)
    {
        pipe = e;
    }

    // ********************************************************************
    internal virtual bool Connect2(int? e = null)
    {
        if (!this.GetPipe().IsConnected)
        {
            if (e.HasValue)
            {
                this.GetPipe().Connect(e.Value);
            }
            else
            {
                this.GetPipe().Connect();
            }
        }

        return this.GetPipe().IsConnected;
    }
    // ********************************************************************




    public void Dispose()
    {
        bool loc4 = false;
        try
        {
            System.Threading.Monitor.Enter((object)(syncRoot), ref loc4);

            if (this.GetPipe() is not null)
            {
                this.GetPipe().Dispose();
                this.SetPipe(null);
            }
        }
        finally
        {
            if (loc4) System.Threading.Monitor.Exit((object)(syncRoot));
        }
    }
}




internal sealed class XmlMenuBuilder
{
    internal readonly System.Xml.XmlDocument Document = new System.Xml.XmlDocument();
    // ********************************************************************
    internal XmlMenuBuilder(System.Collections.Generic.List<System.Collections.Generic.List<string>> e)
    {
        Document.LoadXml(StringResources.ResolveString(916785418));

        var loc1 = Document.GetElementsByTagName(StringResources.ResolveString(916786824));
        var loc2 = loc1[0];

        var loc7 = StringResources.ResolveString(916786932);
        foreach (var loc8 in e)
        {
            var loc6 = Document.CreateElement(StringResources.ResolveString(916786891), loc7);
            foreach (var loc9 in loc8)
            {
                var loc10 = Document.CreateElement(StringResources.ResolveString(916786993), loc7);
                var loc11 = Document.CreateElement(StringResources.ResolveString(916787004), loc7);

                var loc12 = Document.CreateAttribute(StringResources.ResolveString(916786987), StringResources.ResolveString(916786960), loc7);
                loc12.Value = StringResources.ResolveString(916786975);

                loc11.Attributes.Append(loc12);

                if (!string.IsNullOrEmpty(loc9))
                {
                    var loc13 = Document.CreateTextNode(loc9);
                    loc11.AppendChild(loc13);
                }

                loc10.AppendChild(loc11);

                loc6.AppendChild(loc10);
            }

            loc2.AppendChild(loc6);
        }
    }
}

internal sealed class KeyedCache<T0, T1, T2> where T0 : class
{
    private readonly System.Collections.Generic.Dictionary<T1, T2> cache;
    private readonly ValueFactory valueFactory;
    private readonly KeySelector keySelector;

    internal KeyedCache(ValueFactory e, KeySelector x)
    {
        valueFactory = e;
        keySelector = x;
        cache = new System.Collections.Generic.Dictionary<T1, T2>();
    }

    internal T2 GetOrAdd(T0 e)
    {
        bool x = false;
        System.Collections.Generic.Dictionary<T1, T2> y = null;

        try
        {
            System.Threading.Monitor.Enter(y = cache, ref x);

            var z = keySelector(e);
            T2 c;
            bool b = cache.TryGetValue(z, out c);
            if (b) return c;

            c = valueFactory(e);
            cache.Add(z, c);

            return c;
        }
        finally
        {
            if (x) System.Threading.Monitor.Exit(y);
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

    // ********************************************************************
    [Obsolete("Utiliser le constructeur qui crée le serveur en même temps.")]
    internal ServiceClient(string e) : this(e, true)
    {
    }

    [Obsolete("Utiliser le constructeur qui crée le serveur en même temps.")]
    internal ServiceClient(string e, bool x) : this(e, x, null)
    {
    }

    internal ServiceClient(string e, bool x, string y) : base(e, false)
    {
        serverName = y;
        this.StartServer(x);
        formatter = new Lazy<IFormatter>(CreateFormatter);
    }

    // ********************************************************************

    // ********************************************************************
    private void StartServer(bool e)
    {
        if (serverName is not null)
        {
            this.server = new FileStore(serverName);
            if (e)
            {
                this.server.Open();
                this.Connect2();
            }
        }
    }

    internal override bool Connect2(int? e = null)
    {
        if (!this.GetPipe().IsConnected)
        {
            if (e.HasValue)
            {
                try
                {
                    this.GetPipe().Connect(e.Value);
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
    // ********************************************************************


    // ********************************************************************
    internal IAsyncResult BeginCall<TParameters, TResult>(short e, TParameters x, int? y) where TParameters : struct where TResult : struct
    {
        return new Func<short, TParameters, int?, TResult>(this.Call<TParameters, TResult>).BeginInvoke(e, x, y, null, null);
    }

    internal TResult EndCall<TParameters, TResult>(IAsyncResult e) where TParameters : struct where TResult : struct
    {
        return new Func<short, TParameters, int?, TResult>(this.Call<TParameters, TResult>).EndInvoke(e);
    }

    internal TResult Call<TParameters, TResult>(short e, TParameters x, int? y) where TParameters : struct
    {
        var loc1 = formatter.Value;
        var loc3 = new MemoryStream();
        byte[] loc2, loc4;

        try
        {
            loc1.Serialize(loc3, x);
            loc2 = loc3.ToArray();
            loc4 = this.Send(e, loc2, y);
        }
        finally
        {
            loc3.Dispose();
        }

        // ********************************************************************
        var loc5 = new MemoryStream(loc4, false);
        try
        {
            var loc6 = loc1.Deserialize(loc5);

            if (loc6 is TResult)
            {
                return (TResult)loc6;
            }
            else if (loc6 is SerializedReturnState && (SerializedReturnState)loc6 == 0 && typeof(TResult).IsClass)
            {
                return default(TResult);
            }
            else
            {
                throw new InvalidDataException(loc6.ToString());
            }
        }
        finally
        {
            loc5.Dispose();
        }
        // ********************************************************************
    }

    internal byte[] Send(short e, byte[] x, int? y)
    {
        object loc1 = null;
        bool loc2 = false;


        // ********************************************************************
        try
        {
            System.Threading.Monitor.Enter(loc1 = sendLock, ref loc2);
            if (x.LongLength > Int32.MaxValue)
            {
                throw new ArgumentOutOfRangeException();
            }

            var loc3 = this.GetPipe();

            if (!loc3.IsConnected) return null;
            // ********************************************************************


            // ********************************************************************
            this.Connect2(y);

            int loc4 = nextMessageId++;

            var loc5 = new MessageHeader { Id = 0, Sequence = loc4, PayloadLength = x.Length, Flags = 0, Command = e, Payload = x };
            loc5.Write(writer);
            writer.Flush();
            loc3.Flush();



            // ********************************************************************
            if (e != -1)
            {
                var loc6 = new MessageHeader();
                bool loc7 = loc6.TryRead(reader);

                // ********************************************************************
                if (!loc7)
                {
                    this.StartServer(true);
                    return null;
                }


                if (loc6.Id != 1 || loc6.Sequence != loc4 || loc6.Flags != 0)
                {
                    throw new InvalidDataException();
                }


                return loc6.Payload;
                // ********************************************************************
            }
            // ********************************************************************
        }
        finally
        {
            if (loc2) System.Threading.Monitor.Exit(loc1);
        }

        return null;
    }
    // ********************************************************************


    // ********************************************************************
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
    // ********************************************************************


    // ********************************************************************
    private static IFormatter CreateFormatter()
    {
        return new BinaryFormatter { Binder = new SolvoRia.IPC.MessageBinder() };
    }
}
