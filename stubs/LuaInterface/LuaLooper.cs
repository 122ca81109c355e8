// Replacement of the tolua runtime: the component that drives the Lua global Update each frame.
using UnityEngine;

namespace LuaInterface
{
    public class LuaLooper : MonoBehaviour
    {
        public LuaState luaState;

        void Update()
        {
            if (luaState == null) return;
            var update = luaState.GetFunction("Update", false);
            if (update == null) return;
            try
            {
                update.Call(Time.deltaTime);
            }
            finally
            {
                update.Dispose();
            }
        }

        public void Destroy()
        {
            luaState = null;
            Object.Destroy(this);
        }
    }
}
