/*
 * Owns one static Lua runtime for the game. Init sets up the resource loader, creates the
 * LuaState, binds C# types, opens native libraries, runs the boot script and hands its _OnEvent
 * function to the engine event system. All fields are static, so Init overwrites them without
 * checking, and Shutdown tears them down in the reverse order.
 */
using LuaInterface;
using op = LuaInterface.EventOp;
using System;
using UnityEngine;

public class LuaManager
{
    static LuaManager()
    {

    }



    #region 属性
    private static LuaState m_state;
    private static LuaLooper m_loop;
    private static MonoBehaviour m_monoBhv;
    private static bool m_inited;
    private static string m_bootLua;
    #endregion


    #region 公有函数

    /// <summary>
    /// 构建实例
    /// </summary>
    public static void Init(MonoBehaviour root, string bootLua)
    {
        // The order matters: the loader exists before the state, bindings and libraries are
        // registered before any script runs, and _OnEvent is fetched only after the boot script
        // has defined it.
        m_inited = true;
        m_monoBhv = root;
        m_bootLua = bootLua;

        InitLoader();
        m_state = new LuaState();

        LuaBind();
        OpenLibs();
        // Clears the _LOADED tables that OpenCJson and OpenCmsgpack leave on the stack.
        m_state.LuaSetTop(0);
        LoadLuaFiles();
        Engine.EventSystem.SetLuaFunction(m_state.GetFunction("_OnEvent", true));
    }

    /// <summary>
    /// 清理
    /// </summary>
    public static void Shutdown()
    {
        // Returns early when Init never ran or Shutdown has already run.
        if (m_state == null) return;
        // Lua gets its quit call while the state is still alive; m_state is cleared before Dispose
        // so the static field never points at a disposed state, and the looper is destroyed before
        // the state it uses.
        m_state.Call("OnApplicationQuit", false);
        LuaState old = m_state;
        m_state = null;
        if (m_loop != null)
        {
            m_loop.Destroy();
            m_loop = null;
        }
        old.Dispose();
        m_inited = false;
    }

    /// <summary>
    /// 初始化加载第三方库
    /// </summary>
    protected static void InitLoader()
    {
        // Appends /32bit or /64bit to the Lua asset directory based on the CPU architecture, so
        // "aarch64" contains 64 and selects 64bit; the EndsWith check keeps repeated calls from
        // appending it twice.
        if (Startup.Instance.useLuaAssetbundle)
        {
            string arch = AndroidHelper.GetArchitecture();
            Debug.LogWarningFormat("Android Arch = {0}", arch);
            string type = "32bit";
            if (arch.Contains("64"))
                type = "64bit";

            if (!LuaConst.assetsDir.EndsWith(type))
                LuaConst.assetsDir += "/" + type;
            Debug.LogWarningFormat("Lua dir = {0}", LuaConst.assetsDir);
        }
            
        new LuaResLoader();
    }

    /// <summary>
    /// 启动LuaLooper，
    /// loop 函数必须要在 Start 后才可用
    /// </summary>
    protected static void StartLooper()
    {
        // Adds the looper to the root object's GameObject; Shutdown destroys it.
        m_loop = m_monoBhv.gameObject.AddComponent<LuaLooper>();
        m_loop.luaState = m_state;
    }

    /// <summary>
    /// 绑定函数库
    /// </summary>
    protected static void LuaBind()
    {
        m_state.AddSearchPath(LuaConst.coreDir);
        m_state.AddSearchPath(LuaConst.coreDir + "/Base");

        LuaBinder.Bind(m_state);

        DelegateFactory.Init();

        LuaCoroutine.Register(m_state, m_monoBhv);

    }

    /// <summary>
    /// 打开第三方库
    /// </summary>
    protected static void OpenLibs()
    {

        m_state.OpenLibs(LuaDLL.luaopen_pb);
        m_state.OpenLibs(LuaDLL.luaopen_struct);
        m_state.OpenLibs(LuaDLL.luaopen_lpeg);
        OpenCJson();
        OpenCmsgpack();
        if (LuaConst.openLuaSocket)
        {
            OpenLuaSocket();
        }
    }

    protected static void OpenCJson()
    {
        // Pushes the registry's _LOADED table, which require consults, so the module tables stored
        // below load through require "cjson" and require "cjson.safe"; the _LOADED table itself
        // stays on the stack.
        m_state.LuaGetField(LuaIndexes.LUA_REGISTRYINDEX, "_LOADED");

        m_state.OpenLibs(LuaDLL.luaopen_cjson);
        m_state.LuaSetField(-2, "cjson");

        m_state.OpenLibs(LuaDLL.luaopen_cjson_safe);
        m_state.LuaSetField(-2, "cjson.safe");

    }

    protected static void OpenCmsgpack()
    {
        // Same pattern as OpenCJson, for cmsgpack and cmsgpack.safe.
        m_state.LuaGetField(LuaIndexes.LUA_REGISTRYINDEX, "_LOADED");
        m_state.OpenLibs(LuaDLL.luaopen_cmsgpack);
        m_state.LuaSetField(-2, "cmsgpack");

        m_state.OpenLibs(LuaDLL.luaopen_cmsgpack_safe);
        m_state.LuaSetField(-2, "cmsgpack.safe");
    }

    protected static void OpenLuaSocket()
    {
        LuaConst.openLuaSocket = true;
        // Registered as preload functions, so socket.core and mime.core are opened only when a
        // script requires them.
        m_state.BeginPreLoad();
        m_state.RegFunction("socket.core", LuaOpen_Socket_Core);
        m_state.RegFunction("mime.core", LuaOpen_Mime_Core);
        m_state.EndPreLoad();

        Debug.Log("open lua socket");
    }

    /// <summary>
    /// 启动
    /// </summary>
    protected static void LoadLuaFiles()
    {
        m_state.Start();
        StartLooper();
        StartMain();
    }

    protected static void StartMain()
    {
        // Runs the boot file, then calls its global boot_init; the function reference is disposed
        // after the call.
        m_state.DoFile(m_bootLua);
        LuaFunction main =  m_state.GetFunction("boot_init", true);
        main.Call();
        main.Dispose();
    }

    /// <summary>
    /// 执行lua语句
    /// </summary>
    public static void DoString(string chunk, string chunkName)
    {
        m_state.DoString(chunk, chunkName);
    }

    #endregion

    #region 第三方库 回调函数

    /// <summary>
    /// The attribute lets native Lua call these static methods when the code is compiled ahead of
    /// time.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int LuaOpen_Socket_Core(System.IntPtr L)
    {
        return LuaDLL.luaopen_socket_core(L);
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int LuaOpen_Mime_Core(System.IntPtr L)
    {
        return LuaDLL.luaopen_mime_core(L);
    }

    #endregion



    public static class AndroidHelper
    {
        public static string GetArchitecture()
        {
            // Reads the Java system property os.arch, which InitLoader uses to choose the 32-bit
            // or 64-bit Lua directory.
            using (AndroidJavaClass jcls = new AndroidJavaClass("java.lang.System"))
            {
                return jcls.CallStatic<string>("getProperty", "os.arch");
            }
        }
    }
}
