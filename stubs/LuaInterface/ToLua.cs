// Replacement of the tolua runtime: moving C# values onto and off the Lua stack. The Check*
// helpers throw a LuaException, which the wraps and LuaState's adapter turn into a Lua error.
using System;
using UnityEngine;

namespace LuaInterface
{
    public static class ToLua
    {
        /// <summary>
        /// nil for null (and destroyed Unity objects), Lua booleans, numbers and strings, a byte[] as
        /// a Lua string, an array as a table, any other object (enums included) as userdata.
        /// </summary>
        public static void Push(IntPtr L, object obj)
        {
            if (obj == null || (obj is UnityEngine.Object unityObject && unityObject == null)) LuaDLL.lua_pushnil(L);
            else if (obj is bool b) LuaDLL.lua_pushboolean(L, b);
            else if (obj is string s) LuaDLL.lua_pushstring(L, s);
            else if (obj is byte[] bytes) LuaDLL.lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
            else if (obj is LuaFunction function) function.Push(L);
            else if (obj is Array array)
            {
                LuaDLL.lua_createtable(L, array.Length, 0);
                for (int i = 0; i < array.Length; i++)
                {
                    Push(L, array.GetValue(i));
                    LuaDLL.lua_rawseti(L, -2, i + 1);
                }
            }
            else if (!(obj is Enum) && (obj.GetType().IsPrimitive || obj is decimal)) LuaDLL.lua_pushnumber(L, Convert.ToDouble(obj));
            else PushObject(L, obj);
        }

        public static void PushObject(IntPtr L, object obj)
        {
            if (obj == null) LuaDLL.lua_pushnil(L);
            else LuaState.Get(L).PushObject(L, obj);
        }

        public static void PushSealed<T>(IntPtr L, T obj)
        {
            Push(L, obj);
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int c = LuaDLL.lua_gettop(L);
            if (c != count) throw new LuaException(string.Format("no overload for method takes '{0}' arguments", c));
        }

        public static string CheckString(IntPtr L, int pos)
        {
            var type = (LuaTypes)LuaDLL.lua_type(L, pos);
            if (type == LuaTypes.LUA_TSTRING || type == LuaTypes.LUA_TNUMBER) return LuaDLL.tostring(L, pos);
            if (type == LuaTypes.LUA_TNIL) return null;
            throw ArgumentError(L, pos, "string");
        }

        public static string ToString(IntPtr L, int pos)
        {
            var type = (LuaTypes)LuaDLL.lua_type(L, pos);
            return type == LuaTypes.LUA_TSTRING || type == LuaTypes.LUA_TNUMBER ? LuaDLL.tostring(L, pos) : null;
        }

        public static byte[] CheckByteBuffer(IntPtr L, int pos)
        {
            var type = (LuaTypes)LuaDLL.lua_type(L, pos);
            if (type == LuaTypes.LUA_TSTRING) return LuaDLL.tobytes(L, pos);
            if (type == LuaTypes.LUA_TNIL) return null;
            throw ArgumentError(L, pos, "string");
        }

        public static object ToObject(IntPtr L, int pos)
        {
            return LuaState.Get(L).ToObject(L, pos);
        }

        public static object ToVarObject(IntPtr L, int pos)
        {
            switch ((LuaTypes)LuaDLL.lua_type(L, pos))
            {
                case LuaTypes.LUA_TNUMBER:
                    return LuaDLL.lua_tonumber(L, pos);
                case LuaTypes.LUA_TSTRING:
                    return LuaDLL.tostring(L, pos);
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaDLL.lua_toboolean(L, pos) != 0;
                case LuaTypes.LUA_TUSERDATA:
                    return ToObject(L, pos);
                case LuaTypes.LUA_TFUNCTION:
                    var state = LuaState.Get(L);
                    LuaDLL.lua_pushvalue(L, pos);
                    return new LuaFunction(state, LuaState.Ref(L));
                default:
                    return null;
            }
        }

        public static object CheckObject<T>(IntPtr L, int pos)
        {
            return CheckObject(L, pos, typeof(T));
        }

        /// <summary>
        /// A Lua value as the given type: userdata of that type, nil for a reference type, a number
        /// for an enum or a number type, a string, a boolean, or a function for a delegate type.
        /// </summary>
        public static object CheckObject(IntPtr L, int pos, Type type)
        {
            switch ((LuaTypes)LuaDLL.lua_type(L, pos))
            {
                case LuaTypes.LUA_TNIL:
                    if (!type.IsValueType) return null;
                    break;
                case LuaTypes.LUA_TUSERDATA:
                    var obj = ToObject(L, pos);
                    if (type.IsInstanceOfType(obj)) return obj;
                    break;
                case LuaTypes.LUA_TNUMBER:
                    var number = LuaDLL.lua_tonumber(L, pos);
                    if (type.IsEnum) return Enum.ToObject(type, (long)number);
                    if (type == typeof(object)) return number;
                    if (type.IsPrimitive) return Convert.ChangeType(number, type);
                    break;
                case LuaTypes.LUA_TSTRING:
                    if (type.IsAssignableFrom(typeof(string))) return LuaDLL.tostring(L, pos);
                    break;
                case LuaTypes.LUA_TBOOLEAN:
                    if (type.IsAssignableFrom(typeof(bool))) return LuaDLL.lua_toboolean(L, pos) != 0;
                    break;
                case LuaTypes.LUA_TFUNCTION:
                    if (typeof(Delegate).IsAssignableFrom(type)) return CheckDelegate(type, L, pos);
                    break;
            }
            throw ArgumentError(L, pos, type.FullName);
        }

        /// <summary>
        /// A Lua function becomes a delegate of the type through DelegateFactory.
        /// </summary>
        public static Delegate CheckDelegate(Type type, IntPtr L, int pos)
        {
            switch ((LuaTypes)LuaDLL.lua_type(L, pos))
            {
                case LuaTypes.LUA_TNIL:
                    return null;
                case LuaTypes.LUA_TFUNCTION:
                    return DelegateFactory.CreateDelegate(type, (LuaFunction)ToVarObject(L, pos));
                case LuaTypes.LUA_TUSERDATA:
                    if (ToObject(L, pos) is Delegate d && type.IsInstanceOfType(d)) return d;
                    break;
            }
            throw ArgumentError(L, pos, type.FullName);
        }

        public static void Destroy(IntPtr L)
        {
            LuaState.Get(L).Destroy(L, 1);
        }

        public static int op_ToString(IntPtr L)
        {
            var obj = ToObject(L, 1);
            LuaDLL.lua_pushstring(L, obj != null ? obj.ToString() : "null");
            return 1;
        }

        static LuaException ArgumentError(IntPtr L, int pos, string expected)
        {
            var obj = ToObject(L, pos);
            var got = obj != null ? obj.GetType().FullName : LuaDLL.typename(L, pos);
            return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", pos, expected, got));
        }
    }
}
