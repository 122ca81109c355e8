/*
 * Exposes LuaInterface.LuaConstructor to Lua as a class with Call, Destroy and tostring. Each
 * callback checks that argument 1 is a LuaConstructor and passes any exception to
 * LuaDLL.toluaL_exception.
 */
using UnityEngine;
using LuaInterface;
using System;

public class LuaInterface_LuaConstructorWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.LuaConstructor), typeof(System.Object));
		L.RegFunction("Call", Call);
		L.RegFunction("Destroy", Destroy);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Call(IntPtr L)
	{
		try
		{
			LuaInterface.LuaConstructor obj = (LuaInterface.LuaConstructor)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaConstructor));
			// Call reads its arguments straight from the Lua stack, and the number of results it
			// pushed is returned to Lua unchanged.
			int o = obj.Call(L);
			return o;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int Destroy(IntPtr L)
	{
		try
		{
			// Destroy takes exactly one argument, the constructor itself, and returns no values to
			// Lua.
			ToLua.CheckArgsCount(L, 1);
			LuaInterface.LuaConstructor obj = (LuaInterface.LuaConstructor)ToLua.CheckObject(L, 1, typeof(LuaInterface.LuaConstructor));
			obj.Destroy();
			ToLua.Destroy(L);
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
