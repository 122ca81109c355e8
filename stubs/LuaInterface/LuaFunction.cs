// Replacement of the tolua runtime: a reference to a Lua function, called in protected mode.
using System;

namespace LuaInterface
{
    public class LuaFunction : IDisposable
    {
        readonly LuaState m_State;
        int m_Reference;

        internal LuaFunction(LuaState state, int reference)
        {
            m_State = state;
            m_Reference = reference;
        }

        /// <summary>
        /// Calls the function with the arguments pushed as ToLua.Push does; a Lua error comes back
        /// as a LuaException.
        /// </summary>
        public void Call(params object[] args)
        {
            if (m_Reference == 0 || m_State.disposed) throw new LuaException("the Lua function has been disposed");
            var L = m_State.L;
            int top = LuaDLL.lua_gettop(L);
            Push(L);
            foreach (var arg in args) ToLua.Push(L, arg);
            try
            {
                m_State.Call(args.Length, 0);
            }
            finally
            {
                LuaDLL.lua_settop(L, top);
            }
        }

        public void LazyCall(params object[] args)
        {
            Call(args);
        }

        internal void Push(IntPtr L)
        {
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_Reference);
        }

        public void Dispose()
        {
            if (m_Reference != 0) m_State.Unref(m_Reference);
            m_Reference = 0;
        }
    }
}
