/*
 * Lets Lua add or remove C# event handlers with + and -. The __add and __sub metamethods take an
 * EventObject and a Lua function, turn the function into a delegate of the event's own type,
 * record which operation was asked for, and push the same object back. Exceptions are passed to
 * LuaDLL.toluaL_exception.
 */
using UnityEngine;
using LuaInterface;
using System;

public class LuaInterface_EventObjectWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.EventObject), typeof(System.Object));
		L.RegFunction("__add", op_Addition);
		L.RegFunction("__sub", op_Subtraction);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Subtraction(IntPtr L)
	{
		try
		{
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			// The object is changed in place rather than copied, so func and op hold only the
			// latest + or - applied to it.
			obj.func = ToLua.CheckDelegate(obj.type, L, 2);
			obj.op = LuaInterface.EventOp.Sub;
			ToLua.Push(L, obj);
			// Returning 1 tells Lua that one value, the EventObject, was pushed.
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Addition(IntPtr L)
	{
		try
		{
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			obj.func = ToLua.CheckDelegate(obj.type, L, 2);
			obj.op = LuaInterface.EventOp.Add;
			ToLua.Push(L, obj);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
