/*
 * Runs engine components and static helpers inside a TestHost, which advances frames through Tick
 * and records logged errors. Add creates components whose fields must be set before wake-up, by
 * building the object inactive, setting it up and then activating it. Child builds hierarchies.
 * The tests cover the delay scheduler, visual effects, containers, scene loading, UI opening,
 * hierarchy search, logging and utility helpers, the game-thread queue, path functions, Dbase
 * conversion and the Lua object cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FindEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// A component whose serialized fields are set before it wakes, as a scene would have it.
    /// </summary>
    static T Add<T>(string name, Action<T> setup) where T : Component
    {
        var go = new GameObject(name);
        // A component added to an inactive object does not wake yet. Setup therefore runs first,
        // and activation then wakes the component with its fields in place.
        go.SetActive(false);
        var component = go.AddComponent<T>();
        setup(component);
        go.SetActive(true);
        return component;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void DelayRunsTasksInTimeOrderAndSurvivesAThrowingTask()
    {
        using (var host = new TestHost())
        {
            var delay = new GameObject("Delay").AddComponent<Delay>();
            var order = new List<string>();
            // Tasks are queued out of time order, and three of them share a time. After 0.15 s the
            // three 0.1 s tasks have run in the order added, and the throwing one is logged
            // without stopping b. c waits until the total passes 0.3 s, which happens at 0.35 s.
            delay.Invoke(0.3f, () => order.Add("c"));
            delay.Invoke(0.1f, () => order.Add("a"));
            delay.Invoke(0.1f, () => { throw new InvalidOperationException("bad task"); });
            delay.Invoke(0.1f, () => order.Add("b"));
            host.Tick(1, 0.15f);
            Assert.Equal(new[] { "a", "b" }, order);
            Assert.Contains(host.Errors, e => e.Contains("bad task"));
            host.Tick(1, 0.2f);
            Assert.Equal(new[] { "a", "b", "c" }, order);
        }
    }

    [Fact]
    public void RotateEffectTurnsBySpeedDegreesASecond()
    {
        using (var host = new TestHost())
        {
            // At 90 degrees a second, one 1-second tick turns the x axis onto y, a quarter turn
            // about z.
            var effect = Add<RotateEffect>("Spinner", e => e.Speed = 90);
            host.Tick(1, 1f);
            var turned = effect.transform.rotation * new Vector3(1, 0, 0);
            // Vector3 == compares within a small tolerance, so float error in the rotation does
            // not fail the check.
            Assert.True(turned == new Vector3(0, 1, 0), turned.ToString());
        }
    }

    [Fact]
    public void LookAtMainCameraCopiesTheCameraRotationOrTurnsItselfOff()
    {
        using (var host = new TestHost())
        {
            // With no camera tagged MainCamera, the component disables itself as soon as it is
            // added.
            var alone = new GameObject("Alone").AddComponent<LookAtMainCamera>();
            Assert.False(alone.enabled);

            var camera = new GameObject("Camera", typeof(Camera));
            camera.tag = "MainCamera";
            camera.transform.rotation = Quaternion.AngleAxis(30, new Vector3(0, 1, 0));
            var look = new GameObject("Sign").AddComponent<LookAtMainCamera>();
            // One frame is enough for the sign to copy the camera's rotation.
            host.Tick();
            Assert.True(look.transform.rotation == camera.transform.rotation);
        }
    }

    [Fact]
    public void BackgroundLoopEffectJumpsASpritePastTheLeftEdgeByTheStripWidth()
    {
        using (var host = new TestHost())
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.aspect = 1;
            var sprite = new Sprite { rect = new Rect(0, 0, 1000, 100) };
            var left = new GameObject("Left").AddComponent<SpriteRenderer>();
            var right = new GameObject("Right").AddComponent<SpriteRenderer>();
            left.sprite = right.sprite = sprite;
            left.transform.position = new Vector3(-10, 0, 0);
            // In one second both sprites move 1 unit left: right goes from 0 to -1, and left goes
            // from -10 to -11. That puts left past the edge, so it jumps forward by 20, the width
            // of the two-sprite strip, and lands at 9.
            Add<BackgroundLoopEffect>("Background", e =>
            {
                e.m_Backgrounds = new[] { left, right };
                e.m_Camera = camera;
            });
            host.Tick(1, 1f);
            Assert.Equal(9f, left.transform.position.x, 3);
            Assert.Equal(-1f, right.transform.position.x, 3);
        }
    }

    [Fact]
    public void ContainersFindTheirObjectsByName()
    {
        using (var host = new TestHost())
        {
            var hero = new GameObject("Hero");
            var material = new Material { name = "Mat" };
            var curve = new AnimationCurve();
            // GameRoot comes with a GameObjectContainer whose list must be filled before wake-up.
            // The second entry stores a Material to exercise the type checks.
            var root = Add<GameRoot>("GameRoot", r => r.GetComponent<GameObjectContainer>().allObjects = new List<GameObjectContainer.GameObjectInfo>
            {
                new GameObjectContainer.GameObjectInfo { name = "hero", gameObject = hero },
                new GameObjectContainer.GameObjectInfo { name = "mat", gameObject = material },
            });
            var container = root.GetComponent<GameObjectContainer>();
            Assert.Same(hero, root.GetObject("hero"));
            Assert.Same(hero, container.FindGameObject("hero"));
            Assert.Same(material, container.FindObject<Material>("mat"));
            // Asking for a non-GameObject entry as a GameObject returns null and logs is not
            // GameObject, and an unknown name returns null.
            Assert.Null(container.FindGameObject("mat"));
            Assert.Contains(host.Errors, e => e.Contains("is not GameObject"));
            Assert.Null(container.FindObject("nobody"));
            // GetNames returns the names in list order.
            Assert.Equal(new[] { "hero", "mat" }, container.GetNames());

            var curves = new GameObject("Curves").AddComponent<CurveContainer>();
            curves.allCurves = new List<CurveContainer.CurveInfo> { new CurveContainer.CurveInfo { name = "jump", curve = curve } };
            Assert.Same(curve, curves.FindCurve("jump"));
            Assert.Null(curves.FindCurve("fall"));

            var events = new GameObject("Anim").AddComponent<AnimationEvent>();
            // With no callback set, an event is ignored without error.
            events.OnAnimationEvent("unset");
            string got = null;
            events.callback = arg => got = arg;
            events.OnAnimationEvent("hit");
            Assert.Equal("hit", got);
        }
    }

    [Fact]
    public void DontDestroyOnLoadKeepsItsObjectAcrossASceneLoad()
    {
        using (var host = new TestHost())
        {
            bool built = false;
            // Scene 7 is registered with a build callback so that the load can be observed.
            Player.RegisterScene(7, "other", () => built = true);
            var kept = new GameObject("Kept", typeof(DontDestroyOnLoad));
            var child = Child(kept, "Child");
            var lost = new GameObject("Lost");
            // The load takes effect on the next tick. A destroyed Unity object compares equal to
            // null, which is how the test tells that lost is gone while kept and its child
            // survive.
            SceneManager.LoadScene(7);
            host.Tick();
            Assert.True(built);
            Assert.True(kept && child);
            Assert.True(lost == null);
        }
    }

    [Fact]
    public void UIEditorOpensTheStartWindowUnderTheCanvas()
    {
        using (var host = new TestHost())
        {
            var window = new GameObject("Window");
            Child(window, "Title");
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            // startWindow is a template. After one tick, a clone named Window(Clone), with its
            // Title child, sits first under the canvas.
            Add<UIEditor>("Editor", e =>
            {
                e.startWindow = window;
                e.mainCanvas = canvas;
            });
            host.Tick();
            var opened = canvas.transform.GetChild(0);
            Assert.Equal("Window(Clone)", opened.name);
            Assert.Equal("Title", opened.GetChild(0).name);
        }
    }

    [Fact]
    public void FindExAndLuaUtilFindSearchTheHierarchy()
    {
        using (var host = new TestHost())
        {
            var root = new GameObject("Root");
            var a = Child(root, "A");
            var b = Child(a, "B");
            var c = Child(b, "C");
            c.AddComponent<Canvas>();
            Child(root, "C2");
            // With B inactive, C sits under an inactive parent. FindEx still searches there, but
            // LuaUtil.Find skips it unless its third argument is true.
            b.SetActive(false);

            Assert.Same(c.transform, root.transform.FindEx("A/B/C"));
            // A bare name is found at any depth, and a partial path such as B/C can start below
            // the root.
            Assert.Same(c.transform, root.transform.FindEx("C"));
            Assert.NotNull(root.transform.FindEx<Canvas>("B/C"));
            Assert.Null(root.transform.FindEx<Canvas>("A/None"));
            // A search from a component starts at that component's transform.
            Assert.Null(c.GetComponent<Canvas>().FindEx<Canvas>("None"));
            // A path must follow the real parent chain, and C2 is a child of Root, not of A.
            Assert.Null(root.transform.FindEx("A/C2"));
            Assert.Single(root.transform.FindChildren("C2"));

            Assert.Null(LuaUtil.Find(root.transform, "C"));
            Assert.Same(c.transform, LuaUtil.Find(root.transform, "C", true));
            // A is active, so it is found without the flag.
            Assert.Same(a.transform, LuaUtil.Find(root.transform, "A"));
        }
    }

    [Fact]
    public void DebugUtilShowsMessagesInTheTextsItFinds()
    {
        using (var host = new TestHost())
        {
            // ShowMsg finds the Text by its object name and sets it. It also logs the show2Text
            // exception line with the message, and the call does not throw.
            var text = new GameObject("showMsgText", typeof(RectTransform)).AddComponent<Text>();
            DebugUtil.ShowMsg("hello");
            Assert.Equal("hello", text.text);
            host.AssertLogged("show2Text exception hello");
        }
    }

    [Fact]
    public void ClientUtilHelpers()
    {
        using (var host = new TestHost())
        {
            var reporter = new GameObject("Reporter").AddComponent<Reporter>();
            // ShowLogWindow sets show on the Reporter in the scene.
            ClientUtil.ShowLogWindow(true);
            Assert.True(reporter.show);
            ClientUtil.ShowLogWindow(false);
            Assert.False(reporter.show);

            // Streaming assets point at the host directory, and Initialize runs only after the
            // file exists. ReadActionCfg can then read Config/Action/attack.json by file name
            // alone.
            Application.streamingAssetsPath = host.Dir;
            Directory.CreateDirectory(Path.Combine(host.Dir, "Config/Action"));
            File.WriteAllText(Path.Combine(host.Dir, "Config/Action/attack.json"), "{\"frames\":3}");
            Better.StreamingAssets.BetterStreamingAssets.Initialize();
            Assert.Equal("{\"frames\":3}", ClientUtil.ReadActionCfg("attack.json"));

            // The test runner's own command line supplies a known pair. The last argument is
            // returned as the value of the one before it. The last argument itself has nothing
            // after it, so it gives null, as does an absent flag.
            var args = Environment.GetCommandLineArgs();
            Assert.Equal(args[args.Length - 1], ClientUtil.GetCommandlineArg(args[args.Length - 2]));
            Assert.Null(ClientUtil.GetCommandlineArg(args[args.Length - 1]));
            Assert.Null(ClientUtil.GetCommandlineArg("--no-such-argument"));

            var seconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var zone = Environment.GetEnvironmentVariable("TZ");
            // The time zone is changed and the cached zone data cleared, so the check shows that
            // the timestamp stays within 2 s of UTC Unix seconds in another zone. The finally
            // block restores the zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.InRange(ClientUtil.GetTimeStamp(), seconds - 2, seconds + 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            // Both helpers give the same lowercase hex digest, the well-known MD5 value for abc.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", ClientUtil.Md5("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5.Encode("abc"));
        }
    }

    [Fact]
    public void GameThreadQueueRunsTasksOnTheUpdatingThread()
    {
        using (var host = new TestHost())
        {
            // Dispatch from a worker thread only queues. Nothing runs until Update on this thread,
            // which runs both good tasks here and logs the throwing one without dropping the task
            // after it.
            GameThreadQueue.Init();
            var ran = new List<int>();
            var worker = new Thread(() =>
            {
                GameThreadQueue.Dispatch(() => ran.Add(Thread.CurrentThread.ManagedThreadId));
                GameThreadQueue.Dispatch(() => { throw new InvalidOperationException("task failed"); });
                GameThreadQueue.Dispatch(() => ran.Add(Thread.CurrentThread.ManagedThreadId));
            });
            worker.Start();
            worker.Join();
            Assert.Empty(ran);
            GameThreadQueue.Update();
            Assert.Equal(new[] { Environment.CurrentManagedThreadId, Environment.CurrentManagedThreadId }, ran);
            Assert.Contains(host.Errors, e => e.Contains("task failed"));
            GameThreadQueue.Shutdown();
        }
    }

    [Fact]
    public void PathUtilCopiesAndSplitsPaths()
    {
        using (var host = new TestHost())
        {
            // Normalize gives the forward-slash form that the following string concatenations rely
            // on.
            var root = PathUtil.Normalize(host.Dir);
            PathUtil.CreateDirectoryRecursively(root + "/src/x/y");
            File.WriteAllText(root + "/src/x/y/a.txt", "a");
            File.WriteAllText(root + "/src/b.txt", "b");
            // CopyFiles copies the whole tree and creates the nested x/y directories under dst.
            PathUtil.CopyFiles(root + "/src", root + "/dst");
            Assert.Equal("a", File.ReadAllText(root + "/dst/x/y/a.txt"));
            Assert.Equal("b", File.ReadAllText(root + "/dst/b.txt"));

            Assert.Equal("a/b", PathUtil.GetParentPath("a/b/c"));
            // The second argument counts levels, so 2 strips two segments from a/b/c and leaves a.
            Assert.Equal("a", PathUtil.GetParentPath("a/b/c", 2));
            Assert.Equal("x/y.txt", PathUtil.GetRelativePath("src", "src/x/y.txt"));
            // A path outside the base gives null.
            Assert.Null(PathUtil.GetRelativePath("dst", "src/x/y.txt"));
            Assert.Equal("c", PathUtil.GetFileName("a/b/c.txt"));
            // The extension is dropped by default, and false keeps it.
            Assert.Equal("c.txt", PathUtil.GetFileName("a/b/c.txt", false));
        }
    }

    [Fact]
    public void DbaseConvertsOnTypedReads()
    {
        // The constructor arguments alternate key and value.
        var db = new Dbase("mode", "Loop", "count", 3, "rate", 2.5, "ids", new object[] { 1, 2 },
            "child", new Dictionary<string, object> { { "hp", 10 } });
        // Get<T> converts on read. The string Loop parses to the enum, int 3 widens to float,
        // object[] becomes int[], and a nested dictionary is wrapped as a Dbase.
        Assert.Equal(WrapMode.Loop, db.Get<WrapMode>("mode"));
        Assert.Equal(3f, db.Get<float>("count"));
        Assert.Equal(2.5f, db.Get<float>("rate"));
        Assert.Equal(new[] { 1, 2 }, db.Get<int[]>("ids"));
        Assert.Equal(10, db.Get<Dbase>("child").Get<int>("hp"));
        // A missing key gives default(T) from Get and null from the indexer.
        Assert.Equal(0, db.Get<int>("missing"));
        Assert.Null(db["missing"]);
    }

    [Fact]
    public void ObjectCacheGivesOneIdAnObject()
    {
        var obj = new object();
        // The cache is static, so it is cleared first. null maps to id 0, the first object gets 1,
        // and saving it again returns the same id. ClearAll forgets every id.
        LuaPerfect.ObjectCache.ClearAll();
        Assert.Equal(0, LuaPerfect.ObjectCache.SaveObject(null));
        int id = LuaPerfect.ObjectCache.SaveObject(obj);
        Assert.Equal(1, id);
        Assert.Equal(id, LuaPerfect.ObjectCache.SaveObject(obj));
        Assert.Same(obj, LuaPerfect.ObjectCache.GetObject(id));
        LuaPerfect.ObjectCache.ClearAll();
        Assert.Null(LuaPerfect.ObjectCache.GetObject(id));
    }
}
