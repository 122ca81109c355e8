/*
 * Starts the game from its scenes against the local update server that GameRun sets up, then
 * checks the order of the start steps, pausing, a reset back to the launcher and a start that
 * cannot reach the server. Progress is judged by the order of log lines and by the tips label on
 * the PreloadCanvas loading screen.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    /// <summary>
    /// Find on the canvas throws when PreloadCanvas does not exist yet, so callers that poll must
    /// check for the canvas first, as the last fact does with a short-circuit &amp;&amp;.
    /// </summary>
    static TextMeshProUGUI Tips()
    {
        return GameObject.Find("PreloadCanvas").transform.Find("Loading/tips").GetComponent<TextMeshProUGUI>();
    }

    [Fact]
    public void TheGameStartsFromTheLauncherAndQuits()
    {
        using (var game = new GameRun())
        {
            var logs = game.Host.Logs;
            SceneManager.LoadScene(0);
            // Scene 0 is the launcher. After six frames of 0.5 s, three seconds in all, the
            // launcher has loaded but has not yet moved on to main.
            game.Host.Tick(6, 0.5f);
            game.Host.AssertLogged("Scene loaded: launcher");
            Assert.False(game.Host.Logged("Scene loaded: main"));
            game.Host.RunUntil(() => GameRun.Booted, 0.5f);
            // With the server serving the shipped version.txt, the tips label must end on exactly
            // this text.
            Assert.Equal("没有需要更新的内容", Tips().text);
            Player.Quit();
            // IndexOf gives -1 for a missing line, which breaks the chain below for any step after
            // the launcher; the version check line is matched by prefix because it carries more
            // text.
            int launcher = logs.IndexOf("Scene loaded: launcher");
            int main = logs.IndexOf("Scene loaded: main");
            int check = logs.FindIndex(line => line.StartsWith("远程版本文件下载完成"));
            int boot = logs.IndexOf("boot_init");
            int quit = logs.IndexOf("OnApplicationQuit");
            Assert.True(launcher < main && main < check && check < boot && boot < quit, string.Join("\n", logs));
            // The same log also goes to log.txt under persistentDataPath, each line prefixed with
            // its level in brackets.
            var logFile = File.ReadAllText(Path.Combine(Application.persistentDataPath, "log.txt"));
            Assert.Contains("[Log] boot_init", logFile);
            Assert.Contains("[Warning] Lua dir = Lua/64bit", logFile);
        }
    }

    [Fact]
    public void PausingTellsLua()
    {
        using (var game = new GameRun().Boot())
        {
            Player.Pause(true);
            game.Host.AssertLogged("_OnEvent\tEVT_APP_PAUSE\ttrue");
        }
    }

    [Fact]
    public void ResetGameRebootsFromTheLauncher()
    {
        using (var game = new GameRun().Boot())
        {
            var startup = Startup.Instance;
            var canvas = GameObject.Find("PreloadCanvas");
            var root = GameObject.Find("GameRoot");
            // After the reset and one frame, the old Startup, canvas and root all compare equal to
            // null; the game then quits Lua, reloads the launcher and boots a second time.
            root.GetComponent<GameRoot>().ResetGame();
            game.Host.Tick();
            Assert.True(startup == null && canvas == null && root == null);
            game.Host.AssertLogged("OnApplicationQuit");
            game.Host.AssertLogged("Scene loaded: launcher");
            game.Host.RunUntil(() => GameRun.Booted, 0.5f);
            Assert.Equal(2, game.Host.Logs.FindAll(line => line == "boot_init").Count);
        }
    }

    [Fact]
    public void AnUnreachableServerStopsTheStart()
    {
        // serve is false, so the server never starts and every request to it fails.
        using (var game = new GameRun(serve: false))
        {
            SceneManager.LoadScene(1);
            game.Host.RunUntil(() => GameObject.Find("PreloadCanvas") != null && Tips().text == "网络数据异常");
            // Ten more frames show the start stays stopped, with no boot.
            game.Host.Tick(10);
            Assert.False(GameRun.Booted);
            Assert.False(game.Host.Logged("boot_init"));
        }
    }
}
