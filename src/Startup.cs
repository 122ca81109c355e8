/*
 * Boots the game. Awake publishes the static Instance that GameRoot.ResetGame uses. Start sets up
 * streaming assets and logging, then hands InitModule to the Launcher's AutoUpdate as a callback.
 * InitModule starts the thread queue, events, resources, network and Lua, then sets m_AllInit so
 * Update begins pumping. OnDestroy shuts the modules down, mostly in the reverse order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Better.StreamingAssets;


public class Startup : MonoBehaviour
{
    public string bootLua = "Bootstrap.lua";

    [HideInInspector]
    public static Startup Instance;

    public bool useResAssetbundle;
    public bool useLuaAssetbundle;

    public  bool m_AllInit = false;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        BetterStreamingAssets.Initialize();
        Game.LogReporter.Instance.Init();
        // Forces this flag on whatever the Inspector says.
        useLuaAssetbundle = true;
        GameObject.Find("Launcher").GetComponent<AutoUpdate>().Init(InitModule);
    }

    void InitModule()
    {
        GameThreadQueue.Init();
        Engine.EventSystem.Init();
        ResourceManager.Init();
        Network.Init();

        LuaManager.Init(this, bootLua);
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            ScriptConsole.Init();
        }
        m_AllInit = true;

    }

    void OnDestroy()
    {
        ScriptConsole.Shutdown();
        LuaManager.Shutdown();
        Game.LogReporter.Instance.Shutdown();
        Network.Shutdown();
        ResourceManager.Shutdown();
        Engine.EventSystem.Shutdown();
        GameThreadQueue.Shutdown();
    }

    void OnApplicationPause(bool pause)
    {
        Engine.EventSystem.Send("EVT_APP_PAUSE", pause);
    }
    void Update()
    {
        // Skips pumping until InitModule has run, because the updates rely on those Init calls.
        if (m_AllInit)
        {
                GameThreadQueue.Update();
                ResourceManager.Update(); 
        }
    }

    public void Reboot()
    {
        Destroy(GameObject.Find("PreloadCanvas"));
        Destroy(GameObject.Find("GameRoot"));
        // Destroying this object runs OnDestroy, which shuts every module down before scene 0, the
        // first in the build list, loads again.
        Destroy(this.gameObject);
        SceneManager.LoadScene(0);
    }
}
