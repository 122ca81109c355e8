/*
 * Exercises the Lua side of the game: most facts boot the full game through GameRun, then drive
 * LuaManager, the event system or frames and check the captured log lines. Each run sits in a
 * using block, so disposing it quits the player and removes the host's temp directory. Parallel
 * runs are disabled for the assembly, so facts touching static state such as LuaManager and
 * Startup.Instance run one after another. The hotfix fact builds a bare LuaState against a
 * TestHost directory and disposes that state itself in a finally block.
 */
using System.IO;
using LuaInterface;
using UnityEngine;
using Xunit;

public class LuaTests
{
    [Fact]
    public void BootRunsTheBootFileFromTheLuaBundle()
    {
        // Boot loads scene 1 and runs frames until Startup reports m_AllInit, so every call below
        // meets a Lua state that has finished booting.
        using (var game = new GameRun().Boot())
        {
            game.Host.AssertLogged("boot_init");
            // Either 64-bit value passes, so the fact holds on both x86_64 and ARM machines.
            Assert.True(game.Host.Logged("Android Arch = x86_64") || game.Host.Logged("Android Arch = aarch64"));
            Assert.Equal("Lua/64bit", LuaConst.assetsDir);
        }
    }

    [Fact]
    public void EventSystemSendReachesTheLuaOnEvent()
    {
        using (var game = new GameRun().Boot())
        {
            // The C# null reaches Lua as nil and true as true, and print joins its arguments with
            // tabs, so this one log line checks both argument order and conversion.
            Engine.EventSystem.Send("X", 1, "a", null, true);
            game.Host.AssertLogged("_OnEvent\tX\t1\ta\tnil\ttrue");
        }
    }

    [Fact]
    public void DoStringRunsAChunkAndReportsLuaErrors()
    {
        using (var game = new GameRun().Boot())
        {
            // print separates its arguments with a tab, so 'sum' and 3 log as sum, a tab, then 3.
            LuaManager.DoString("print('sum', 1 + 2)", "test");
            game.Host.AssertLogged("sum\t3");
            // Both runtime errors and syntax errors surface as LuaException, with Lua's own
            // message kept in Message.
            var e = Assert.Throws<LuaException>(() => LuaManager.DoString("local t = nil; print(t.x)", "test"));
            Assert.Contains("attempt to index local 't' (a nil value)", e.Message);
            e = Assert.Throws<LuaException>(() => LuaManager.DoString("print(", "test"));
            Assert.Contains("unexpected symbol", e.Message);
        }
    }

    [Fact]
    public void TheOpenedLibrariesCanBeRequired()
    {
        using (var game = new GameRun().Boot())
        {
            // cjson.safe returns nil on the malformed '[' instead of raising, so the comparison
            // prints true; lpeg.match returns the position after the match, 3 for 'ab' in 'abc'.
            LuaManager.DoString(@"
                local cjson = require 'cjson'
                print('json', cjson.encode({ a = { 1, 2 } }), require('cjson.safe').decode('[') == nil)
                print('lpeg', lpeg.match(lpeg.P('ab'), 'abc'))
                print('empty', type(require 'pb'), type(require 'struct'), type(require 'cmsgpack'), type(require 'cmsgpack.safe'))
                print('socket', type(require('socket.core').gettime()), type(require('mime.core').b64), type(require('socket').connect))", "test");
            game.Host.AssertLogged("json\t{\"a\":[1,2]}\ttrue");
            game.Host.AssertLogged("lpeg\t3");
            // These modules only need to load as tables here.
            game.Host.AssertLogged("empty\ttable\ttable\ttable\ttable");
            game.Host.AssertLogged("socket\tnumber\tfunction\tfunction");
            // ResourceManager logs a line naming asset_manifest.json for assets it cannot find, so
            // no such line means no require fell through to a failed manifest lookup.
            Assert.DoesNotContain(game.Host.Logs, line => line.Contains("asset_manifest.json"));
            game.Host.AssertLogged("open lua socket");
        }
    }

    [Fact]
    public void HotfixCodeRunsInsteadOfTheFile()
    {
        using (var host = new TestHost())
        {
            var state = new LuaState();
            try
            {
                new LuaResLoader();
                // The search path points at the host directory so the Main.lua written next is
                // read from disk.
                state.AddSearchPath(host.Dir);
                File.WriteAllText(Path.Combine(host.Dir, "Main.lua"), "print('from disk')");
                new GameObject("Startup", typeof(Startup));
                state.DoFile("Main.lua");
                host.AssertLogged("from disk");
                // Once a hotfix is registered for a name, DoFile runs that code in place of the
                // file on disk.
                LuaUtil.SetHotfix("Main.lua", "print('hotfixed')");
                state.DoFile("Main.lua");
                host.AssertLogged("hotfixed");
                // The hotfix covers only its own name; a file that exists neither way still
                // throws.
                Assert.Throws<LuaException>(() => state.DoFile("Missing.lua"));
                state.Start();
                state.DoString("require 'Main'");
                // require 'Main' resolves to the hotfix as well, so exactly two hotfixed lines
                // appear: one from the DoFile above and one from this require.
                Assert.Equal(2, host.Logs.FindAll(line => line == "hotfixed").Count);
            }
            finally
            {
                state.Dispose();
            }
        }
    }

    [Fact]
    public void LooperAndCoroutinesRunWithTheFrames()
    {
        using (var game = new GameRun().Boot())
        {
            // Update counts the frames the looper drives, and the coroutine blocks in
            // WaitForSeconds(1) between its two prints.
            LuaManager.DoString(@"
                function Update(dt) frames = (frames or 0) + 1 end
                coroutine.wrap(function() print('before') WaitForSeconds(1) print('after', frames > 1) end)()", "test");
            game.Host.AssertLogged("before");
            // Five frames of 0.1 s make 0.5 s, short of the one-second wait; six more bring the
            // total to 1.1 s and let the coroutine resume.
            game.Host.Tick(5, 0.1f);
            Assert.False(game.Host.Logged("after"));
            game.Host.Tick(6, 0.1f);
            game.Host.AssertLogged("after\ttrue");
            // Outside a coroutine, WaitForSeconds cannot yield and throws.
            Assert.Throws<LuaException>(() => LuaManager.DoString("WaitForSeconds(1)", "test"));
        }
    }

    [Fact]
    public void ShutdownCallsOnApplicationQuitAndClosesTheState()
    {
        using (var game = new GameRun().Boot())
        {
            // The state is kept before Shutdown so its L pointer can still be checked after
            // closing.
            var state = game.Lua;
            LuaManager.Shutdown();
            game.Host.AssertLogged("OnApplicationQuit");
            Assert.Equal(System.IntPtr.Zero, state.L);
            // The LuaLooper is gone only after a frame has run, hence the tick before the check.
            game.Host.Tick();
            Assert.Null(Startup.Instance.GetComponent<LuaLooper>());
        }
    }
}
