// The host's part of the game, what Unity does for it: it registers the two scenes, loads the
// first one, runs frames in real time and quits.
//   dotnet run --project example -- --update-url http://127.0.0.1:8765 --seconds 10
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        string updateUrl = null;
        float seconds = 10f;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--update-url") updateUrl = args[i + 1];
            if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
        }
        ResourceManager.DebugLog = true;
        Scenes.Register(updateUrl);
        SceneManager.LoadScene(0);
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Thread.Sleep(33);
            double now = clock.Elapsed.TotalSeconds;
            Player.Tick((float)(now - last));
            last = now;
        }
        Player.Quit();
    }
}

/// <summary>
/// The objects of the game's two scenes, as the scene files hold them.
/// </summary>
public static class Scenes
{
    public static void Register(string updateUrl)
    {
        Player.RegisterScene(0, "launcher", () => new GameObject("Launcher", typeof(Launcher)));
        Player.RegisterScene(1, "main", () => BuildMain(updateUrl));
    }

    static void BuildMain(string updateUrl)
    {
        var canvas = new GameObject("PreloadCanvas", typeof(RectTransform), typeof(Canvas), typeof(DontDestroyOnLoad));
        var loading = Child(canvas, "Loading");
        Child(loading, "tips").AddComponent<TextMeshProUGUI>();
        Child(loading, "Text").AddComponent<TextMeshProUGUI>();
        Child(loading, "Slider").AddComponent<Slider>();

        // Serialized fields are set before Awake, so the object wakes only once they are.
        var launcher = new GameObject("Launcher");
        launcher.SetActive(false);
        var autoUpdate = launcher.AddComponent<AutoUpdate>();
        if (updateUrl != null) autoUpdate.serverUrl = updateUrl;
        autoUpdate.enabled = false;
        launcher.SetActive(true);

        new GameObject("GameRoot", typeof(GameRoot), typeof(DontDestroyOnLoad));
        new GameObject("Startup", typeof(Startup), typeof(DontDestroyOnLoad));
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
