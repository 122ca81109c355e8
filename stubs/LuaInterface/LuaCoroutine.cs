// Replacement of the tolua runtime: WaitForSeconds for Lua coroutines, resumed by a Unity
// coroutine of the given behaviour.
using System;
using System.Collections;
using UnityEngine;

namespace LuaInterface
{
    public static class LuaCoroutine
    {
        const string Script = @"
local wait = ...
local function resume(co)
    local ok, err = coroutine.resume(co)
    if not ok then error(err, 0) end
end
function WaitForSeconds(seconds)
    local co = coroutine.running()
    if co == nil then error('WaitForSeconds must be called inside a coroutine', 2) end
    wait(seconds, co, resume)
    return coroutine.yield()
end
";

        /// <summary>
        /// Registers the Lua global WaitForSeconds(seconds): called inside a Lua coroutine, it
        /// yields it and resumes it that many seconds later.
        /// </summary>
        public static void Register(LuaState state, MonoBehaviour behaviour)
        {
            LuaCSFunction wait = L =>
            {
                var seconds = (float)LuaDLL.luaL_checknumber(L, 1);
                LuaDLL.lua_pushvalue(L, 2);
                int co = LuaState.Ref(L);
                LuaDLL.lua_pushvalue(L, 3);
                int resume = LuaState.Ref(L);
                behaviour.StartCoroutine(ResumeAfter(state, seconds, co, resume));
                return 0;
            };
            state.RunChunk(Script, "LuaCoroutine.cs", wait);
        }

        static IEnumerator ResumeAfter(LuaState state, float seconds, int co, int resume)
        {
            yield return new WaitForSeconds(seconds);
            if (state.disposed) yield break;
            try
            {
                LuaDLL.lua_rawgeti(state.L, LuaIndexes.LUA_REGISTRYINDEX, resume);
                LuaDLL.lua_rawgeti(state.L, LuaIndexes.LUA_REGISTRYINDEX, co);
                state.Call(1, 0);
            }
            finally
            {
                state.Unref(co);
                state.Unref(resume);
            }
        }
    }
}
