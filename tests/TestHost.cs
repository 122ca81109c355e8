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

    public bool Logged(string text)
    {
        lock (Logs) return Logs.Exists(line => line.Contains(text));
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
