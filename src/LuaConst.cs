using UnityEngine;

public static class LuaConst
{
    /// <summary>
    /// Lua assets folder under Assets/Media/; LuaManager.InitLoader appends "/64bit" or "/32bit".
    /// </summary>
    public static string assetsDir = "Lua";

    /// <summary>
    /// Lua files read from disk when they are not in the asset bundle.
    /// </summary>
    public static string coreDir = Application.dataPath + "/Lua";

    /// <summary>
    /// LuaManager makes socket.core and mime.core available to require while this is set.
    /// </summary>
    public static bool openLuaSocket = true;
}
