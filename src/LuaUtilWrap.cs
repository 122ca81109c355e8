/// <summary>
/// Exposes LuaUtil's static GetLuaFiles, Find and SetHotfix, a no-argument constructor and string
/// conversion to Lua through tolua. Register must run on a LuaState before Lua can reach these
/// names. Each callback reads its arguments from the Lua stack by position, calls LuaUtil, and
/// returns how many values it pushed.
/// </summary>
public class LuaUtilWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// Every RegFunction between BeginClass and EndClass goes into the LuaUtil table, which has
		// System.Object as its base, so that call order must be kept.
		L.BeginClass(typeof(LuaUtil), typeof(System.Object), null);
		L.RegFunction("GetLuaFiles", GetLuaFiles);
		L.RegFunction("Find", Find);
		L.RegFunction("SetHotfix", SetHotfix);
		L.RegFunction("New", _CreateLuaUtil);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	/// <summary>
	/// This attribute lets the static method be passed to native Lua as a LuaCSFunction pointer
	/// when code is compiled ahead of time.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateLuaUtil(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// lua_gettop gives the number of arguments Lua passed, and an object is built only
			// when there are none.
			if (count == 0)
			{
				LuaUtil obj = new LuaUtil();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: LuaUtil.New");
			}
		}
		catch(System.Exception e)
		{
			// The caught exception is raised as a Lua error, so the Lua caller sees a normal
			// error.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetLuaFiles(System.IntPtr L)
	{
		try
		{
			// Exactly one string argument is required, and anything else raises a Lua error.
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string[] o = LuaUtil.GetLuaFiles(arg0);
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Find(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// With two arguments, false is passed as the third parameter, so Find(t, "a") behaves
			// like Find(t, "a", false).
			if (count == 2)
			{
				UnityEngine.Transform arg0 = (UnityEngine.Transform)LuaInterface.ToLua.CheckObject<UnityEngine.Transform>(L, 1);
				string arg1 = LuaInterface.ToLua.CheckString(L, 2);
				UnityEngine.Transform o = LuaUtil.Find(arg0, arg1, false);
				LuaInterface.ToLua.Push(L, o);
				return 1;
			}
			else if (count == 3)
			{
				UnityEngine.Transform arg0 = (UnityEngine.Transform)LuaInterface.ToLua.CheckObject<UnityEngine.Transform>(L, 1);
				string arg1 = LuaInterface.ToLua.CheckString(L, 2);
				bool arg2 = LuaInterface.LuaDLL.luaL_checkboolean(L, 3);
				UnityEngine.Transform o = LuaUtil.Find(arg0, arg1, arg2);
				LuaInterface.ToLua.Push(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: LuaUtil.Find");
			}
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int SetHotfix(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string arg1 = LuaInterface.ToLua.CheckString(L, 2);
			LuaUtil.SetHotfix(arg0, arg1);
			// Nothing is pushed, so Lua gets no return values.
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
