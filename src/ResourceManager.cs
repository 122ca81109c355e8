/*
 * Static cache that maps asset paths to bundles from assets_manifest.json and shares one request
 * per asset path and one per bundle name. Each load call finds or creates a request, calls Retain
 * on it, and either finishes it at once or queues it. Update, called each frame, advances queued
 * requests, fires their callbacks, and unloads done requests that report IsUnused. Init must run
 * before any other call; Shutdown unloads everything and nulls the maps, so Init must run again
 * before further use. Paths passed in are relative to MEDIA_PATH.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Better.StreamingAssets;

public class ResourceManager
{
    public delegate void OnResourceLoaded(UnityEngine.Object asset);
    public const string MEDIA_PATH = "Assets/Media/";
    /// <summary>
    /// Maps a folder path under the Lua assets directory to the file names it holds; InitLuaPaths
    /// builds it.
    /// </summary>
    static Dictionary<string, string[]> m_LuaAssetPath;
    static Dictionary<string, string> m_Asset2Bundle; // AssetPath => BundleName
    static Dictionary<string, AssetRequest> m_AssetMap; // AssetPath => AssetRequest
    static List<AssetRequest> m_LoadingAssets; // Loading Assets
    static List<AssetRequest> m_UnusedAssets; // Unused Assets
    static List<BundleRequest> m_LoadingBundles; // LoadingBundles
    static List<BundleRequest> m_UnusedBundles; // Unused Bundles
    /// <summary>
    /// Callbacks for requests that are still loading; several loads of the same path are chained
    /// into one delegate.
    /// </summary>
    static Dictionary<AssetRequest, OnResourceLoaded> m_Asset2Callback; // AssetRequest => Callback
    static Dictionary<string, BundleRequest> m_BundleMap; // BundleName => BundleRequest
    /// <summary>
    /// Only bundles with at least one dependency have an entry; other bundles get an empty array
    /// from GetBundleDependencies.
    /// </summary>
    static Dictionary<string, string[]> m_BundleDepMap; // BundleName => Dependencies

    public static bool DebugLog;
    public static void Init()
    {
        m_LuaAssetPath = new Dictionary<string, string[]>();
        m_Asset2Bundle = new Dictionary<string, string>();
        m_AssetMap = new Dictionary<string, AssetRequest>();
        m_LoadingAssets = new List<AssetRequest>();
        m_UnusedAssets = new List<AssetRequest>();
        m_LoadingBundles = new List<BundleRequest>();
        m_UnusedBundles = new List<BundleRequest>();
        m_Asset2Callback = new Dictionary<AssetRequest, OnResourceLoaded>();

        m_BundleMap = new Dictionary<string, BundleRequest>();
        m_BundleDepMap = new Dictionary<string, string[]>();

        // ReadManifest reads through BetterStreamingAssets, so that is initialized first.
        // InitLuaPaths needs the m_Asset2Bundle entries that ReadManifest fills.
        BetterStreamingAssets.Initialize();

        ReadManifest();
        InitLuaPaths();
    }

    public static void Shutdown()
    {
        foreach (var item in m_LoadingAssets)
        {
            item.Unload();
        }
        foreach (var item in m_LoadingBundles)
        {
            item.Unload();
        }
        foreach (var pair in m_AssetMap)
        {
            pair.Value.Unload();
        }
        foreach (var pair in m_BundleMap)
        {
            pair.Value.Unload();
        }

        m_LuaAssetPath = null;
        m_Asset2Bundle = null;
        m_AssetMap = null;
        m_LoadingAssets = null;
        m_UnusedAssets = null;
        m_LoadingBundles = null;
        m_UnusedBundles = null;
        m_Asset2Callback = null;
        m_BundleMap = null;
        m_BundleDepMap = null;
    }

    public static void Update()
    {
        // Update Asset Request
        for (int i = 0; i < m_LoadingAssets.Count; i++)
        {
            var assetReq = m_LoadingAssets[i];
            if (!assetReq.Update())
            {
                OnAssetLoaded(assetReq);
                m_LoadingAssets.RemoveAt(i--);
            }
        }

        // Remove unused asset
        foreach (var pair in m_AssetMap)
        {
            if (pair.Value.IsDone && pair.Value.IsUnused())
            {
                m_UnusedAssets.Add(pair.Value);
            }
        }

        if (m_UnusedAssets.Count > 0)
        {
            for (int i = 0; i < m_UnusedAssets.Count; i++)
            {
                var req = m_UnusedAssets[i];
                // Once a request is out of the map, a later load of the same path builds a fresh
                // request.
                m_AssetMap.Remove(req.Name);
                req.Unload();
                if (DebugLog)
                {
                    Debug.LogFormat("Unload unused asset:{0}", req.Name);
                }
            }

            m_UnusedAssets.Clear();
        }

        // Update BundleRequest
        for (int i = 0; i < m_LoadingBundles.Count; i++)
        {
            var bundleReq = m_LoadingBundles[i];
            var loading = bundleReq.Update();
            if (!loading)
            {
                m_LoadingBundles.RemoveAt(i);
                i--;
            }
        }

        // Remove unused bundles
        foreach (var pair in m_BundleMap)
        {
            var req = pair.Value;
            if (req.IsDone && req.IsUnused())
            {
                m_UnusedBundles.Add(req);
            }
        }

        if (m_UnusedBundles.Count > 0)
        {
            for (int i = 0; i < m_UnusedBundles.Count; i++)
            {
                var req = m_UnusedBundles[i];
                req.Unload();
                m_BundleMap.Remove(req.Name);

                if (DebugLog)
                {
                    Debug.Log("Unload unused bundle:" + req.Name);
                }
            }

            m_UnusedBundles.Clear();
        }
    }

    // 实例化一个Object
    public static Object LoadObject(string path)
    {
        // 加载尚未实例化的Object
        var req = LoadAsset(path, null);
        // LoadAsset returns null when the path is not in the manifest. A synchronous load has
        // finished by the time LoadAsset returns, so asset can be read directly.
        if (req == null) return null;
        var asset = req.asset;

        // 加载失败
        if (asset == null)
        {
            req.Release();
            return null;
        }

        // 如果产生的是GameObject则自动实例化
        if (asset is GameObject)
        {
            // A GameObject is cloned so the caller owns its own instance; other asset types are
            // returned as the shared loaded object.
            asset = Object.Instantiate(req.asset);
        }

        // 如果对象需要回收，则绑定请求与对象
        req.Require(asset);

        // 释放请求计数
        req.Release();

        return asset;
    }

    /// <summary>
    /// The wrapper runs once the asset is ready. It releases the Retain taken by LoadAssetAsync,
    /// then binds the returned object to the request with Require. If the asset is already loaded,
    /// it runs before LoadAssetAsync returns.
    /// </summary>
    public static void LoadObjectAsync(string path, OnResourceLoaded callback, System.Type type = null)
    {
        OnResourceLoaded assetLoaded = (obj) =>
        {
            // m_AssetMap is keyed by MEDIA_PATH plus the relative path, so the lookup needs the
            // full path.
            path = ResolvePath(path);
            AssetRequest req;
            if (m_AssetMap.TryGetValue(path, out req))
            {
                req.Release();
            }

            // 加载失败
            if (req == null || obj == null)
            {
                if (callback != null) callback(null);
                return;
            }

            // 如果产生的是GameObject则自动实例化
            if (obj is GameObject)
            {
                obj = Object.Instantiate(obj);
            }

            // 如果对象需要回收，则绑定请求与对象
            req.Require(obj);

            if (callback != null) callback(obj);
        };

        LoadAssetAsync(path, assetLoaded, type);
    }

    public static AssetRequest LoadAsset(string path, System.Type type = null)
    {
        return LoadAssetImpl(path, false, null, type);
    }

    public static AssetRequest LoadAssetAsync(string path, OnResourceLoaded callback = null, System.Type type = null)
    {
        return LoadAssetImpl(path, true, callback, type);
    }

    public static void UnloadAsset(AssetRequest req)
    {
        req.Release();
    }

    public static void UnloadAsset(string path)
    {
        path = ResolvePath(path);
        AssetRequest req;
        if (m_AssetMap.TryGetValue(path, out req))
        {
            req.Release();
        }
    }

    /// <summary>
    /// Sync and async loads both go through here; a cached request is reused, and only the
    /// completion handling depends on the async flag.
    /// </summary>
    static AssetRequest LoadAssetImpl(string path, bool async, OnResourceLoaded callback, System.Type type)
    {
        AssetRequest req = null;
        // 如果已经加载过了则取缓存
        path = ResolvePath(path);

        // Every call adds one Retain, cached or not, so each LoadAsset or LoadAssetAsync call
        // needs a matching UnloadAsset or Release.
        if (m_AssetMap.TryGetValue(path, out req))
        {
            req.Retain();
            AppendAssetLoading(req, async, callback);
            return req;
        }

        // 没加载过则创建新的请求
        string bundleName = "";
        // The manifest decides which bundle holds the asset. A path missing from it logs an error
        // and returns null without caching anything.
        if (m_Asset2Bundle.TryGetValue(path, out bundleName))
        {
            if (async)
            {
                req = new AssetRequestAsync(path, bundleName);
            }
            else
            {
                req = new AssetRequestSync(path, bundleName);
            }
        }
        else
        { 
            Debug.LogErrorFormat("Asset:{0} is not in asset_manifest.json", path);
            return null;
        }

        req.AssetType = type != null ? type : typeof(UnityEngine.Object);
        // The request is added to the map before Load runs. A sync request has finished when Load
        // returns; an async one has only requested its bundles.
        m_AssetMap.Add(path, req);

        req.Load();
        req.Retain();

        AppendAssetLoading(req, async, callback);

        if (DebugLog)
        {
            Debug.LogFormat("LoadAsset:{0}", path);
        }

        return req;
    }

    static void AppendAssetLoading(AssetRequest req, bool async, OnResourceLoaded callback)
    {
        // A sync call that hits an unfinished async request forces it to finish with
        // LoadImmediate, so LoadAsset never returns a request that is still loading.
        if (!req.IsDone && !async && req is AssetRequestAsync)
        {
            req.LoadImmediate();
        }

        // A finished request runs the callback at once, before the load call returns, and is never
        // queued.
        if (req.IsDone)
        {
            if (req.Error != null)
            {
                Debug.LogError(req.Error);
            }

            if (callback != null) callback(req.asset);
            return;
        }

        if (!m_LoadingAssets.Contains(req))
        {
            m_LoadingAssets.Add(req);
        }

        if (callback != null)
        {
            OnResourceLoaded ol;
            // Delegates are immutable, so the combined delegate must be written back into the
            // dictionary.
            if (m_Asset2Callback.TryGetValue(req, out ol))
            {
                ol += callback;
                m_Asset2Callback[req] = ol;
            }
            else
            {
                m_Asset2Callback.Add(req, callback);
            }
        }
    }

    /// <summary>
    /// Update calls this when a queued request stops loading. The chained callbacks run once and
    /// are then dropped; the asset is null on failure.
    /// </summary>
    static void OnAssetLoaded(AssetRequest req)
    {
        if (req.Error != null)
        {
            Debug.LogError(req.Error);
        }

        OnResourceLoaded ol;
        if (m_Asset2Callback.TryGetValue(req, out ol))
        {
            ol(req.asset);
            m_Asset2Callback.Remove(req);
        }
    }

    public static BundleRequest LoadBundle(string bundleName)
    {
        return LoadBundleImpl(bundleName, false);
    }

    public static BundleRequest LoadBundleAsync(string bundleName)
    {
        return LoadBundleImpl(bundleName, true);
    }

    public static void UnloadBundle(BundleRequest req)
    {
        req.Release();
    }

    /// <summary>
    /// Bundles are shared by name and retained once per call; AssetRequest.Unload releases them.
    /// </summary>
    static BundleRequest LoadBundleImpl(string bundleName, bool async)
    {
        BundleRequest bundleReq;
        if (m_BundleMap.TryGetValue(bundleName, out bundleReq))
        {
            bundleReq.Retain();
            AppendBundleLoading(bundleReq, async);
            m_LoadingBundles.Add(bundleReq);
            return bundleReq;
        }

        if (async)
        {
            bundleReq = new BundleRequestAsync();
        }
        else
        {
            bundleReq = new BundleRequestSync();
        }

        bundleReq.Name = bundleName;
        // Load runs before the request is stored in m_BundleMap. A sync bundle is done afterward,
        // while an async one joins m_LoadingBundles through AppendBundleLoading.
        bundleReq.Load();
        bundleReq.Retain();
        m_BundleMap.Add(bundleName, bundleReq);
        AppendBundleLoading(bundleReq, async);
        if(DebugLog)
            Debug.LogFormat("Load assetbundle name: {0}, async:{1}", bundleName, async);

        return bundleReq;
    }

    static void AppendBundleLoading(BundleRequest req, bool async)
    {
        // A sync caller that hits a pending async bundle finishes it at once with LoadImmediate.
        if (!req.IsDone && !async && req is BundleRequestAsync)
        {
            req.LoadImmediate();
        }

        if (!req.IsDone)
        {
            if (!m_LoadingBundles.Contains(req))
            {
                m_LoadingBundles.Add(req);
            }
        }
    }

    public static string[] GetBundleDependencies(string bundleName)
    {
        string[] dependencies;
        if (m_BundleDepMap.TryGetValue(bundleName, out dependencies))
        {
            return dependencies;
        }

        return new string[0];
    }

    /// <summary>
    /// Every public path is relative to MEDIA_PATH; for example, "UI/icon.png" becomes
    /// "Assets/Media/UI/icon.png".
    /// </summary>
    static string ResolvePath(string path)
    {
        return MEDIA_PATH + path;
    }

    public static void LoadSprite(string path, OnResourceLoaded callback)
    {
        LoadObjectAsync(path, callback, typeof(Sprite));
    }

    /// <summary>
    /// In the manifest, "bundles" is an array of objects, each with a name and "deps", a list of
    /// indices into the same array; "assets" maps each asset path to its bundle's index. For
    /// example, an asset mapped to 2 resolves to bundles[2]["name"], and deps [0, 3] become the
    /// names of bundles[0] and bundles[3].
    /// </summary>
    public static void ReadManifest()
    {
        var manifest = Json.RestoreFrom<Dbase>(BetterStreamingAssets.ReadAllText("assets_manifest.json"));

        // build bundle
        var source = manifest.Get<object[]>("bundles");
        var bundles = new List<Dbase>();
        foreach (Dictionary<string, object> item in source)
        {
            bundles.Add(new Dbase(item));
        }

        // build assets
        var assets = manifest.Get<Dbase>("assets");
        foreach (var pair in assets)
        {
            int bundleIndex = assets.Get<int>(pair.Key);
            var bundle = (Dictionary<string, object>)bundles[bundleIndex];
            m_Asset2Bundle[pair.Key] = (string)bundle["name"];
        }

        for (int i = 0; i < bundles.Count; i++)
        {
            var bundle = bundles[i];           
            var deps = bundle.Get<int[]>("deps");
            if (deps.Length > 0)
            {
                var name = bundle.Get<string>("name");
                var dep_names = new string[deps.Length];
                m_BundleDepMap[name] = dep_names;

                int j = 0;
                foreach (var dep_index in deps)
                {
                    var dep_bundle = bundles[dep_index];
                    dep_names[j++] = dep_bundle.Get<string>("name");
                }
            }
        }
    }

    /// <summary>
    /// Groups manifest paths that contain the Lua assets directory by folder. For example,
    /// "Assets/Media/&lt;dir&gt;/a/b.lua" adds "b.lua" under the key "Assets/Media/&lt;dir&gt;/a".
    /// </summary>
    public static void InitLuaPaths()
    {
        Dictionary<string, List<string>> dictionary = new Dictionary<string, List<string>>();
        string luaPath = MEDIA_PATH + LuaConst.assetsDir;

        foreach (var pair in m_Asset2Bundle)
        {
            if (pair.Key.Contains(luaPath))
            {
                string fileName = Path.GetFileName(pair.Key);
                string path = pair.Key.Replace("/" + fileName, string.Empty);
                if (!dictionary.ContainsKey(path))
                {
                    dictionary[path] = new List<string>();
                }
                dictionary[path].Add(fileName);
            }
        }

        foreach (var pair in dictionary)
        {
            m_LuaAssetPath[pair.Key] = pair.Value.ToArray();
        }
    }

    /// <summary>
    /// Keys are full folder paths as InitLuaPaths builds them; an unknown folder gives an empty
    /// array rather than null.
    /// </summary>
    public static string[] GetLuaFiles(string path)
    {
        if (m_LuaAssetPath.ContainsKey(path))
        {
            return m_LuaAssetPath[path];
        }
        return new List<string>().ToArray();
    }
}
