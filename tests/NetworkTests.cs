/*
 * Drives Network and SocketClient against a loopback TcpListener acting as the server. Peer
 * accepts the game's connection and reads raw bytes, and Frame builds the wire format the game
 * sends and expects. Connect opens a named connection and runs the booted game until the logged
 * _OnEvent lines show it open. The tests then check sending, split and batched frames, header
 * errors, close and refusal events, disconnect and shutdown, and the ping and pong frames.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// The server side on 127.0.0.1.
/// </summary>
sealed class Peer : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which Port reads back after Start.
    /// </summary>
    readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
    public TcpClient Client;

    public Peer() { m_Listener.Start(); }

    public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

    public NetworkStream Accept()
    {
        Client = m_Listener.AcceptTcpClient();
        // The 10-second timeout makes a read that never gets its bytes fail instead of hanging the
        // run.
        Client.ReceiveTimeout = 10000;
        return Client.GetStream();
    }

    public byte[] Read(int count)
    {
        var bytes = new byte[count];
        // ReadExactly blocks until count bytes arrive, so a frame split across packets is still
        // read whole.
        Client.GetStream().ReadExactly(bytes, 0, count);
        return bytes;
    }

    public void Dispose() { m_Listener.Stop(); }
}

public class NetworkTests
{
    /// <summary>
    /// The header is 10 bytes: the magic byte, M, zeros in bytes 2 to 8, and the body length in
    /// byte 9. For example, hello gives a 15-byte frame with 5 at index 9. The single length byte
    /// limits bodies to 255 bytes.
    /// </summary>
    static byte[] Frame(string body, byte magic = (byte)'Z')
    {
        var bytes = Encoding.ASCII.GetBytes(body);
        var frame = new byte[10 + bytes.Length];
        frame[0] = magic;
        frame[1] = (byte)'M';
        frame[9] = (byte)bytes.Length;
        bytes.CopyTo(frame, 10);
        return frame;
    }

    static void Connect(GameRun game, Peer peer, string name = "game")
    {
        Network.Connect("127.0.0.1", peer.Port, name);
        peer.Accept();
        game.Host.RunUntil(() => game.Host.Logs.FindAll(line => line == "_OnEvent\tEID_NETWORK_EVENT\t" + name + "\topen").Count > 0);
    }

    [Fact]
    public void ConnectOpensAndReconnectingClosesTheOldSocket()
    {
        using (var game = new GameRun().Boot())
        using (var peer = new Peer())
        {
            Connect(game, peer);
            var first = peer.Client;
            Network.Connect("127.0.0.1", peer.Port, "game");
            peer.Accept();
            // Reading 0 bytes shows that the game closed the first socket when it reconnected
            // under the same name.
            Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
            game.Host.AssertLogged("Socket(game/127.0.0.1:" + peer.Port + ") already exist, auto close");
            game.Host.RunUntil(() => game.Host.Logs.FindAll(line => line == "_OnEvent\tEID_NETWORK_EVENT\tgame\topen").Count == 2);
        }
    }

    [Fact]
    public void SendWritesOneFrame()
    {
        using (var game = new GameRun().Boot())
        using (var peer = new Peer())
        {
            Connect(game, peer);
            Network.Send("game", Encoding.ASCII.GetBytes("hello"));
            Assert.Equal(Frame("hello"), peer.Read(15));
            Network.Send("nobody", new byte[1]);
            game.Host.AssertLogged("Socket(nobody) was not exist when send message");
        }
    }

    [Fact]
    public void FramesFromThePeerArriveOneMessageEach()
    {
        using (var game = new GameRun().Boot())
        using (var peer = new Peer())
        {
            Connect(game, peer);
            var stream = peer.Client.GetStream();
            // The first 4 bytes are written, a frame is ticked, and then the rest follows. This
            // shows that a partial header is held until the frame completes.
            var split = Frame("first");
            stream.Write(split, 0, 4);
            Thread.Sleep(50);
            game.Host.Tick();
            stream.Write(split, 4, split.Length - 4);
            game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_MESSAGE\tgame\tfirst"));

            var many = new System.IO.MemoryStream();
            foreach (var body in new[] { "second", "\u00a4ping", "\u00a4pong", "third" })
            {
                var frame = Frame(body);
                // ASCII encoding turns the non-ASCII character into ?, so the first body byte is
                // set to 0xA4 by hand. These two frames raise no message event, which is why the
                // count is 3.
                if (body[0] == '\u00a4') frame[10] = 0xA4;
                many.Write(frame, 0, frame.Length);
            }
            stream.Write(many.ToArray(), 0, (int)many.Length);
            game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_MESSAGE\tgame\tthird"));
            game.Host.AssertLogged("_OnEvent\tEID_NETWORK_MESSAGE\tgame\tsecond");
            Assert.Equal(3, game.Host.Logs.FindAll(line => line.StartsWith("_OnEvent\tEID_NETWORK_MESSAGE")).Count);

            // A wrong magic byte logs Invalid msg header, and the good frame sent after it is
            // still delivered.
            var bad = Frame("bad", (byte)'X');
            stream.Write(bad, 0, bad.Length);
            game.Host.RunUntil(() => game.Host.Logged("Invalid msg header"));
            var good = Frame("fourth");
            stream.Write(good, 0, good.Length);
            game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_MESSAGE\tgame\tfourth"));
        }
    }

    [Fact]
    public void ClosedAndRefusedConnectionsAreReported()
    {
        using (var game = new GameRun().Boot())
        using (var peer = new Peer())
        {
            Connect(game, peer);
            // A close from the server side is reported as a close event with the reason bytesRead
            // < 1.
            peer.Client.Close();
            game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\tgame\tclose\tbytesRead < 1"));

            // Nothing listens on the free port, so the connect ends in an error event.
            Network.Connect("127.0.0.1", GameRun.FreePort(), "nowhere");
            game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\tnowhere\terror\tnil"));
        }
    }

    [Fact]
    public void DisconnectAndShutdownCloseTheSockets()
    {
        using (var game = new GameRun().Boot())
        using (var peer = new Peer())
        {
            Connect(game, peer, "a");
            var a = peer.Client;
            Connect(game, peer, "b");
            // Disconnect closes the socket at once and, unlike a close from the peer, raises no
            // close event.
            Network.Disconnect("a");
            Assert.Equal(0, a.GetStream().Read(new byte[1], 0, 1));
            Thread.Sleep(100);
            game.Host.Tick();
            Assert.False(game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\ta\tclose"));
            // Shutdown closes every remaining socket. Init then readies Network again before
            // EnableDebugInfo reports through its event.
            Network.Shutdown();
            Assert.Equal(0, peer.Client.GetStream().Read(new byte[1], 0, 1));
            Network.Init();

            Network.EnableDebugInfo(true);
            game.Host.AssertLogged("_OnEvent\tEID_NETWORK_DEBUG_ENABLE\ttrue");
        }
    }

    [Fact]
    public void DisconnectClosesAPendingConnect()
    {
        using (var game = new GameRun().Boot())
        {
            // A full accept queue leaves the next connect pending.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // With a backlog of 1, the two queued clients fill the accept queue.
            listener.Start(1);
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var queued = new[] { new TcpClient(), new TcpClient() };
            foreach (var client in queued) client.Connect(IPAddress.Loopback, port);
            Network.Connect("127.0.0.1", port, "late");
            Thread.Sleep(100);
            Network.Disconnect("late");
            // Accepting the two queued clients frees the queue. Pending then stays false and no
            // event is logged for late, showing the disconnected pending connect never completed.
            foreach (var client in queued) listener.AcceptTcpClient();
            Thread.Sleep(1500);
            game.Host.Tick(3);
            Assert.False(listener.Pending());
            Assert.False(game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\tlate"));
            listener.Stop();
        }
    }

    [Fact]
    public void PingAndPongSendThePrebuiltFrames()
    {
        using (var host = new TestHost())
        using (var peer = new Peer())
        {
            GameThreadQueue.Init();
            // The socket client is driven directly: Init, then ConnectServer, then a wait for
            // IsOpen.
            var socket = new SocketClient("raw");
            socket.Init();
            socket.ConnectServer("127.0.0.1", peer.Port);
            peer.Accept();
            host.RunUntil(() => socket.IsOpen);
            socket.Ping();
            socket.Pong();
            var ping = Frame("\u00a4ping");
            var pong = Frame("\u00a4pong");
            // The body bytes are hand-set to 0xA4 as above, and Ping and Pong write these two
            // frames in call order.
            ping[10] = pong[10] = 0xA4;
            Assert.Equal(ping, peer.Read(15));
            Assert.Equal(pong, peer.Read(15));
            socket.Close();
            // Close sets IsOpen to false at once.
            Assert.False(socket.IsOpen);
            GameThreadQueue.Shutdown();
        }
    }
}
