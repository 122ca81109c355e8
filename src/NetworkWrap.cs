/// <summary>
/// Makes the static Network API callable from Lua: startup and shutdown, connecting and
/// disconnecting, sending bytes, queueing socket events and switching debug output, plus a
/// no-argument constructor. Each callback first checks the exact argument count, then converts
/// stack values by position and forwards them to Network. None of them pushes a result, and a wrong
/// count, a wrong type or a C# exception all become Lua errors.
/// </summary>
public class NetworkWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(Network), typeof(System.Object), null);
		L.RegFunction("Init", Init);
		L.RegFunction("Shutdown", Shutdown);
		L.RegFunction("Connect", Connect);
		L.RegFunction("Disconnect", Disconnect);
		L.RegFunction("Send", Send);
		L.RegFunction("EnqueueEvent", EnqueueEvent);
		L.RegFunction("EnableDebugInfo", EnableDebugInfo);
		L.RegFunction("New", _CreateNetwork);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateNetwork(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				Network obj = new Network();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Network.New");
			}
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Init(System.IntPtr L)
	{
		try
		{
			// Init and Shutdown accept no arguments, and passing any raises a Lua error.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			Network.Init();
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Shutdown(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			Network.Shutdown();
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Connect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 3);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			// The second argument arrives as a Lua number, and the int cast truncates toward zero,
			// so 8080.7 becomes 8080.
			int arg1 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 2);
			string arg2 = LuaInterface.ToLua.CheckString(L, 3);
			Network.Connect(arg0, arg1, arg2);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Disconnect(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Network.Disconnect(arg0);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Send(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			// The second argument is converted to a byte array before Network.Send is called.
			byte[] arg1 = LuaInterface.ToLua.CheckByteBuffer(L, 2);
			Network.Send(arg0, arg1);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int EnqueueEvent(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			// The second argument must be a SocketClient and the third is checked against
			// SocketEvent. The fourth can be any Lua value, converted by ToVarObject with no type
			// check.
			SocketClient arg1 = (SocketClient)LuaInterface.ToLua.CheckObject<SocketClient>(L, 2);
			SocketEvent arg2 = (SocketEvent)LuaInterface.ToLua.CheckObject(L, 3, typeof(SocketEvent));
			object arg3 = LuaInterface.ToLua.ToVarObject(L, 4);
			Network.EnqueueEvent(arg0, arg1, arg2, arg3);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int EnableDebugInfo(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			// The single argument is read with luaL_checkboolean before it is passed to Network.
			bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 1);
			Network.EnableDebugInfo(arg0);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
