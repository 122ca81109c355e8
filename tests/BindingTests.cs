/*
 * Checks the Lua bindings of game and engine types from inside a booted GameRun. Scripts run
 * either directly through LuaManager.DoString or through game.OnEvent, whose script is started by
 * Engine.EventSystem.Send("T", ...) with the sent values as a, b and c. Results come back as
 * tab-separated print lines that Host.AssertLogged matches. Bindings are called with good
 * arguments and through pcall with bad ones, so each binding error is checked as returned message
 * text.
 */
using System;
using Cinemachine;
using LuaInterface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BindingTests
{
    [Fact]
    public void Md5EncodesFromLua()
    {
        using (var game = new GameRun().Boot())
        {
            // Md5.Encode from Lua prints the same digest as the C# call; a table argument, or a
            // constructor call with a number, fails inside pcall with the binding's message.
            LuaManager.DoString("print('md5', Md5.Encode('abc')) print('bad', pcall(Md5.Encode, {})) print('new', pcall(Md5.New, 1))", "test");
            game.Host.AssertLogged("md5\t" + Md5.Encode("abc"));
            game.Host.AssertLogged("bad\tfalse\tinvalid arguments to method: Md5.Encode");
            game.Host.AssertLogged("new\tfalse\tinvalid arguments to ctor method: Md5.New");
        }
    }

    [Fact]
    public void LuaUtilListsFindsAndPatchesFromLua()
    {
        using (var game = new GameRun().AddLua("ui/Login.lua", "print('login')").Boot())
        {
            var root = new GameObject("Root");
            var hidden = new GameObject("C");
            hidden.transform.SetParent(root.transform);
            hidden.SetActive(false);
            // Runs when T is sent, with root's transform as a. The hidden child C is found only
            // when the third argument is true, GetLuaFiles('ui') lists Login without its folder or
            // extension, and after SetHotfix, clearing package.loaded makes the second require
            // load the patched source.
            game.OnEvent(@"
                print('files', table.concat(LuaUtil.GetLuaFiles('ui'), ','))
                print('find', LuaUtil.Find(a, 'C'), tostring(LuaUtil.Find(a, 'C', true)))
                require 'ui.Login'
                LuaUtil.SetHotfix('ui/Login.lua', ""print('patched')"")
                package.loaded['ui.Login'] = nil
                require 'ui.Login'
                print('new', type(LuaUtil.New()), pcall(LuaUtil.New, 1))
                print('find?', pcall(LuaUtil.Find, a))
                print('files?', pcall(LuaUtil.GetLuaFiles))");
            Engine.EventSystem.Send("T", root.transform);
            game.Host.AssertLogged("files\tLogin");
            game.Host.AssertLogged("find\tnil\tC (UnityEngine.Transform)");
            game.Host.AssertLogged("login");
            game.Host.AssertLogged("patched");
            game.Host.AssertLogged("new\tuserdata\tfalse\tinvalid arguments to ctor method: LuaUtil.New");
            game.Host.AssertLogged("find?\tfalse\tinvalid arguments to method: LuaUtil.Find");
            game.Host.AssertLogged("files?\tfalse\tno overload for method takes '0' arguments");
        }
    }

    [Fact]
    public void NetworkIsReachedFromLua()
    {
        using (var game = new GameRun().Boot())
        {
            using (var peer = new Peer())
            {
                // The peer accepts after Connect is issued, and RunUntil keeps the host running
                // until the open event for the lua connection is logged.
                LuaManager.DoString("Network.Connect('127.0.0.1', " + peer.Port + ", 'lua')", "test");
                peer.Accept();
                game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\tlua\topen"));
                LuaManager.DoString("Network.Send('lua', 'hi') Network.EnableDebugInfo(true) print('bool', pcall(Network.EnableDebugInfo, 1))", "test");
                // Send on the lua connection writes a twelve-byte frame ending in the bytes of hi;
                // EnableDebugInfo(true) raises a debug event, and a number in its place fails the
                // boolean check.
                Assert.Equal(new byte[] { (byte)'Z', (byte)'M', 0, 0, 0, 0, 0, 0, 0, 2, (byte)'h', (byte)'i' }, peer.Read(12));
                game.Host.AssertLogged("_OnEvent\tEID_NETWORK_DEBUG_ENABLE\ttrue");
                game.Host.AssertLogged("bool\tfalse\tbad argument #1 (boolean expected, got number)");

                // The queued event reaches _OnEvent as a close for other with reason gone;
                // Disconnect closes the socket, so the peer's read returns 0 bytes.
                LuaManager.DoString("Network.EnqueueEvent('other', nil, 3, 'gone') Network.Disconnect('lua')", "test");
                game.Host.RunUntil(() => game.Host.Logged("_OnEvent\tEID_NETWORK_EVENT\tother\tclose\tgone"));
                Assert.Equal(0, peer.Client.GetStream().Read(new byte[1], 0, 1));
                LuaManager.DoString("Network.Shutdown() Network.Init()", "test");
            }
        }
    }

    [Fact]
    public void CameraManagerIsReachedFromLua()
    {
        using (var game = new GameRun().Boot())
        {
            var cameras = CameraTests.Rig();
            var standard = cameras[0];
            var boss = cameras[1];
            var main = Camera.main.gameObject;
            var noise = boss.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            var brain = main.GetComponent<CinemachineBrain>();

            game.OnEvent(@"
                local CM = Engine.CameraManager
                CM.Init()
                print('cam', CM.MainCamera == a, CM.GetVirtualCamera('Boss') == b, CM.GetVirtualCamera('None'))
                CM.SwitchToCamera('Boss', c, 1.5)
                print('ro', pcall(function() CM.MainCamera = nil end))
                print('args', pcall(CM.SwitchToCamera))
                CM.New():SetCameraNoise('Boss', true, 'Handheld', 2, 3)");
            Engine.EventSystem.Send("T", main.GetComponent<Camera>(), boss, CinemachineBlendDefinition.Style.Linear);
            game.Host.AssertLogged("cam\ttrue\ttrue\tnil");
            // Switching to Boss gives it priority 100 and sets the brain's default blend to the
            // sent style with a time of 1.5.
            Assert.Equal(100, boss.Priority);
            Assert.Equal(CinemachineBlendDefinition.Style.Linear, brain.m_DefaultBlend.m_Style);
            Assert.Equal(1.5f, brain.m_DefaultBlend.m_Time);
            game.Host.AssertLogged(":6: property 'MainCamera' is read-only");
            game.Host.AssertLogged("args\tfalse\tinvalid arguments to method: Engine.CameraManager.SwitchToCamera");
            Assert.Equal(2f, noise.m_AmplitudeGain);
            Assert.Equal(3f, noise.m_FrequencyGain);

            // Switching to Default lifts standard to 100, drops boss to 10 and sets EaseIn on the
            // blend, and SetCameraNoise with false clears the noise profile.
            LuaManager.DoString("Engine.CameraManager.SwitchToCamera('Default', 2) Engine.CameraManager.New():SetCameraNoise('Boss', false)", "test");
            Assert.Equal(100, standard.Priority);
            Assert.Equal(10, boss.Priority);
            Assert.Equal(CinemachineBlendDefinition.Style.EaseIn, brain.m_DefaultBlend.m_Style);
            Assert.Null(noise.m_NoiseProfile);
            // Registering Alias makes GetVirtualCamera return boss under the new name; the alias
            // is unregistered before the test ends.
            LuaManager.DoString("Engine.CameraManager.SwitchToCamera('Boss') Engine.CameraManager.RegisterVirtualCamera('Alias', Engine.CameraManager.GetVirtualCamera('Boss'))", "test");
            Assert.Equal(100, boss.Priority);
            Assert.Same(boss, Engine.CameraManager.GetVirtualCamera("Alias"));
            Engine.CameraManager.UnRegisterVirtualCamera("Alias");
        }
    }

    [Fact]
    public void EnginePropertiesAndMethodsAreReachedFromLua()
    {
        using (var game = new GameRun().Boot())
        {
            var asset = new TMP_Asset();
            var material = new Material();
            game.OnEvent(@"
                print('wrap', UnityEngine.WrapMode.Loop == UnityEngine.WrapMode.IntToEnum(2), tostring(UnityEngine.WrapMode.Once))
                a.hashCode = 5
                a.material = b
                a.materialHashCode = 6.9
                print('tmp', a.hashCode, a.material == b, a.materialHashCode, a.instanceID == c)
                print('ro', pcall(function() a.instanceID = 1 end))
                print('bad', pcall(function() a.material = a end))");
            Engine.EventSystem.Send("T", asset, material, asset.GetInstanceID());
            game.Host.AssertLogged("wrap\ttrue\tOnce");
            game.Host.AssertLogged("tmp\t5\ttrue\t6\ttrue");
            Assert.Equal(5, asset.hashCode);
            Assert.Same(material, asset.material);
            game.Host.AssertLogged(":7: property 'instanceID' is read-only");
            // Assigning a TMP_Asset to material fails on argument #2, the value, since the object
            // itself is argument #1.
            game.Host.AssertLogged("bad\tfalse\tbad argument #2 (UnityEngine.Material expected, got TMPro.TMP_Asset)");

            var group = new GameObject("List", typeof(RectTransform)).AddComponent<VerticalLayoutGroup>();
            ((RectTransform)group.transform).sizeDelta = new Vector2(100, 100);
            group.spacing = 5;
            var first = new GameObject("First", typeof(RectTransform)).transform as RectTransform;
            var second = new GameObject("Second", typeof(RectTransform)).transform as RectTransform;
            first.sizeDelta = new Vector2(80, 30);
            second.sizeDelta = new Vector2(60, 20);
            first.SetParent(group.transform);
            second.SetParent(group.transform);
            // Runs the four layout steps in order; a == b is false for two distinct groups, and
            // SetLayoutVertical called without self finds no overload.
            game.OnEvent(@"
                a:CalculateLayoutInputHorizontal() a:CalculateLayoutInputVertical() a:SetLayoutHorizontal() a:SetLayoutVertical()
                print('layout', a == a, a == b, pcall(a.SetLayoutVertical))");
            Engine.EventSystem.Send("T", group, new GameObject("Other", typeof(RectTransform)).AddComponent<VerticalLayoutGroup>());
            game.Host.AssertLogged("layout\ttrue\tfalse\tfalse\tno overload for method takes '0' arguments");
            // Height is 30 + 20 + 5 spacing = 55, and width is the larger child, 80. With the
            // group's rect from -50 to 50 and pivots of 0.5, first sits at x = -50 + 80 * 0.5 =
            // -10 and y = 50 - 30 * 0.5 = 35; top then drops by 35 to 15, so second sits at -50 +
            // 30 = -20 and 15 - 10 = 5.
            Assert.Equal(55f, group.preferredHeight);
            Assert.Equal(80f, group.preferredWidth);
            Assert.Equal(new Vector2(-10, 35), first.anchoredPosition);
            Assert.Equal(new Vector2(-20, 5), second.anchoredPosition);
        }
    }

    [Fact]
    public void EventObjectConstructorAndFieldAreReachedFromLua()
    {
        using (var game = new GameRun().Boot())
        {
            var ev = new EventObject(typeof(Action));
            var ctor = new LuaConstructor(typeof(TMP_Asset).GetConstructor(Type.EmptyTypes));
            var field = new LuaField(typeof(TMP_Asset).GetField("hashCode"));
            // a is the event, b the constructor and c the field. a + fired returns a itself and
            // records Add with a delegate that calls fired; b:Call builds a TMP_Asset that c sets
            // and reads; after b:Destroy, b is no longer taken as a LuaConstructor.
            game.OnEvent(@"
                local fired = function() print('fired') end
                print('add', a + fired == a)
                local asset = b:Call()
                c:Set(asset, 42)
                print('field', c:Get(asset), asset.hashCode)
                print('args', pcall(b.Call, b, 1))
                b:Destroy()
                print('gone', pcall(b.Call, b))");
            Engine.EventSystem.Send("T", ev, ctor, field);
            Assert.Equal(EventOp.Add, ev.op);
            ((Action)ev.func)();
            game.Host.AssertLogged("add\ttrue");
            game.Host.AssertLogged("fired");
            game.Host.AssertLogged("field\t42\t42");
            game.Host.AssertLogged("args\tfalse\tno overload for method takes '2' arguments");
            game.Host.AssertLogged("gone\tfalse\tbad argument #1 (LuaInterface.LuaConstructor expected, got userdata)");

            game.OnEvent("local e = a - function(s) print('got', s) end");
            // The type is changed before Send runs the script, so the delegate built by a -
            // function is an Action<string> that passes x on to the Lua function.
            ev.type = typeof(Action<string>);
            Engine.EventSystem.Send("T", ev);
            Assert.Equal(EventOp.Sub, ev.op);
            ((Action<string>)ev.func)("x");
            game.Host.AssertLogged("got\tx");
        }
    }
}
