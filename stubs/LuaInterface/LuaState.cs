// Replacement of the tolua runtime over Debian's native Lua 5.1: the Lua state, class and module
// registration, and the objects handed to Lua as userdata.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        /// <summary>
        /// wrap(raw) makes a C# function callable from Lua: a result starting with ERR becomes
        /// error(message). class(M) makes M the metatable of a C# type: fields come from M, then
        /// from the getters in M[".get"], then from M[".base"]; assignments go to M[".set"].
        /// print goes to Debug.Log.
        /// </summary>
        const string Helpers = @"
local log, ERR = ...
local rawequal, rawget, select, error, tostring = rawequal, rawget, select, error, tostring
local function check(...)
    if rawequal((...), ERR) then error((select(2, ...)), 0) end
    return ...
end
local function wrap(raw)
    return function(...) return check(raw(...)) end
end
local function lookup(M, k)
    repeat
        local v = rawget(M, k)
        if v ~= nil then return v end
        local get = rawget(M, '.get')
        get = get and get[k]
        if get then return nil, get end
        M = rawget(M, '.base')
    until M == nil
end
local function assign(M, k)
    repeat
        local set = rawget(M, '.set')
        set = set and set[k]
        if set then return set end
        local get = rawget(M, '.get')
        if get and get[k] then error(""property '"" .. tostring(k) .. ""' is read-only"", 3) end
        M = rawget(M, '.base')
    until M == nil
    error(""field or property '"" .. tostring(k) .. ""' does not exist"", 3)
end
local function class(M)
    M.__index = function(o, k)
        local v, get = lookup(M, k)
        if get then return get(o) end
        return v
    end
    M.__newindex = function(o, k, v) assign(M, k)(o, v) end
    setmetatable(M, { __index = M.__index, __newindex = M.__newindex })
end
local write = wrap(log)
print = function(...)
    local t = {}
    for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end
    write(table.concat(t, '\t'))
end
return wrap, class, setmetatable({}, { __mode = 'v' })
";

        const string Loader = @"
