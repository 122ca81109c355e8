using LuaInterface;
using UnityEngine;
using Xunit;

public class LuaTests
{
    [Fact]
    public void Smoke()
    {
        using (var host = new TestHost())
        {
            var go = new GameObject("Startup", typeof(Startup));
            Startup.Instance.useLuaAssetbundle = true;
            ResourceManager.Init();
            LuaManager.Init(Startup.Instance, "Bootstrap.lua");
            Assert.True(host.Logged("boot_init"));
            Engine.EventSystem.Send("X", 1, "a");
            Assert.True(host.Logged("_OnEvent\tX\t1\ta"));
            LuaManager.DoString("local cjson = require 'cjson' print(cjson.encode({1,2}))", "t");
            Assert.True(host.Logged("[1,2]"));
            var e = Assert.Throws<LuaException>(() => LuaManager.DoString("error('boom')", "t"));
            Assert.Contains("boom", e.Message);
            LuaManager.Shutdown();
            Assert.True(host.Logged("OnApplicationQuit"));
        }
    }
}
