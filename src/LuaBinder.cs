/*
 * Each BeginModule is paired with an EndModule, and the nesting follows the namespaces. Wraps of
 * the global namespace register directly under BeginModule(null), and UI is opened inside
 * UnityEngine to match UnityEngine.UI.
 */
using LuaInterface;

/// <summary>
/// Registers every wrap class inside the Lua module of its namespace.
/// </summary>
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        L.BeginModule(null);
        LuaUtilWrap.Register(L);
        Md5Wrap.Register(L);
        NetworkWrap.Register(L);
        L.BeginModule("Engine");
        Engine_CameraManagerWrap.Register(L);
        L.EndModule();
        L.BeginModule("LuaInterface");
        LuaInterface_EventObjectWrap.Register(L);
        LuaInterface_LuaConstructorWrap.Register(L);
        LuaInterface_LuaFieldWrap.Register(L);
        L.EndModule();
        L.BeginModule("TMPro");
        TMPro_TMP_AssetWrap.Register(L);
        L.EndModule();
        L.BeginModule("UnityEngine");
        UnityEngine_WrapModeWrap.Register(L);
        L.BeginModule("UI");
        UnityEngine_UI_VerticalLayoutGroupWrap.Register(L);
        L.EndModule();
        L.EndModule();
        // Closes the BeginModule(null) opened first; the Begin and End calls must stay balanced
        // when a wrap is added.
        L.EndModule();
    }
}
