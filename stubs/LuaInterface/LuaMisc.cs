// Replacement of the tolua runtime: constants, the exception, and the reflection helpers that
// Lua reaches through their wraps (EventObject, LuaConstructor, LuaField).
using System;
using System.Reflection;

namespace LuaInterface
{
    public static class LuaIndexes
    {
        public const int LUA_REGISTRYINDEX = -10000;
        public const int LUA_ENVIRONINDEX = -10001;
        public const int LUA_GLOBALSINDEX = -10002;
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    /// <summary>
    /// Lua 5.1's lua_Debug record.
    /// </summary>
    public struct Lua_Debug
    {
        public int eventcode;
        public IntPtr name;
        public IntPtr namewhat;
        public IntPtr what;
        public IntPtr source;
        public int currentline;
        public int nups;
        public int linedefined;
        public int lastlinedefined;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] short_src;
        public int i_ci;
    }

    /// <summary>
    /// An event of a C# object handed to Lua: obj.event + f or obj.event - f gives it a delegate
    /// of the event's type and the operation.
    /// </summary>
    public class EventObject
    {
        public EventOp op = EventOp.None;
        public Delegate func;
        public Type type;

        public EventObject(Type type) { this.type = type; }
    }

    public class LuaConstructor
    {
        ConstructorInfo m_Method;

        public LuaConstructor(ConstructorInfo method) { m_Method = method; }

        /// <summary>
        /// Builds an object from the Lua arguments after the constructor itself and pushes it.
        /// </summary>
        public int Call(IntPtr L)
        {
            if (m_Method == null) throw new LuaException("the constructor has been destroyed");
            var parameters = m_Method.GetParameters();
            ToLua.CheckArgsCount(L, parameters.Length + 1);
            var args = new object[parameters.Length];
            for (int i = 0; i < args.Length; i++) args[i] = ToLua.CheckObject(L, i + 2, parameters[i].ParameterType);
            ToLua.Push(L, m_Method.Invoke(args));
            return 1;
        }

        public void Destroy() { m_Method = null; }
    }

    /// <summary>
    /// Reads and writes a field: Get(obj) and Set(obj, value) from Lua, without obj for a static
    /// field.
    /// </summary>
    public class LuaField
    {
        readonly FieldInfo m_Field;

        public LuaField(FieldInfo field) { m_Field = field; }

        public int Get(IntPtr L)
        {
            var obj = m_Field.IsStatic ? null : ToLua.CheckObject(L, 2, m_Field.DeclaringType);
            ToLua.Push(L, m_Field.GetValue(obj));
            return 1;
        }

        public int Set(IntPtr L)
        {
            var obj = m_Field.IsStatic ? null : ToLua.CheckObject(L, 2, m_Field.DeclaringType);
            m_Field.SetValue(obj, ToLua.CheckObject(L, m_Field.IsStatic ? 2 : 3, m_Field.FieldType));
            return 0;
        }
    }
}
