// Replacement of the tolua runtime: type tests used by the wraps to pick an overload.
using System;

namespace LuaInterface
{
    public static class TypeChecker
    {
        public static bool CheckTypes<T>(IntPtr L, int pos)
        {
            if (TypeTraits<T>.Check != null) return TypeTraits<T>.Check(L, pos);
            var type = typeof(T);
            switch ((LuaTypes)LuaDLL.lua_type(L, pos))
            {
                case LuaTypes.LUA_TSTRING:
                    return type == typeof(string) || type == typeof(byte[]);
                case LuaTypes.LUA_TNUMBER:
                    return type.IsPrimitive && type != typeof(bool);
                case LuaTypes.LUA_TBOOLEAN:
                    return type == typeof(bool);
                case LuaTypes.LUA_TUSERDATA:
                    return type.IsInstanceOfType(ToLua.ToObject(L, pos));
                default:
                    return false;
            }
        }

        public static bool CheckEnumType(Type type, IntPtr L, int pos)
        {
            var obj = ToLua.ToObject(L, pos);
            return obj != null && obj.GetType() == type;
        }
    }

    /// <summary>
    /// A type's own check, set by its wrap.
    /// </summary>
    public static class TypeTraits<T>
    {
        public static Func<IntPtr, int, bool> Check;
    }

    /// <summary>
    /// A type's own push, set by its wrap.
    /// </summary>
    public static class StackTraits<T>
    {
        public static Action<IntPtr, T> Push;
    }
}
