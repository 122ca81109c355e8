/// <summary>
/// Exposes the static and instance members of Engine.CameraManager to Lua through ToLua callbacks.
/// Register builds the Lua class table, and each callback reads its arguments from the Lua stack,
/// calls the matching CameraManager member and returns how many results it pushed back. Overloads
/// are chosen by counting the stack slots. Any managed exception is caught and handed to
/// toluaL_exception, so it never crosses into the native Lua runtime. Static members read arguments
/// from index 1, while the instance method SetCameraNoise expects the object itself at index 1.
/// </summary>
public class Engine_CameraManagerWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// The registrations must sit between BeginClass and EndClass, since they fill the class
		// table that EndClass closes.
		L.BeginClass(typeof(Engine.CameraManager), typeof(System.Object));
		L.RegFunction("Init", new LuaInterface.LuaCSFunction(Init));
		L.RegFunction("RegisterVirtualCamera", new LuaInterface.LuaCSFunction(RegisterVirtualCamera));
		L.RegFunction("UnRegisterVirtualCamera", new LuaInterface.LuaCSFunction(UnRegisterVirtualCamera));
		L.RegFunction("GetVirtualCamera", new LuaInterface.LuaCSFunction(GetVirtualCamera));
		L.RegFunction("SwitchToCamera", new LuaInterface.LuaCSFunction(SwitchToCamera));
		L.RegFunction("SetCameraNoise", new LuaInterface.LuaCSFunction(SetCameraNoise));
		// Lua constructs the object as CameraManager.New(), which maps to the C# constructor
		// wrapper.
		L.RegFunction("New", new LuaInterface.LuaCSFunction(_CreateEngine_CameraManager));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		// Passing null as the setter makes these four properties read-only from Lua.
		L.RegVar("MainCamera", new LuaInterface.LuaCSFunction(get_MainCamera), null);
		L.RegVar("UICamera", new LuaInterface.LuaCSFunction(get_UICamera), null);
		L.RegVar("DefaultVirtualCamera", new LuaInterface.LuaCSFunction(get_DefaultVirtualCamera), null);
		L.RegVar("ActiveVirtualCamera", new LuaInterface.LuaCSFunction(get_ActiveVirtualCamera), null);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateEngine_CameraManager(System.IntPtr L)
	{
		try
		{
			// lua_gettop gives the number of arguments on the stack.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Only the parameterless constructor is bound, so any argument count other than zero
			// falls through to the throw below.
			if (count == 0)
			{
				Engine.CameraManager obj = new Engine.CameraManager();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}

		// Reached whenever no overload matched the argument count, so Lua receives a descriptive
		// error instead of a silent no-op.
		return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Engine.CameraManager.New");
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int Init(System.IntPtr L)
	{
		try
		{
			// CheckArgsCount demands exactly this many arguments. Init takes none because it is
			// called statically, with no self on the stack.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			Engine.CameraManager.Init();
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int RegisterVirtualCamera(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			// The name is checked before the virtual camera, so a wrong type in either slot raises
			// a Lua error before CameraManager is touched.
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Cinemachine.CinemachineVirtualCamera arg1 = (Cinemachine.CinemachineVirtualCamera)LuaInterface.ToLua.CheckObject<Cinemachine.CinemachineVirtualCamera>(L, 2);
			Engine.CameraManager.RegisterVirtualCamera(arg0, arg1);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int UnRegisterVirtualCamera(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Engine.CameraManager.UnRegisterVirtualCamera(arg0);
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int GetVirtualCamera(System.IntPtr L)
	{
		try
		{
			// The lookup takes exactly one argument, the camera name.
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Cinemachine.CinemachineVirtualCamera o = Engine.CameraManager.GetVirtualCamera(arg0);
			// Whatever GetVirtualCamera returns is pushed, and the single pushed value is reported
			// by returning 1.
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int SwitchToCamera(System.IntPtr L)
	{
		try
		{
			// The overload is chosen purely by argument count: 1 means name only, 2 adds a blend
			// style and 3 adds a number.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 1)
			{
				string arg0 = LuaInterface.ToLua.CheckString(L, 1);
				Engine.CameraManager.SwitchToCamera(arg0);
				return 0;
			}
			else if (count == 2)
			{
				string arg0 = LuaInterface.ToLua.CheckString(L, 1);
				// The blend style must arrive as the boxed enum object. CheckObject validates its
				// type before the cast.
				Cinemachine.CinemachineBlendDefinition.Style arg1 = (Cinemachine.CinemachineBlendDefinition.Style)LuaInterface.ToLua.CheckObject(L, 2, typeof(Cinemachine.CinemachineBlendDefinition.Style));
				Engine.CameraManager.SwitchToCamera(arg0, arg1);
				return 0;
			}
			else if (count == 3)
			{
				string arg0 = LuaInterface.ToLua.CheckString(L, 1);
				Cinemachine.CinemachineBlendDefinition.Style arg1 = (Cinemachine.CinemachineBlendDefinition.Style)LuaInterface.ToLua.CheckObject(L, 2, typeof(Cinemachine.CinemachineBlendDefinition.Style));
				// luaL_checknumber yields a double, which is narrowed to float for the C#
				// overload.
				float arg2 = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
                Engine.CameraManager.SwitchToCamera(arg0, arg1, arg2);
                return 0;
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}

		return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Engine.CameraManager.SwitchToCamera");
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int SetCameraNoise(System.IntPtr L)
	{
		try
		{
			// SetCameraNoise is an instance method, so the count includes the CameraManager at
			// index 1. A Lua call obj:SetCameraNoise("cam", true, "profile") arrives with count 4
			// and uses the three-argument overload.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 3)
			{
				// The receiver is validated first, so a call made with a dot instead of a colon
				// fails here with a type error.
				Engine.CameraManager obj = (Engine.CameraManager)LuaInterface.ToLua.CheckObject<Engine.CameraManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				bool arg1 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
				obj.SetCameraNoise(arg0, arg1);
				return 0;
			}
			else if (count == 4)
			{
				Engine.CameraManager obj = (Engine.CameraManager)LuaInterface.ToLua.CheckObject<Engine.CameraManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				bool arg1 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
				string arg2 = LuaInterface.ToLua.CheckString(L, 4);
				obj.SetCameraNoise(arg0, arg1, arg2);
				return 0;
			}
			else if (count == 5)
			{
				Engine.CameraManager obj = (Engine.CameraManager)LuaInterface.ToLua.CheckObject<Engine.CameraManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				bool arg1 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
				string arg2 = LuaInterface.ToLua.CheckString(L, 4);
                // The numeric argument is read with luaL_checknumber and narrowed to float.
                float arg3 = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 5);
				obj.SetCameraNoise(arg0, arg1, arg2, arg3);
				return 0;
			}
			else if (count == 6)
			{
				Engine.CameraManager obj = (Engine.CameraManager)LuaInterface.ToLua.CheckObject<Engine.CameraManager>(L, 1);
				string arg0 = LuaInterface.ToLua.CheckString(L, 2);
				bool arg1 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
				string arg2 = LuaInterface.ToLua.CheckString(L, 4);
                float arg3 = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 5);
                // With six slots, both trailing numbers are converted to float in stack order,
                // slot 5 then slot 6.
                float arg4 = (float)LuaInterface.LuaDLL.luaL_checknumber(L, 6);
				obj.SetCameraNoise(arg0, arg1, arg2, arg3, arg4);
				return 0;
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}

		// Counts outside 3 to 6 come here, as does a call with no receiver, which shifts every
		// argument down by one.
		return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Engine.CameraManager.SetCameraNoise");
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_MainCamera(System.IntPtr L)
	{
		try
		{
			// The main camera is pushed with PushSealed, while the virtual-camera getters below
			// use Push.
			LuaInterface.ToLua.PushSealed(L, Engine.CameraManager.MainCamera);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_UICamera(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.PushSealed(L, Engine.CameraManager.UICamera);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_DefaultVirtualCamera(System.IntPtr L)
	{
		try
		{
			// Each getter pushes exactly one value and returns 1. Lua reaches these through the
			// read-only properties registered above.
			LuaInterface.ToLua.Push(L, Engine.CameraManager.DefaultVirtualCamera);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
	static int get_ActiveVirtualCamera(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.Push(L, Engine.CameraManager.ActiveVirtualCamera);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
