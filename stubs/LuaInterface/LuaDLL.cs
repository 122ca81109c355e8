// Replacement of the tolua runtime over Debian's native Lua 5.1 (liblua5.1.so.0) and its cjson,
// lpeg and socket modules: the P/Invoke layer. Nothing here raises a Lua error from C#: the throw
// helpers push the message and return ERROR_MARKER, which LuaState's adapter turns into a Lua-side
// error(), so no longjmp ever crosses a C# frame.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public static class LuaDLL
    {
        const string LUA = "liblua5.1.so.0";
        const int RTLD_NOW = 2;
        const int RTLD_GLOBAL = 0x100;

        /// <summary>
        /// Returned by a C# function handed to Lua when it left an error message on the stack.
        /// </summary>
        public const int ERROR_MARKER = -1;

        static readonly IntPtr s_EmptyReg = Marshal.AllocHGlobal(2 * IntPtr.Size);

        /// <summary>
        /// The module libraries are not linked to liblua, so it is loaded once into the global
        /// symbol scope before any of them.
        /// </summary>
        static LuaDLL()
        {
            if (dlopen(LUA, RTLD_NOW | RTLD_GLOBAL) == IntPtr.Zero) throw new DllNotFoundException(LUA);
            Marshal.WriteIntPtr(s_EmptyReg, 0, IntPtr.Zero);
            Marshal.WriteIntPtr(s_EmptyReg, IntPtr.Size, IntPtr.Zero);
        }

        [DllImport("libc")]
        static extern IntPtr dlopen(string file, int mode);

        internal static void Preload() { }

        [DllImport(LUA)] internal static extern IntPtr luaL_newstate();
        [DllImport(LUA)] internal static extern void luaL_openlibs(IntPtr L);
        [DllImport(LUA)] internal static extern void lua_close(IntPtr L);
        [DllImport(LUA)] public static extern int lua_gettop(IntPtr L);
        [DllImport(LUA)] internal static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern void lua_insert(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern int lua_type(IntPtr L, int idx);
        [DllImport(LUA)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern int lua_toboolean(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(LUA)] internal static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern void lua_pushnil(IntPtr L);
        [DllImport(LUA)] internal static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LUA, EntryPoint = "lua_pushinteger")] static extern void lua_pushinteger_native(IntPtr L, IntPtr n);
        [DllImport(LUA)] internal static extern void lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(LUA, EntryPoint = "lua_pushboolean")] static extern void lua_pushboolean_native(IntPtr L, int b);
        [DllImport(LUA)] internal static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(LUA)] internal static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LUA)] internal static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(LUA)] internal static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(LUA)] internal static extern void lua_rawget(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern void lua_rawset(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(LUA)] internal static extern void lua_rawseti(IntPtr L, int idx, int n);
        [DllImport(LUA)] internal static extern IntPtr lua_newuserdata(IntPtr L, UIntPtr size);
        [DllImport(LUA)] internal static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(LUA)] internal static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(LUA)] internal static extern int luaL_loadbuffer(IntPtr L, byte[] buff, UIntPtr size, string name);
        [DllImport(LUA)] internal static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LUA)] internal static extern void luaL_unref(IntPtr L, int t, int r);
        [DllImport(LUA)] static extern void luaL_register(IntPtr L, string libname, IntPtr l);

        [DllImport("liblua5.1-cjson.so.0", EntryPoint = "luaopen_cjson")] static extern int open_cjson(IntPtr L);
        [DllImport("liblua5.1-cjson.so.0", EntryPoint = "luaopen_cjson_safe")] static extern int open_cjson_safe(IntPtr L);
        [DllImport("liblua5.1-lpeg.so.2", EntryPoint = "luaopen_lpeg")] static extern int open_lpeg(IntPtr L);
        [DllImport("liblua5.1-socket.so.2", EntryPoint = "luaopen_socket_core")] static extern int open_socket_core(IntPtr L);
        [DllImport("liblua5.1-mime.so.2", EntryPoint = "luaopen_mime_core")] static extern int open_mime_core(IntPtr L);

        public static int luaopen_cjson(IntPtr L) { return open_cjson(L); }

        public static int luaopen_cjson_safe(IntPtr L) { return open_cjson_safe(L); }

        public static int luaopen_lpeg(IntPtr L) { return open_lpeg(L); }

        public static int luaopen_socket_core(IntPtr L) { return open_socket_core(L); }

        public static int luaopen_mime_core(IntPtr L) { return open_mime_core(L); }

        // No package serves these; they open an empty module table under their name.
        public static int luaopen_pb(IntPtr L) { return OpenEmptyModule(L, "pb"); }

        public static int luaopen_struct(IntPtr L) { return OpenEmptyModule(L, "struct"); }

        public static int luaopen_cmsgpack(IntPtr L) { return OpenEmptyModule(L, "cmsgpack"); }

        public static int luaopen_cmsgpack_safe(IntPtr L) { return OpenEmptyModule(L, "cmsgpack.safe"); }

        static int OpenEmptyModule(IntPtr L, string name)
        {
            luaL_register(L, name, s_EmptyReg);
            return 1;
        }

        public static void lua_pushinteger(IntPtr L, long n) { lua_pushinteger_native(L, new IntPtr(n)); }

        public static void lua_pushboolean(IntPtr L, bool value) { lua_pushboolean_native(L, value ? 1 : 0); }

        public static void lua_pushstring(IntPtr L, string s)
        {
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
        }

        internal static byte[] tobytes(IntPtr L, int idx)
        {
            UIntPtr len;
            var ptr = lua_tolstring(L, idx, out len);
            if (ptr == IntPtr.Zero) return null;
            var bytes = new byte[(int)len];
            Marshal.Copy(ptr, bytes, 0, bytes.Length);
            return bytes;
        }

        internal static string tostring(IntPtr L, int idx)
        {
            var bytes = tobytes(L, idx);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        internal static string typename(IntPtr L, int idx)
        {
            var type = lua_type(L, idx);
            return type == (int)LuaTypes.LUA_TNONE ? "no value" : ((LuaTypes)type).ToString().Substring(5).ToLower();
        }

        /// <summary>
        /// Unlike the Lua C function, which raises a Lua error, a bad argument throws a C#
        /// LuaException here. A numeric string is parsed with the invariant culture, so "1.5" gives
        /// 1.5 and "1,5" throws.
        /// </summary>
        public static double luaL_checknumber(IntPtr L, int idx)
        {
            double value;
            if (lua_type(L, idx) == (int)LuaTypes.LUA_TNUMBER) return lua_tonumber(L, idx);
            if (lua_type(L, idx) == (int)LuaTypes.LUA_TSTRING && double.TryParse(tostring(L, idx), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)) return value;
            throw new LuaException(string.Format("bad argument #{0} (number expected, got {1})", idx, typename(L, idx)));
        }

        /// <summary>
        /// Only a Lua boolean passes, so nil or 0 throw; as in luaL_checknumber, the failure is a
        /// C# LuaException rather than a Lua error raised by tolua.
        /// </summary>
        public static bool luaL_checkboolean(IntPtr L, int idx)
        {
            if (lua_type(L, idx) != (int)LuaTypes.LUA_TBOOLEAN) throw new LuaException(string.Format("bad argument #{0} (boolean expected, got {1})", idx, typename(L, idx)));
            return lua_toboolean(L, idx) != 0;
        }

        /// <summary>
        /// Pushes the message; the caller returns the result, and the adapter raises it in Lua.
        /// </summary>
        public static int luaL_throw(IntPtr L, string message)
        {
            lua_pushstring(L, message);
            return ERROR_MARKER;
        }

        public static int toluaL_exception(IntPtr L, Exception e)
        {
            return luaL_throw(L, e.Message);
        }

        /// <summary>
        /// With no object to work on, the given message (such as an index on nil) is raised.
        /// </summary>
        public static int toluaL_exception(IntPtr L, Exception e, object o, string message)
        {
            return luaL_throw(L, o == null ? message : e.Message);
        }
    }
}
