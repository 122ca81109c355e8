/// <summary>
/// Registers Md5 for Lua with a no-argument constructor and an Encode function that takes either a
/// byte buffer or a string and returns the string from Md5.Encode. Failures raise Lua errors.
/// </summary>
public class Md5Wrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(Md5), typeof(System.Object), null);
		L.RegFunction("Encode", Encode);
		L.RegFunction("New", _CreateMd5);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateMd5(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				Md5 obj = new Md5();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: Md5.New");
			}
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Encode(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// The byte-buffer check runs first, so a value that passes both checks goes to the
			// byte[] overload. Any other type or argument count raises an error.
			if (count == 1 && LuaInterface.TypeChecker.CheckTypes<System.Byte[]>(L, 1))
			{
				System.Byte[] arg0 = LuaInterface.ToLua.CheckByteBuffer(L, 1);
				string o = Md5.Encode(arg0);
				LuaInterface.LuaDLL.lua_pushstring(L, o);
				return 1;
			}
			else if (count == 1 && LuaInterface.TypeChecker.CheckTypes<System.String>(L, 1))
			{
				// A plain ToString is enough here because the type was already checked.
				string arg0 = LuaInterface.ToLua.ToString(L, 1);
				string o = Md5.Encode(arg0);
				LuaInterface.LuaDLL.lua_pushstring(L, o);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Md5.Encode");
			}
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