local read = ...
table.insert(package.loaders, 2, function(name)
    local file = name:gsub('%.', '/') .. '.lua'
    local code = read(file)
    if code == nil then return ""\n\tno file '"" .. file .. ""' in LuaFileUtils"" end
    return assert(loadstring(code, '@' .. file))
end)
";

        static readonly Dictionary<int, LuaState> s_States = new Dictionary<int, LuaState>();
        static readonly Dictionary<IntPtr, LuaState> s_ByPointer = new Dictionary<IntPtr, LuaState>();
        static int s_NextId;

        readonly int m_Id;
        readonly Dictionary<Type, int> m_Metas = new Dictionary<Type, int>();
        readonly List<KeyValuePair<Type, Type>> m_Bases = new List<KeyValuePair<Type, Type>>();
        readonly List<LuaCSFunction> m_Functions = new List<LuaCSFunction>();
        readonly ObjectTranslator m_Translator = new ObjectTranslator();
        readonly int m_ErrRef;
        readonly int m_WrapRef;
        readonly int m_ClassRef;
        readonly int m_UboxRef;
        readonly int m_GcRef;
        bool m_Closing;

        public IntPtr L { get; private set; }

        public LuaState()
        {
            LuaDLL.Preload();
            L = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(L);
            m_Id = ++s_NextId;
            s_States[m_Id] = this;
            LuaDLL.lua_pushnumber(L, m_Id);
            LuaDLL.lua_setfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.state");

            LuaDLL.lua_createtable(L, 0, 0);
            m_ErrRef = Ref();
            Load(Helpers, "tolua.lua");
            LuaDLL.lua_pushcclosure(L, Marshal.GetFunctionPointerForDelegate(Adapt(Print)), 0);
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_ErrRef);
            Call(2, 3);
            m_UboxRef = Ref();
            m_ClassRef = Ref();
            m_WrapRef = Ref();
            PushFunction(Collect);
            m_GcRef = Ref();
            CreateMeta(typeof(object));
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_Metas[typeof(object)]);
            RegFunction("__tostring", ToLua.op_ToString);
            LuaDLL.lua_settop(L, -2);
        }

        internal static LuaState Get(IntPtr L)
        {
            LuaState state;
            if (s_ByPointer.TryGetValue(L, out state)) return state;
            LuaDLL.lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua.state");
            s_States.TryGetValue((int)LuaDLL.lua_tonumber(L, -1), out state);
            LuaDLL.lua_settop(L, -2);
            if (state != null) s_ByPointer[L] = state;
            return state;
        }

        internal bool disposed { get { return L == IntPtr.Zero; } }

        public void AddSearchPath(string fullPath)
        {
            // Unlike tolua, which throws a LuaException when the path is not rooted, this stub
            // passes any path straight to LuaFileUtils unchecked.
            LuaFileUtils.Instance.AddSearchPath(fullPath);
        }

        /// <summary>
        /// Calls the opener and leaves its result on the stack.
        /// </summary>
        public void OpenLibs(LuaCSFunction open)
        {
            PushFunction(open);
            Call(0, 1);
        }

        public void LuaSetTop(int newTop) { LuaDLL.lua_settop(L, newTop); }

        public void LuaGetField(int index, string key) { LuaDLL.lua_getfield(L, index, key); }

        public void LuaSetField(int index, string key) { LuaDLL.lua_setfield(L, index, key); }

        /// <summary>
        /// Lets require find Lua files through LuaFileUtils.
        /// </summary>
        public void Start()
        {
            Debug.Log("LuaState start");
            RunChunk(Loader, "LuaState.Start", ReadFile);
        }

        public void DoFile(string fileName)
        {
            var bytes = LuaFileUtils.Instance.ReadFile(fileName);
            if (bytes == null) throw new LuaException(string.Format("cannot open {0}: No such file or directory", fileName));
            Execute(bytes, "@" + fileName);
        }

        public void DoString(string chunk, string chunkName = "LuaState.cs")
        {
            Execute(Encoding.UTF8.GetBytes(chunk), chunkName);
        }

        /// <summary>
        /// The global function at a name such as "a" or "a.b"; null when there is none.
        /// </summary>
        public LuaFunction GetFunction(string name, bool logMiss = true)
        {
            int top = LuaDLL.lua_gettop(L);
            LuaDLL.lua_pushvalue(L, LuaIndexes.LUA_GLOBALSINDEX);
            foreach (var part in name.Split('.'))
            {
                if (LuaDLL.lua_type(L, -1) != (int)LuaTypes.LUA_TTABLE) break;
                LuaDLL.lua_pushstring(L, part);
                LuaDLL.lua_rawget(L, -2);
            }
            LuaFunction function = null;
            // Unlike tolua, which keeps one LuaFunction per name and hands the cached object back
            // with its reference count raised, this stub takes a new registry reference on each
            // call, so each returned LuaFunction must be disposed on its own.
            if (LuaDLL.lua_type(L, -1) == (int)LuaTypes.LUA_TFUNCTION) function = new LuaFunction(this, Ref());
            LuaDLL.lua_settop(L, top);
            if (function == null && logMiss) Debug.LogWarningFormat("Lua function {0} not exists", name);
            return function;
        }

        public void Call(string name, bool logMiss)
        {
            var function = GetFunction(name, logMiss);
            if (function == null) return;
            try
            {
                function.Call();
            }
            finally
            {
                function.Dispose();
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            m_Closing = true;
            LuaDLL.lua_close(L);
            s_States.Remove(m_Id);
            foreach (var pair in new List<KeyValuePair<IntPtr, LuaState>>(s_ByPointer))
            {
                if (pair.Value == this) s_ByPointer.Remove(pair.Key);
            }
            L = IntPtr.Zero;
            m_Translator.Clear();
        }

        public void BeginModule(string name)
        {
            if (name == null)
            {
                LuaDLL.lua_pushvalue(L, LuaIndexes.LUA_GLOBALSINDEX);
                return;
            }
            PushSubTable(name);
        }

        /// <summary>
        /// Pushes the table at name in the table on top, creating it when missing.
        /// </summary>
        void PushSubTable(string name)
        {
            LuaDLL.lua_pushstring(L, name);
            LuaDLL.lua_rawget(L, -2);
            if (LuaDLL.lua_type(L, -1) == (int)LuaTypes.LUA_TTABLE) return;
            LuaDLL.lua_settop(L, -2);
            LuaDLL.lua_createtable(L, 0, 0);
            LuaDLL.lua_pushstring(L, name);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_rawset(L, -4);
        }

        public void EndModule() { LuaDLL.lua_settop(L, -2); }

        /// <summary>
        /// Puts the class table (the metatable of the type's objects) into the current module.
        /// </summary>
        public void BeginClass(Type type, Type baseType, string name = null)
        {
            CreateMeta(type);
            if (baseType != null) m_Bases.Add(new KeyValuePair<Type, Type>(type, baseType));
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_Metas[type]);
            LuaDLL.lua_pushstring(L, name ?? type.Name);
            LuaDLL.lua_pushvalue(L, -2);
            LuaDLL.lua_rawset(L, -4);
        }

        public void EndClass()
        {
            for (int i = m_Bases.Count - 1; i >= 0; i--)
            {
                int baseMeta = 0;
                for (var t = m_Bases[i].Value; t != null && t != typeof(object) && baseMeta == 0; t = t.BaseType) m_Metas.TryGetValue(t, out baseMeta);
                if (baseMeta == 0) continue;
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_Metas[m_Bases[i].Key]);
                LuaDLL.lua_pushstring(L, ".base");
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, baseMeta);
                LuaDLL.lua_rawset(L, -3);
                LuaDLL.lua_settop(L, -2);
                m_Bases.RemoveAt(i);
            }
            LuaDLL.lua_settop(L, -2);
        }

        public void BeginEnum(Type type)
        {
            BeginClass(type, null);
            RegFunction("__tostring", ToLua.op_ToString);
        }

        public void EndEnum() { EndClass(); }

        /// <summary>
        /// RegFunction between these fills package.preload.
        /// </summary>
        public void BeginPreLoad()
        {
            LuaDLL.lua_pushstring(L, "package");
            LuaDLL.lua_rawget(L, LuaIndexes.LUA_GLOBALSINDEX);
            LuaDLL.lua_pushstring(L, "preload");
            LuaDLL.lua_rawget(L, -2);
            LuaDLL.lua_insert(L, -2);
            LuaDLL.lua_settop(L, -2);
        }

        public void EndPreLoad() { LuaDLL.lua_settop(L, -2); }

        public void RegFunction(string name, LuaCSFunction func)
        {
            LuaDLL.lua_pushstring(L, name);
            PushFunction(func);
            LuaDLL.lua_rawset(L, -3);
        }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            if (get != null) RegAccessor(".get", name, get);
            if (set != null) RegAccessor(".set", name, set);
        }

        void RegAccessor(string table, string name, LuaCSFunction func)
        {
            PushSubTable(table);
            RegFunction(name, func);
            LuaDLL.lua_settop(L, -2);
        }

        void CreateMeta(Type type)
        {
            if (m_Metas.ContainsKey(type)) return;
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_ClassRef);
            LuaDLL.lua_createtable(L, 0, 0);
            LuaDLL.lua_pushstring(L, ".ud");
            LuaDLL.lua_pushboolean(L, true);
            LuaDLL.lua_rawset(L, -3);
            LuaDLL.lua_pushstring(L, "__gc");
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_GcRef);
            LuaDLL.lua_rawset(L, -3);
            LuaDLL.lua_pushvalue(L, -1);
            m_Metas[type] = Ref();
            Call(1, 0);
        }

        /// <summary>
        /// Every C# function reaches Lua through this adapter and wrap: an exception or an error
        /// marker becomes (ERR, message), which wrap raises as a Lua error.
        /// </summary>
        LuaCSFunction Adapt(LuaCSFunction func)
        {
            LuaCSFunction adapter = L =>
            {
                int results;
                try
                {
                    results = func(L);
                }
                catch (Exception e)
                {
                    results = LuaDLL.toluaL_exception(L, e);
                }
                if (results != LuaDLL.ERROR_MARKER) return results;
                LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_ErrRef);
                LuaDLL.lua_insert(L, -2);
                return 2;
            };
            m_Functions.Add(adapter);
            return adapter;
        }

        internal void PushFunction(LuaCSFunction func)
        {
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_WrapRef);
            LuaDLL.lua_pushcclosure(L, Marshal.GetFunctionPointerForDelegate(Adapt(func)), 0);
            Call(1, 1);
        }

        /// <summary>
        /// Runs Lua code that receives the given C# functions as its arguments.
        /// </summary>
        internal void RunChunk(string code, string chunkName, params LuaCSFunction[] functions)
        {
            Load(code, chunkName);
            foreach (var function in functions) PushFunction(function);
            Call(functions.Length, 0);
        }

        void Load(string code, string chunkName)
        {
            var bytes = Encoding.UTF8.GetBytes(code);
            if (LuaDLL.luaL_loadbuffer(L, bytes, (UIntPtr)bytes.Length, chunkName) != 0) throw PopError();
        }

        void Execute(byte[] bytes, string chunkName)
        {
            int top = LuaDLL.lua_gettop(L);
            if (LuaDLL.luaL_loadbuffer(L, bytes, (UIntPtr)bytes.Length, chunkName) != 0 || LuaDLL.lua_pcall(L, 0, 0, 0) != 0)
            {
                var error = PopError();
                LuaDLL.lua_settop(L, top);
                throw error;
            }
            LuaDLL.lua_settop(L, top);
        }

        /// <summary>
        /// Calls the function below its arguments in protected mode; a Lua error is thrown as a
        /// LuaException with Lua's message.
        /// </summary>
        internal void Call(int args, int results)
        {
            if (LuaDLL.lua_pcall(L, args, results, 0) != 0) throw PopError();
        }

        LuaException PopError()
        {
            var message = LuaDLL.tostring(L, -1) ?? LuaDLL.typename(L, -1);
            LuaDLL.lua_settop(L, -2);
            return new LuaException(message);
        }

        int Ref() { return Ref(L); }

        /// <summary>
        /// Pops the value on top of L (the state or one of its coroutines) into the registry.
        /// </summary>
        internal static int Ref(IntPtr L) { return LuaDLL.luaL_ref(L, LuaIndexes.LUA_REGISTRYINDEX); }

        internal void Unref(int reference)
        {
            if (!disposed) LuaDLL.luaL_unref(L, LuaIndexes.LUA_REGISTRYINDEX, reference);
        }

        /// <summary>
        /// The same object always gets the same userdata while that is alive.
        /// </summary>
        internal void PushObject(IntPtr L, object obj)
        {
            int index;
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_UboxRef);
            if (m_Translator.TryGetIndex(obj, out index))
            {
                LuaDLL.lua_rawgeti(L, -1, index);
                if (LuaDLL.lua_type(L, -1) == (int)LuaTypes.LUA_TUSERDATA)
                {
                    LuaDLL.lua_insert(L, -2);
                    LuaDLL.lua_settop(L, -2);
                    return;
                }
                LuaDLL.lua_settop(L, -2);
            }
            else
            {
                index = m_Translator.Add(obj);
            }
            Marshal.WriteInt32(LuaDLL.lua_newuserdata(L, (UIntPtr)4), index);
            int meta = 0;
            for (var t = obj.GetType(); meta == 0; t = t.BaseType ?? typeof(object)) m_Metas.TryGetValue(t, out meta);
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, meta);
            LuaDLL.lua_setmetatable(L, -2);
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_rawseti(L, -3, index);
            LuaDLL.lua_insert(L, -2);
            LuaDLL.lua_settop(L, -2);
        }

        /// <summary>
        /// The object behind a userdata made by PushObject, else null.
        /// </summary>
        internal object ToObject(IntPtr L, int pos)
        {
            if (LuaDLL.lua_type(L, pos) != (int)LuaTypes.LUA_TUSERDATA || LuaDLL.lua_getmetatable(L, pos) == 0) return null;
            LuaDLL.lua_pushstring(L, ".ud");
            LuaDLL.lua_rawget(L, -2);
            bool ours = LuaDLL.lua_toboolean(L, -1) != 0;
            LuaDLL.lua_settop(L, -3);
            return ours ? m_Translator.Get(Marshal.ReadInt32(LuaDLL.lua_touserdata(L, pos))) : null;
        }

        /// <summary>
        /// Forgets the object behind the userdata at pos; the userdata then stands for nothing.
        /// </summary>
        internal void Destroy(IntPtr L, int pos)
        {
            var ud = LuaDLL.lua_touserdata(L, pos);
            int index = Marshal.ReadInt32(ud);
            m_Translator.Remove(index);
            Marshal.WriteInt32(ud, -1);
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_UboxRef);
            LuaDLL.lua_pushnil(L);
            LuaDLL.lua_rawseti(L, -2, index);
            LuaDLL.lua_settop(L, -2);
        }

        /// <summary>
        /// __gc of the userdata: the object is forgotten unless a newer userdata stands for it.
        /// </summary>
        int Collect(IntPtr L)
        {
            int index = Marshal.ReadInt32(LuaDLL.lua_touserdata(L, 1));
            if (m_Closing || index < 0) return 0;
            LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, m_UboxRef);
            LuaDLL.lua_rawgeti(L, -1, index);
            if (LuaDLL.lua_type(L, -1) == (int)LuaTypes.LUA_TNIL) m_Translator.Remove(index);
            LuaDLL.lua_settop(L, -3);
            return 0;
        }

        static int Print(IntPtr L)
        {
            Debug.Log(LuaDLL.tostring(L, 1));
            return 0;
        }

        static int ReadFile(IntPtr L)
        {
            var bytes = LuaFileUtils.Instance.ReadFile(ToLua.CheckString(L, 1));
            if (bytes == null) LuaDLL.lua_pushnil(L);
            else LuaDLL.lua_pushlstring(L, bytes, (UIntPtr)bytes.Length);
            return 1;
        }

        class ObjectTranslator
        {
            readonly List<object> m_Objects = new List<object> { null };
            readonly Stack<int> m_Free = new Stack<int>();
            readonly Dictionary<object, int> m_Indices = new Dictionary<object, int>(new IdentityComparer());

            public bool TryGetIndex(object obj, out int index) { return m_Indices.TryGetValue(obj, out index); }

            public int Add(object obj)
            {
                int index = m_Free.Count > 0 ? m_Free.Pop() : m_Objects.Count;
                if (index == m_Objects.Count) m_Objects.Add(obj);
                else m_Objects[index] = obj;
                m_Indices[obj] = index;
                return index;
            }

            public object Get(int index) { return index > 0 && index < m_Objects.Count ? m_Objects[index] : null; }

            public void Remove(int index)
            {
                var obj = Get(index);
                if (obj == null) return;
                int current;
                if (m_Indices.TryGetValue(obj, out current) && current == index) m_Indices.Remove(obj);
                m_Objects[index] = null;
                m_Free.Push(index);
            }

            public void Clear()
            {
                m_Objects.RemoveRange(1, m_Objects.Count - 1);
                m_Free.Clear();
                m_Indices.Clear();
            }
        }

        /// <summary>
        /// Values (such as enums) match by value, other objects by reference.
        /// </summary>
        class IdentityComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return x.GetType().IsValueType ? x.Equals(y) : ReferenceEquals(x, y); }

            public int GetHashCode(object obj) { return obj.GetType().IsValueType ? obj.GetHashCode() : RuntimeHelpers.GetHashCode(obj); }
        }
    }
}
