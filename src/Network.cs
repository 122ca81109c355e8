/*
 * Keeps one SocketClient per server name and turns their socket events into EventSystem messages.
 * Socket callbacks call EnqueueEvent on pool threads, and the handlers only queue a closure on
 * GameThreadQueue. The EventSystem.Send calls therefore happen inside GameThreadQueue.Update on
 * the game thread. Connect, Disconnect and Send look sockets up by name.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class Network
{
	private static Dictionary<string, SocketClient> m_SocketMap = new Dictionary<string, SocketClient>();

	public static void Init()
	{
		m_SocketMap = new Dictionary<string, SocketClient>();
	}

	public static void Shutdown()
	{
		foreach (var kv in m_SocketMap)
		{
			var socket = kv.Value;
			socket.Close(1000, "disconnect");
		}
		// After Shutdown the map is null, so Init must run again before Connect or Send.
		m_SocketMap = null;
	}

	public static void Connect(string ip, int port, string serverName)
	{
		// Connecting to a name already in use closes and drops the old socket first, so at most
		// one socket exists per name.
		if (m_SocketMap.ContainsKey(serverName))
		{
			Disconnect(serverName);
			Debug.LogWarningFormat("Socket({0}/{1}:{2}) already exist, auto close", serverName, ip, port);
		}
		var socket = new SocketClient(serverName);
		m_SocketMap.Add(serverName, socket);
		// Init is called before ConnectServer so the receive buffer exists when the first read
		// completes.
		socket.Init();
		socket.ConnectServer(ip, port);
	}

	public static void Disconnect(string serverName)
	{
		SocketClient socket;
		m_SocketMap.TryGetValue(serverName, out socket);
		if (socket != null)
		{
			socket.Close(1000, "disconnect");
			m_SocketMap.Remove(serverName);
		}
	}

	public static void Send(string serverName, byte[] data)
	{
		SocketClient socket;
		m_SocketMap.TryGetValue(serverName, out socket);
		if (socket != null)
			socket.Send(data);
		else
			Debug.LogWarningFormat("Socket({0}) was not exist when send message", serverName);
	}

	/// <summary>
	/// Ping and Pong events fall into default and are dropped here. An Error from a failed connect
	/// carries null data, so the reason passed on is null.
	/// </summary>
	public static void EnqueueEvent(string serverName, SocketClient socket, SocketEvent event_id, object data)
	{
		switch (event_id)
		{
			case SocketEvent.Open:
				OnConnectOpen(serverName, socket);
				break;
			case SocketEvent.Close:
				OnConnectClose(serverName, socket, (string)data);
				break;
			case SocketEvent.Error:
				OnError(serverName, socket, (string)data);
				break;
			case SocketEvent.Message:
				OnMessageArrived(serverName, socket, (byte[])data);
				break;
			default:
				break;
		}
	}

	private static void OnConnectOpen(string serverName, SocketClient socket)
	{
		GameThreadQueue.Dispatch(() =>
		{
			EventSystem.Send("EID_NETWORK_EVENT", serverName, "open");
		});
	}

	private static void OnConnectClose(string serverName, SocketClient socket, string reason)
	{
		GameThreadQueue.Dispatch(() =>
		{
			EventSystem.Send("EID_NETWORK_EVENT", serverName, "close", reason);
		});
	}

	private static void OnError(string serverName, SocketClient socket, string reason)
	{
		GameThreadQueue.Dispatch(() =>
		{
			EventSystem.Send("EID_NETWORK_EVENT", serverName, "error", reason);
		});
	}

	private static void OnMessageArrived(string serverName, SocketClient socket, byte[] data)
	{
		GameThreadQueue.Dispatch(() =>
		{
			// The byte array is passed on without copying; SocketClient reads a new array for each
			// body.
			EventSystem.Send("EID_NETWORK_MESSAGE", serverName, data);
		});
	}

	public static void EnableDebugInfo(bool enabled)
	{
		// Unlike the socket events, this is sent on the calling thread right away.
		EventSystem.Send("EID_NETWORK_DEBUG_ENABLE", enabled);
	}
}
