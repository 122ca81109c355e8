using System;
using System.Collections.Generic;
using System.Text;
using LuaInterface;
using UnityEngine;

/// <summary>
/// Lua file loader: hotfix code first, then the Lua asset bundle, then the search paths on disk.
/// </summary>
public class LuaResLoader : LuaFileUtils
{
    private Dictionary<string, string> m_Hotfix = new Dictionary<string, string>();

    public LuaResLoader()
    {
        Instance = this;
    }

    public void SetHotfix(string path, string code)
    {
        m_Hotfix[path] = code;
    }

    public override byte[] ReadFile(string fileName)
    {
        string code;
        if (m_Hotfix.TryGetValue(fileName, out code))
        {
            return Encoding.UTF8.GetBytes(code);
        }

        // Only the files that the manifest lists are asked of the bundle; the rest come from disk.
        var path = string.Format("{0}/{1}.bytes", LuaConst.assetsDir, fileName);
        int slash = path.LastIndexOf('/');
        if (Startup.Instance.useLuaAssetbundle && Array.IndexOf(ResourceManager.GetLuaFiles(ResourceManager.MEDIA_PATH + path.Substring(0, slash)), path.Substring(slash + 1)) >= 0)
        {
            var req = ResourceManager.LoadAsset(path, typeof(TextAsset));
            if (req != null)
            {
                var text = req.asset as TextAsset;
                var bytes = text != null ? text.bytes : null;
                ResourceManager.UnloadAsset(req);
                if (bytes != null)
                {
                    return bytes;
                }
            }
        }

        return base.ReadFile(fileName);
    }
}
