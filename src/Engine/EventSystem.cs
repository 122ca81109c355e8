/*
 * Holds one Lua callback that Send forwards its arguments to; SetLuaFunction replaces it and
 * disposes the old one, and Shutdown disposes and clears it.
 */
using LuaInterface;
using Object = UnityEngine.Object;

namespace Engine
{
    public class EventSystem
    {
        private static LuaFunction m_LuaCallback;

        public static void Init()
        {
        }

        public static void Shutdown()
        {
            if (m_LuaCallback != null)
            {
                m_LuaCallback.Dispose();
            }
            m_LuaCallback = null;
        }

        //回调函数
        public static void Send(params object[] cookie)
        {
            if (m_LuaCallback != null)
                m_LuaCallback.LazyCall(cookie);
        }

        //回调函数
        public static void SetLuaFunction(LuaFunction func)
        {
            // Setting the same function again keeps it alive; passing null disposes the current
            // callback and leaves Send doing nothing.
            if (m_LuaCallback != null && m_LuaCallback != func)
                m_LuaCallback.Dispose();
            m_LuaCallback = func;
        }
    }
}
