using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the engine stand-in for a test: collects the log, runs frames, and leaves an empty scene.
/// </summary>
public sealed class TestHost : IDisposable
{
    public readonly List<string> Logs = new List<string>();
    public readonly List<string> Errors = new List<string>();
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    public TestHost()
    {
        Player.Quit();
        Directory.CreateDirectory(Dir);
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.persistentDataPath = Path.Combine(Dir, "persistent");
        Application.logMessageReceived += OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        lock (Logs)
        {
            Logs.Add(condition);
            if (type == LogType.Error || type == LogType.Exception) Errors.Add(condition);
        }
    }

    /// <summary>
    /// Switches to a copy of the shipped StreamingAssets that the test may add to.
    /// </summary>
    public string StreamingAssets()
    {
        var root = Path.Combine(Dir, "StreamingAssets");
        if (Application.streamingAssetsPath != root)
        {
            PathUtil.CopyFiles(PathUtil.Normalize(Application.streamingAssetsPath), PathUtil.Normalize(root));
            Application.streamingAssetsPath = root;
        }
        return root;
    }

    public bool Logged(string text)
    {
        lock (Logs) return Logs.Exists(line => line.Contains(text));
    }

    public void AssertLogged(string text)
    {
        Assert.True(Logged(text), "not logged: " + text + "\nlog:\n" + string.Join("\n", Logs));
    }

    public void Tick(int frames = 1, float dt = 0.1f)
    {
        for (int i = 0; i < frames; i++) Player.Tick(dt);
    }

    /// <summary>
    /// Runs frames of dt seconds until the condition holds, sleeping a little between frames so
    /// that threads and sockets make progress.
    /// </summary>
    public void RunUntil(Func<bool> condition, float dt = 0.1f, int timeoutMs = 10000)
    {
        var end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out; log:\n" + string.Join("\n", Logs));
            Player.Tick(dt);
            Thread.Sleep(5);
        }
    }

    public void Dispose()
    {
        Player.Quit();
        Application.logMessageReceived -= OnLog;
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

/// <summary>
/// Starts the game the way the example does, against an update server of its own on 127.0.0.1
/// serving version.txt (the shipped version unless given) and the given files.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly TestHost Host = new TestHost();
    public readonly string ServerDir;
    public readonly string Url;
    readonly UpdateServer m_Server;

    public GameRun(string version = null, bool serve = true, params (string name, byte[] bytes)[] files)
    {
        ServerDir = Path.Combine(Host.Dir, "server");
        Directory.CreateDirectory(ServerDir);
        File.WriteAllText(Path.Combine(ServerDir, "version.txt"), version ?? File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "version.txt")));
        foreach (var file in files) File.WriteAllBytes(Path.Combine(ServerDir, file.name), file.bytes);
        int port = FreePort();
        m_Server = new UpdateServer(ServerDir, port);
        if (serve) m_Server.Start();
        Url = "http://127.0.0.1:" + port;
        Scenes.Register(Url);
    }

    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static bool Booted { get { return Startup.Instance != null && Startup.Instance.m_AllInit; } }

    /// <summary>
    /// Loads the main scene and runs frames until the game has booted.
    /// </summary>
    public GameRun Boot()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Host.RunUntil(() => Booted);
        return this;
    }

    /// <summary>
    /// Ships an extra Lua file in the Lua bundle, under Assets/Media/Lua/64bit/.
    /// </summary>
    public GameRun AddLua(string path, string code)
    {
        var root = Host.StreamingAssets();
        var asset = "Assets/Media/Lua/64bit/" + path + ".bytes";
        PathUtil.CreateDirectoryRecursively(PathUtil.GetParentPath(PathUtil.Normalize(Path.Combine(root, "lua", asset))));
        File.WriteAllText(Path.Combine(root, "lua", asset), code);
        var manifestPath = Path.Combine(root, "assets_manifest.json");
        var manifest = Json.RestoreFrom<Dictionary<string, object>>(File.ReadAllText(manifestPath));
        ((Dictionary<string, object>)manifest["assets"])[asset] = 0;
        File.WriteAllText(manifestPath, Json.SaveTo(manifest));
        return this;
    }

    /// <summary>
    /// Makes the body the Lua _OnEvent(id, a, b, c) that Engine.EventSystem calls.
    /// </summary>
    public void OnEvent(string body)
    {
        LuaManager.DoString("function _OnEvent(id, a, b, c) " + body + " end", "test");
        Engine.EventSystem.SetLuaFunction(Lua.GetFunction("_OnEvent"));
    }

    public LuaInterface.LuaState Lua { get { return Startup.Instance.GetComponent<LuaInterface.LuaLooper>().luaState; } }

    public void Dispose()
    {
        Host.Dispose();
        m_Server.Stop();
    }
}
