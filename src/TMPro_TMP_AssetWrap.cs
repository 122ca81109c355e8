using System;
using LuaInterface;

public class TMPro_TMP_AssetWrap
{
	/// <summary>
	/// Declares TMP_Asset to Lua with ScriptableObject as its base, so names that are not
	/// registered here are looked up on the base class; everything registered must come between
	/// BeginClass and EndClass.
	/// </summary>
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(TMPro.TMP_Asset), typeof(UnityEngine.ScriptableObject));
		L.RegFunction("__eq", new LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaCSFunction(ToLua.op_ToString));
		L.RegVar("hashCode", new LuaCSFunction(get_hashCode), new LuaCSFunction(set_hashCode));
		L.RegVar("material", new LuaCSFunction(get_material), new LuaCSFunction(set_material));
		L.RegVar("materialHashCode", new LuaCSFunction(get_materialHashCode), new LuaCSFunction(set_materialHashCode));
		// The setter is null, so Lua can read instanceID but cannot assign it.
		L.RegVar("instanceID", new LuaCSFunction(get_instanceID), null);
		L.EndClass();
	}

	/// <summary>
	/// Lua's __eq handler, called with the two compared values at stack slots 1 and 2.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int op_Equality(IntPtr L)
	{
		try
		{
			ToLua.CheckArgsCount(L, 2);
			// Both sides are cast to UnityEngine.Object, so the comparison uses Unity's overloaded
			// == rather than plain reference equality.
			UnityEngine.Object obj = (UnityEngine.Object)ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)ToLua.ToObject(L, 2);
			bool b = obj == obj2;
			LuaDLL.lua_pushboolean(L, b);
			// The return value is the count of results pushed onto the Lua stack; the getters also
			// return 1, and the setters return 0.
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_hashCode(IntPtr L)
	{
		// obj is declared before the try, so the catch can pass whatever was read (possibly null)
		// to toluaL_exception along with the nil-index message.
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			int hashCode = obj2.hashCode;
			LuaDLL.lua_pushinteger(L, hashCode);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index hashCode on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_material(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			UnityEngine.Material material = obj2.material;
			ToLua.Push(L, material);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index material on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_materialHashCode(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			int materialHashCode = obj2.materialHashCode;
			LuaDLL.lua_pushinteger(L, materialHashCode);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index materialHashCode on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int get_instanceID(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			int instanceID = obj2.instanceID;
			LuaDLL.lua_pushinteger(L, instanceID);
			return 1;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index instanceID on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_hashCode(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			// luaL_checknumber raises a Lua error when slot 2 is not a number; the cast to int
			// then truncates toward zero, so 3.9 becomes 3 and -2.5 becomes -2.
			int num = (int)LuaDLL.luaL_checknumber(L, 2);
			obj2.hashCode = num;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index hashCode on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_material(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			// CheckObject checks that slot 2 holds a Material before it is assigned.
			UnityEngine.Material material = (UnityEngine.Material)ToLua.CheckObject<UnityEngine.Material>(L, 2);
			obj2.material = material;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index material on a nil value");
		}
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	static int set_materialHashCode(IntPtr L)
	{
		object obj = null;

		try
		{
			obj = ToLua.ToObject(L, 1);
			TMPro.TMP_Asset obj2 = (TMPro.TMP_Asset)obj;
			// Uses the same number check and truncation as set_hashCode, so 7.8 is stored as 7.
			int num = (int)LuaDLL.luaL_checknumber(L, 2);
			obj2.materialHashCode = num;
			return 0;
		}
		catch (Exception e)
		{
			return LuaDLL.toluaL_exception(L, e, obj, "attempt to index materialHashCode on a nil value");
		}
	}
}
