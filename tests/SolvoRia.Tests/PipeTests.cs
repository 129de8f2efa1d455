/*
 * Runs a pipe server subclass and a client in one process, over a pipe named with a fresh GUID.
 * The first test checks calls, the refusal of a foreign payload type, reconnecting and shutdown.
 * The second test round-trips a MessageHeader frame through memory streams. The extern alias is
 * how the test reaches BinaryPipeServer in the helper assembly.
 */
extern alias VellaNix;
using System;
using System.IO;
using System.Threading;
using SolvoRia.IPC;
using Xunit;

public class PipeTests
{
    sealed class Helper : VellaNix::BinaryPipeServer
    {
        /// <summary>
        /// Set when the server asks for shutdown, so the test can wait on it before the using block
        /// disposes the server.
        /// </summary>
        internal readonly ManualResetEventSlim ShutdownRequested = new ManualResetEventSlim();

        internal Helper(string name) : base(name) { }

        internal override object HandleCommand(short command, object parameter)
        {
            // Only command 1 gets an answer. Every other command, 0 included, returns null, which
            // the first test checks.
            if (command != 1)
                return null;
            var p = (ParamètresFonction1)parameter;
            // One byte per pixel of the requested size, so width 2 and height 3 give 6 bytes.
            return new RetourFonction1 { OctetsImage = new byte[p.Largeur * p.Hauteur], BonneQualitéParMiniature = true };
        }

        internal override void OnShutdownRequested()
        {
            ShutdownRequested.Set();
            // The real helper's Environment.Exit never returns either.
            Thread.Sleep(-1);
        }
    }

    sealed class Client : ServiceClient
    {
        internal Client(string name) : base(name, false, null) { }
    }

    /// <summary>
    /// This type is serializable but is declared in the test assembly. MessageBinder accepts only
    /// types from its own assembly, so it refuses this one with a SerializationException.
    /// </summary>
    [Serializable]
    struct NotAMessage
    {
        public int Value;
    }

    [Fact]
    public void ClientAndHelperExchangeCallsOverANamedPipe()
    {
        string name = "solvoria-test-" + Guid.NewGuid().ToString("N");
        using (var helper = new Helper(name))
        {
            var client = new Client(name);
            Assert.True(client.Connect(5000));

            var thumbnail = client.Call<ParamètresFonction1, RetourFonction1>(1, new ParamètresFonction1 { NomFichier = "a", Largeur = 2, Hauteur = 3 }, null);
            Assert.True(thumbnail.BonneQualitéParMiniature);
            Assert.Equal(6, thumbnail.OctetsImage.Length);

            Assert.Null(client.Call<ParamètresFonction0, string>(0, new ParamètresFonction0 { NomFichier = "a" }, null));

            // A type that is not a message is refused; that ends the session, and the helper goes on.
            Assert.ThrowsAny<Exception>(() => client.Call<NotAMessage, string>(0, new NotAMessage { Value = 1 }, null));
            // The refused call ended the session, so a new client connects to the same server.
            client = new Client(name);
            Assert.True(client.Connect(5000));
            Assert.Null(client.Call<ParamètresFonction0, string>(0, new ParamètresFonction0 { NomFichier = "a" }, null));

            // Command -1 with an empty payload makes the server call OnShutdownRequested, and the
            // wait allows up to 5000 ms for that.
            client.Send(-1, new byte[0], null);
            Assert.True(helper.ShutdownRequested.Wait(5000));
        }
    }

    [Fact]
    public void FrameRoundTripsAndAShortOneFails()
    {
        var stream = new MemoryStream();
        new MessageHeader { Id = 1, Sequence = 7, PayloadLength = 2, Flags = 0, Command = 1, Payload = new byte[] { 4, 5 } }.Write(new BinaryWriter(stream));
        byte[] frame = stream.ToArray();

        var read = new MessageHeader();
        Assert.True(read.TryRead(new BinaryReader(new MemoryStream(frame))));
        Assert.Equal(7, read.Sequence);
        Assert.Equal((short)1, read.Command);
        Assert.Equal(new byte[] { 4, 5 }, read.Payload);

        // A stream cut down to the first 10 bytes makes TryRead return false rather than throw.
        Assert.False(new MessageHeader().TryRead(new BinaryReader(new MemoryStream(frame, 0, 10))));

        stream = new MemoryStream();
        new MessageHeader { Id = 1, Sequence = 8, Command = -1 }.Write(new BinaryWriter(stream));
        // The same header object is reused here: TryRead overwrites its fields, and command -1
        // comes back intact from a frame written without a payload.
        Assert.True(read.TryRead(new BinaryReader(new MemoryStream(stream.ToArray()))));
        Assert.Equal((short)-1, read.Command);
    }
}
