/*
 * Checks ResourceManager against a small bundle tree written into the host directory: Init lays
 * out one folder per bundle under StreamingAssets and an assets_manifest.json that maps each asset
 * path to a bundle index, with each bundle listing its dependencies by index. Assets and bundles
 * are held by counted loads, and a release takes effect only once ResourceManager.Update has run,
 * which the Update helper repeats. Callers pass asset names without the Assets/Media/ prefix; the
 * logged full paths show the manager adding it.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ResourceTests
{
    /// <summary>
    /// Two bundles, "ui" depending on "base", and a manifest that also lists an asset no bundle
    /// holds.
    /// </summary>
    static void Init(TestHost host)
    {
        // Each bundle is a directory named after it, holding its assets at their full asset paths.
        var root = Path.Combine(host.Dir, "StreamingAssets");
        Write(root, "base/Assets/Media/Base/data.txt", "data");
        Write(root, "base/Assets/Media/Lua/64bit/ui/Login.lua.bytes", "print('login')");
        Write(root, "ui/Assets/Media/UI/window.prefab", "");
        Write(root, "ui/Assets/Media/UI/icon.png", "png");
        // The ui entry's deps [0] names base by its index. The two gone.txt entries are listed in
        // the manifest but never written, giving assets the manifest knows and their bundles lack.
        File.WriteAllText(Path.Combine(root, "assets_manifest.json"), @"{
            ""bundles"": [ { ""name"": ""base"", ""deps"": [] }, { ""name"": ""ui"", ""deps"": [0] } ],
            ""assets"": { ""Assets/Media/Base/data.txt"": 0, ""Assets/Media/Lua/64bit/ui/Login.lua.bytes"": 0,
                ""Assets/Media/UI/window.prefab"": 1, ""Assets/Media/UI/icon.png"": 1, ""Assets/Media/UI/gone.txt"": 1, ""Assets/Media/Base/gone.txt"": 0 } }");
        // Set before Init so that Init reads this manifest rather than the shipped one.
        Application.streamingAssetsPath = root;
        ResourceManager.Init();
    }

    static void Write(string root, string path, string text)
    {
        path = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Three updates by default, enough for pending releases and loads to settle; one fact passes 1
    /// to show that a single update finishes an async bundle load.
    /// </summary>
    static void Update(int times = 3)
    {
        for (int i = 0; i < times; i++) ResourceManager.Update();
    }

    [Fact]
    public void InitReadsTheManifestAndTheLuaFolders()
    {
        using (var host = new TestHost())
        {
            Init(host);
            // The dependency index 0 comes back resolved to the bundle name base.
            Assert.Equal(new[] { "base" }, ResourceManager.GetBundleDependencies("ui"));
            Assert.Empty(ResourceManager.GetBundleDependencies("base"));
            // GetLuaFiles returns bare file names directly under the folder, and an empty result
            // for a folder that is not there.
            Assert.Equal(new[] { "Login.lua.bytes" }, ResourceManager.GetLuaFiles("Assets/Media/Lua/64bit/ui"));
            Assert.Empty(ResourceManager.GetLuaFiles("Assets/Media/Lua/64bit/none"));
        }
    }

    [Fact]
    public void LoadAssetLoadsTheBundleAndItsDependenciesUntilReleased()
    {
        using (var host = new TestHost())
        {
            Init(host);
            // Loading an asset from ui also loads its dependency base, so the LoadBundle below
            // finds base already held.
            var req = ResourceManager.LoadAsset("UI/icon.png", typeof(TextAsset));
            Assert.Equal("png", ((TextAsset)req.asset).text);
            var baseReq = ResourceManager.LoadBundle("base");
            var bundle = baseReq.Bundle;
            // UnityEngine.Object overloads ==, so a destroyed bundle compares equal to null; that
            // is why these checks use == and != rather than Assert.NotNull.
            Assert.True(bundle != null);
            // Releasing the explicit load leaves the hold that the icon's bundle has on base, so
            // base survives the updates.
            ResourceManager.UnloadBundle(baseReq);
            Update();
            Assert.True(bundle != null);

            // Releasing the icon drops the last holder, so after the updates both the asset and
            // base are gone; loading the icon again reopens them.
            ResourceManager.UnloadAsset("UI/icon.png");
            Update();
            Assert.Null(req.asset);
            Assert.True(bundle == null);
            Assert.Equal("png", ((TextAsset)ResourceManager.LoadAsset("UI/icon.png", typeof(TextAsset)).asset).text);
        }
    }

    [Fact]
    public void LoadErrorsAreReported()
    {
        using (var host = new TestHost())
        {
            Init(host);
            // An asset missing from the manifest gives a null request and a log line with the full
            // prefixed path.
            Assert.Null(ResourceManager.LoadAsset("UI/none.txt"));
            host.AssertLogged("Asset:Assets/Media/UI/none.txt is not in asset_manifest.json");
            // An asset the manifest lists but its bundle lacks still returns a request, with the
            // failure in Error.
            Assert.Contains("load failed", ResourceManager.LoadAsset("Base/gone.txt").Error);

            bool called = false;
            // Seeded with a non-null object so the check below proves the callback was handed
            // null.
            Object loaded = new Material();
            // A failed async load still calls its callback, on the next Update, and logs the asset
            // with its bundle.
            ResourceManager.LoadAssetAsync("UI/gone.txt", asset => { called = true; loaded = asset; });
            Update();
            Assert.True(called);
            Assert.Null(loaded);
            host.AssertLogged("LoadAssetAsync asset:Assets/Media/UI/gone.txt is not in bundle:ui");

            Assert.Contains("LoadFromFile failed", ResourceManager.LoadBundle("nothing").Error);
        }
    }

    [Fact]
    public void LoadAssetAsyncCallsEveryWaitingCallerBack()
    {
        using (var host = new TestHost())
        {
            Init(host);
            var got = new List<Object>();
            // A second request for an asset still pending returns the same request object. Its
            // callbacks queue up, and both run on the Update that finishes the load, receiving one
            // shared object.
            var first = ResourceManager.LoadAssetAsync("Base/data.txt", got.Add);
            var second = ResourceManager.LoadAssetAsync("Base/data.txt", got.Add);
            Assert.Same(first, second);
            Assert.Empty(got);
            Update();
            Assert.Equal(2, got.Count);
            Assert.Equal("data", ((TextAsset)got[0]).text);
            Assert.Same(got[0], got[1]);

            // A synchronous LoadAsset on an asset that is still loading returns that pending
            // request, now completed at once.
            var pending = ResourceManager.LoadAssetAsync("UI/icon.png", null, typeof(TextAsset));
            Assert.False(pending.IsDone);
            Assert.Same(pending, ResourceManager.LoadAsset("UI/icon.png"));
            Assert.True(pending.IsDone);
            Assert.Equal("png", ((TextAsset)pending.asset).text);
        }
    }

    [Fact]
    public void LoadedObjectsKeepTheirAssetUntilDestroyed()
    {
        using (var host = new TestHost())
        {
            Init(host);
            // LoadObject returns an instance of the prefab, named with the (Clone) suffix, not the
            // asset itself.
            var window = (GameObject)ResourceManager.LoadObject("UI/window.prefab");
            Assert.Same(window, GameObject.Find("window(Clone)"));
            GameObject second = null;
            // The callback has already run before any Update, handing over a second, distinct
            // instance.
            ResourceManager.LoadObjectAsync("UI/window.prefab", obj => second = (GameObject)obj);
            Assert.True(second != null && second != window);

            var ui = ResourceManager.LoadBundle("ui");
            // Releasing the explicit bundle load leaves only the live instances holding ui.
            // Destroying window still leaves second, so ui survives until second is destroyed too;
            // the tick lets each Destroy take effect before the Update.
            ResourceManager.UnloadBundle(ui);
            Object.Destroy(window);
            host.Tick();
            Update();
            Assert.True(ui.Bundle != null);
            Object.Destroy(second);
            host.Tick();
            Update();
            Assert.Null(ui.Bundle);
        }
    }

    [Fact]
    public void BundlesAreCountedAndUnloadedWhenUnused()
    {
        using (var host = new TestHost())
        {
            Init(host);
            // LoadBundle and LoadBundleAsync on one name share a request and each add a reference,
            // so the first release leaves the bundle loaded and the second frees it.
            var first = ResourceManager.LoadBundle("base");
            Assert.Same(first, ResourceManager.LoadBundleAsync("base"));
            ResourceManager.UnloadBundle(first);
            Update();
            Assert.True(first.Bundle != null);
            ResourceManager.UnloadBundle(first);
            Update();
            Assert.Null(first.Bundle);

            // An async bundle load is not done on return; a single Update completes it.
            var async = ResourceManager.LoadBundleAsync("ui");
            Assert.False(async.IsDone);
            Update(1);
            Assert.True(async.Bundle != null);

            var req = ResourceManager.LoadAsset("Base/data.txt");
            // UnloadAsset takes the request as well as the asset name.
            ResourceManager.UnloadAsset(req);
            Update();
            Assert.Null(req.asset);
        }
    }

    [Fact]
    public void LoadSpriteHandsOnTheSprite()
    {
        using (var host = new TestHost())
        {
            Init(host);
            Object sprite = null;
            // The callback receives a Sprite named after the file without its extension.
            ResourceManager.LoadSprite("UI/icon.png", obj => sprite = obj);
            Update();
            Assert.Equal("icon", Assert.IsType<Sprite>(sprite).name);
        }
    }

    [Fact]
    public void ShutdownUnloadsEverything()
    {
        using (var host = new TestHost())
        {
            Init(host);
            var req = ResourceManager.LoadAsset("UI/icon.png");
            var bundle = ResourceManager.LoadBundle("base").Bundle;
            // Shutdown frees assets and bundles at once, with no Update needed.
            ResourceManager.Shutdown();
            Assert.Null(req.asset);
            Assert.True(bundle == null);
        }
    }
}
