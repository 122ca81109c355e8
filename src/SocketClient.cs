/*
 * Keeps one TCP connection to a named server and reports its life to Network as events.
 * ConnectServer resolves the host and starts an asynchronous connect, and OnConnect starts a read
 * loop in which each OnRead passes the bytes to OnReceive and queues the next read. OnReceive
 * appends the bytes to memStream and cuts out complete frames with a header-then-body state
 * machine, so a frame may span several reads and one read may carry several frames. Outgoing data
 * is framed by NetBuffer and written asynchronously. Close clears client, which makes late connect
 * and read callbacks do nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Endian;
using UnityEngine;

public class SocketClient
{
	private string _conn_server_name;
	private TcpClient client = null;
	private NetworkStream outStream = null;
	private MemoryStream memStream;
	private BinaryReader reader;
	private NetBuffer readerNetBuffer = null;
	/// <summary>
	/// Survives between OnReceive calls, so a header parsed from one read is matched with a body
	/// from a later one.
	/// </summary>
	private State _state = State.WAIT_HEAD;
	private NetBuffer.MessageHead _header = null;
	private string _host;
	private int _port = 0;
	private bool _connected = false;

	public SocketClient(string conn_server_name)
	{
		_conn_server_name = conn_server_name;
	}

	private const int MAX_READ = NetBuffer.MAX_LENGTH;
	private BigEndianBitConverter bigEndianConverter = new BigEndianBitConverter();
	/// <summary>
	/// One read can take up to MAX_READ bytes, the same 1 MiB as the frame limit.
	/// </summary>
	private byte[] byteBuffer = new byte[SocketClient.MAX_READ];

	/// <summary>
	/// Static, so it is shared by all clients and any Close resets it.
	/// </summary>
	public static bool loggedIn = false;

	enum State
	{
		WAIT_HEAD,
		WAIT_BODY,
	};

	/// <summary>
	/// Complete frames that Ping and Pong send as they are, without going through NetBuffer.
	/// </summary>
	static byte[] PING_BYTE = new byte[] { (byte)'Z', (byte)'M', 0, 0, 0, 0, 0, 0, 0, 5, 0xA4, (byte)'p', (byte)'i', (byte)'n', (byte)'g' };
	static byte[] PONG_BYTE = new byte[] { (byte)'Z', (byte)'M', 0, 0, 0, 0, 0, 0, 0, 5, 0xA4, (byte)'p', (byte)'o', (byte)'n', (byte)'g' };

	/// <summary>
	/// Must run before the first read completes, because OnReceive and the header parser use
	/// memStream and reader.
	/// </summary>
	public void Init()
	{
		memStream = new MemoryStream();
		reader = new BinaryReader(memStream);
		readerNetBuffer = new NetBuffer(reader);
	}

	/// <summary>
	/// Both properties report the same flag, set in OnConnect and cleared by Close.
	/// </summary>
	public bool IsOpen { get { return _connected; } }
	public bool IsAlive { get { return _connected; } }
	public string Host => _host;
	public int Port => _port;

	public void Destroy()
	{
		Close(0, "Destroy");
		readerNetBuffer.Close();
		reader.Close();
		memStream.Close();
	}

	public override string ToString()
	{
		string tail = string.Format("({0}:{1})<{2}|{3}>", _host, _port, _state, GetHashCode());
		if (client == null)
		{
			return "(Null Connection)" + tail;
		}
		else if (!client.Connected)
		{
			return client.ToString() + "(Not Connected)" + tail;
		}
		return client.ToString() + tail;
	}

	public void ConnectServer(string host, int port)
	{
		LOG("Connect to server {0}:{1}", host, port);
		client = null;

		try
		{
			_host = host;
			_port = port;

			// A DNS failure throws into the catch below, which closes and logs without queuing any
			// event.
			IPAddress[] ips = Dns.GetHostAddresses(host);
			if (ips.Length == 0)
			{
				Debug.LogErrorFormat("host ({0}) invalid", host);
				return;
			}
			// The first IPv4 address is used; without one, the host string itself is handed to
			// BeginConnect.
			string strIpAddress = host;
			foreach (var ip in ips)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					strIpAddress = ip.ToString();
					break;
				}
			}
			client = new TcpClient(AddressFamily.InterNetwork);
			client.SendTimeout = 5000;
			client.ReceiveTimeout = 2000;
			client.NoDelay = true;
			// The client is passed as state so OnConnect can compare it with the current client
			// and ignore an attempt that was replaced or closed.
			client.BeginConnect(strIpAddress, port, new AsyncCallback(OnConnect), client);
		}
		catch (Exception e)
		{
			Close(1000, "No reason");
			Debug.LogError(e.Message);
		}
	}

	/// <summary>
	/// Runs on a thread pool thread when the connect attempt ends. A failure is reported as Error
	/// with null data; an attempt closed while pending reports nothing.
	/// </summary>
	void OnConnect(IAsyncResult asr)
	{
		TcpClient connecting = (TcpClient)asr.AsyncState;
		try { connecting.EndConnect(asr); } catch (Exception) { }
		if (connecting != client)
			return;
		if (!connecting.Connected)
		{
			Debug.LogErrorFormat("[SERVER {0}] Connect {1}:{2} failed", _conn_server_name, _host, _port);
			Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Error, null);
			return;
		}
		LOG("OnConnect, begin read");
		outStream = connecting.GetStream();
		Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Open, null);
		// Set before the first read starts, so a read that fails at once leaves IsOpen false.
		_connected = true;
		connecting.GetStream().BeginRead(byteBuffer, 0, MAX_READ, new AsyncCallback(OnRead), null);
	}

	void WriteMessage(NetBuffer message)
	{
		var buf_array = message.ToBytes();
		this.WriteRawMessage(buf_array);
	}

	/// <summary>
	/// The write completes in OnWrite, where errors are only logged.
	/// </summary>
	void WriteRawMessage(byte[] payload)
	{
		if (client != null && client.Connected)
		{
			outStream.BeginWrite(payload, 0, payload.Length, new AsyncCallback(OnWrite), null);
		}
		else
		{
			Debug.LogErrorFormat("Client {0} not connected", ToString());
		}
	}

	void OnRead(IAsyncResult asr)
	{
		int bytesRead = 0;
		try
		{
			// When Close has cleared client this line throws; the catch then calls OnDisconnected,
			// which returns at once because client is null.
			lock (client.GetStream())
			{         //Read method of the network stream is not thread safe
				bytesRead = client.GetStream().EndRead(asr);
			}
			// A completed read of zero bytes means the peer closed the connection.
			if (bytesRead < 1)
			{
				//if no bytes were read server has close.  
				OnDisconnected(DisType.Disconnect, "bytesRead < 1");
				return;
			}
			OnReceive(byteBuffer, bytesRead);   //Analyze the current message after obtaining

			lock (client.GetStream())
			{                                   //Cleanup and ready for a new Read
				// The bytes were already copied into memStream, so the buffer can be cleared and
				// reused for the next read.
				Array.Clear(byteBuffer, 0, byteBuffer.Length);
				client.GetStream().BeginRead(byteBuffer, 0, MAX_READ, new AsyncCallback(OnRead), null);
			}
		}
		catch (Exception ex)
		{
			OnDisconnected(DisType.Exception, "Exception:" + ex.Message);
		}
	}

	/// <summary>
	/// The socket is closed before the Close event is queued, so handlers never see a live client.
	/// A client that Close has already closed here reports nothing.
	/// </summary>
	void OnDisconnected(DisType dis, string msg)
	{
		if (client == null)
			return;
		Close(0, msg);   //close first
		Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Close, msg);
		Debug.LogWarningFormat("{0} closed by the server({1}), Distype={2}", ToString(), msg, dis);
		_connected = false;
	}

	/// <summary>
	/// Dumps the whole read buffer as hex, two digits per byte, whatever the size of the last read.
	/// </summary>
	void PrintBytes()
	{
		string returnStr = string.Empty;
		for (int i = 0; i < byteBuffer.Length; i++)
		{
			returnStr += byteBuffer[i].ToString("X2");
		}
		Debug.LogError(returnStr);
	}

	void OnWrite(IAsyncResult r)
	{
		try
		{
			outStream.EndWrite(r);
		}
		catch (Exception ex)
		{
			Debug.LogError("OnWrite--->>>" + ex.Message);
		}
	}

	/// <summary>
	/// Goes to the console, not the Unity log.
	/// </summary>
	void LOG(string fmt, params object[] args)
	{
		string info = string.Format(fmt, args);
		Console.WriteLine("===> LOG NET:" + info);
	}

	//读取消息
	void OnReceive(byte[] bytes, int length)
	{
		//将消息写到缓冲区
		memStream.Seek(0, SeekOrigin.End);
		memStream.Write(bytes, 0, length);
		//读取游戏包
		memStream.Seek(0, SeekOrigin.Begin);

		// Suppose a read holds a 10-byte header and 3 of its 5 body bytes. The header is parsed,
		// the state switches to WAIT_BODY and the loop stops, keeping the 3 bytes. When 2 more
		// arrive, the body is read without rereading the header.
		while (true)
		{
			if (_state == State.WAIT_HEAD)
			{
				if (RemainingBytes() < NetBuffer.MessageHead.HeadSize)
				{
					break;
				}
				var head = readerNetBuffer.ReadHeader();
				if (head == null)
				{
					Debug.LogError("Header is null");
					// A bad magic value or length discards all buffered bytes; the state stays
					// WAIT_HEAD, so parsing restarts at the next received byte.
					memStream.SetLength(0);
					return;
				}
				_header = head;
				_state = State.WAIT_BODY;
			}
			else if (_state == State.WAIT_BODY)
			{
				if (RemainingBytes() < _header.Length)
				{
					LOG("Not enough, wait next package");
					break;
				}
				var body = readerNetBuffer.ReadBody();
				if (body == null)
				{
					break;
				}
				var enqueued = false;
				// A 5-byte body starting with 0xA4 and spelling ping or pong is reported as a Ping
				// or Pong event, which Network drops; any other body is a Message.
				if (body.Length == 5 && body[0] == 0xA4)
				{
					if (body[1] == 'p' && body[2] == 'i' && body[3] == 'n' && body[4] == 'g')
					{
						Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Ping, body);
						enqueued = true;
					}
					if (body[1] == 'p' && body[2] == 'o' && body[3] == 'n' && body[4] == 'g')
					{
						Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Pong, body);
						enqueued = true;
					}
				}
				if (!enqueued)
				{
					Network.EnqueueEvent(_conn_server_name, this, SocketEvent.Message, body);
				}
				_header = null;
				_state = State.WAIT_HEAD;
			}
		}
		// The unconsumed tail is moved to the start of a cleared stream, so memStream never holds
		// frames already parsed.
		var rest = reader.ReadBytes((int)RemainingBytes());
		memStream.SetLength(0);
		memStream.Write(rest, 0, rest.Length);
	}

	long RemainingBytes()
	{
		return memStream.Length - memStream.Position;
	}

	/// <summary>
	/// code appears only in the log. With no client, the call just logs and resets the flags and
	/// the parse state.
	/// </summary>
	public void Close(int code = 1000, string reason = "No reason")
	{
		Debug.LogWarningFormat("Closed {0} : {1}/{2}", ToString(), code, reason);
		if (client != null)
		{
			// Cleared first, so the read that the close ends finds no client.
			TcpClient closing = client;
			client = null;
			closing.Close();
		}
		_connected = false;
		_state = State.WAIT_HEAD;
		loggedIn = false;
	}

	public void SendMessage(NetBuffer buffer)
	{
		this.WriteMessage(buffer);
	}

	public void Ping()
	{
		this.WriteRawMessage(PING_BYTE);
	}

	public void Pong()
	{
		this.WriteRawMessage(PONG_BYTE);
	}

	/// <summary>
	/// Wraps the payload in a new frame with a zero timestamp and writes it; with no live
	/// connection, WriteRawMessage logs and drops it.
	/// </summary>
	public void Send(byte[] b)
	{
		NetBuffer buffer = new NetBuffer();
		buffer.WritePacket(b);
		SendMessage(buffer);
	}
}
