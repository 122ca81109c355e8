/*
 * Checks CameraManager against a camera rig built in code. Rig resets the manager's static camera
 * table and default camera through reflection. It then builds a main camera with a brain, a UI
 * camera and three virtual cameras, and each test calls Init before using the manager. Rig must
 * run before Init, because Init registers whatever objects exist at that moment. The tests cover
 * how Init finds the cameras, name registration, switching with blends and priorities, and noise
 * settings.
 */
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using Engine;
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Builds the camera rig a scene holds: a container with the main camera and its brain, the
    /// Camera2D UI camera and the virtual cameras Default, Boss (with noise) and an inactive Far.
    /// CameraManager keeps its cameras in statics, so they are emptied first, as in a new process.
    /// </summary>
    internal static CinemachineVirtualCamera[] Rig()
    {
        // Both fields are private statics. Without this reset, cameras from an earlier test would
        // stay registered. Because a taken name keeps its first camera, the new rig's cameras
        // would then be ignored.
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        ((Dictionary<string, CinemachineVirtualCamera>)typeof(CameraManager).GetField("m_VirtualCameraDict", statics).GetValue(null)).Clear();
        typeof(CameraManager).GetField("m_DefaultVirtualCamera", statics).SetValue(null, null);
        var rig = new GameObject("Cameras");
        var main = new GameObject("Main Camera", typeof(Camera), typeof(CinemachineBrain));
        main.tag = "MainCamera";
        main.transform.SetParent(rig.transform);
        new GameObject("Camera2D", typeof(Camera)).transform.SetParent(rig.transform);
        var cameras = new CinemachineVirtualCamera[3];
        var names = new[] { "Default", "Boss", "Far" };
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i] = new GameObject(names[i]).AddComponent<CinemachineVirtualCamera>();
            cameras[i].transform.SetParent(rig.transform);
        }
        // Only Boss gets a noise component. This lets the noise test show that a camera without
        // one is left without one.
        cameras[1].AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_NoiseProfile = new NoiseSettings();
        // Far is inactive so the first test can show that Init still registers inactive cameras.
        cameras[2].gameObject.SetActive(false);
        return cameras;
    }

    [Fact]
    public void InitFindsTheCamerasOfTheRig()
    {
        using (new TestHost())
        {
            var cameras = Rig();
            CameraManager.Init();
            Assert.Equal("Main Camera", CameraManager.MainCamera.name);
            Assert.Equal("Camera2D", CameraManager.UICamera.name);
            // The camera named Default becomes the default virtual camera, and the inactive Far
            // can still be looked up by name.
            Assert.Same(cameras[0], CameraManager.DefaultVirtualCamera);
            Assert.Same(cameras[2], CameraManager.GetVirtualCamera("Far"));
        }
    }

    [Fact]
    public void RegistrationKeepsTheFirstCameraOfAName()
    {
        using (var host = new TestHost())
        {
            var cameras = Rig();
            CameraManager.Init();
            // Registering a name that is already taken logs the duplicate line and keeps the first
            // camera. Unregistering a name twice logs on the second call instead of throwing.
            CameraManager.RegisterVirtualCamera("Boss", cameras[0]);
            host.AssertLogged("虚拟相机(Boss)已存在");
            Assert.Same(cameras[1], CameraManager.GetVirtualCamera("Boss"));
            CameraManager.UnRegisterVirtualCamera("Boss");
            Assert.Null(CameraManager.GetVirtualCamera("Boss"));
            CameraManager.UnRegisterVirtualCamera("Boss");
            host.AssertLogged("虚拟相机(Boss)不存在");
        }
    }

    [Fact]
    public void SwitchToCameraMakesTheTargetLiveWithTheGivenBlend()
    {
        using (var host = new TestHost())
        {
            var cameras = Rig();
            CameraManager.Init();
            var brain = CameraManager.MainCamera.GetComponent<CinemachineBrain>();
            CameraManager.SwitchToCamera("Boss", CinemachineBlendDefinition.Style.Linear, 2f);
            Assert.Same(cameras[1], CameraManager.ActiveVirtualCamera);
            // After the switch the target holds priority 100 and the other camera 10, so the brain
            // picks the target.
            Assert.Equal(10, cameras[0].Priority);
            Assert.Equal(100, cameras[1].Priority);
            Assert.Equal(CinemachineBlendDefinition.Style.Linear, brain.m_DefaultBlend.m_Style);
            Assert.Equal(2f, brain.m_DefaultBlend.m_Time);

            // Switching to the camera that is already live leaves the brain's blend unchanged. An
            // unknown name logs and leaves the live camera as it was.
            CameraManager.SwitchToCamera("Boss", CinemachineBlendDefinition.Style.Cut, 0f);
            Assert.Equal(CinemachineBlendDefinition.Style.Linear, brain.m_DefaultBlend.m_Style);
            CameraManager.SwitchToCamera("None");
            host.AssertLogged("无法找到相机(None)");
            Assert.Same(cameras[1], CameraManager.ActiveVirtualCamera);

            // Even with every virtual camera component disabled, the switch still raises Default's
            // priority to 100.
            foreach (var camera in cameras) camera.enabled = false;
            CameraManager.SwitchToCamera("Default");
            Assert.Equal(100, cameras[0].Priority);
        }
    }

    [Fact]
    public void SetCameraNoiseSetsTheGainsOrClearsTheProfile()
    {
        using (new TestHost())
        {
            var cameras = Rig();
            CameraManager.Init();
            var noise = cameras[1].GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            // SetCameraNoise is an instance method, but a fresh manager finds Boss, so it reads
            // the shared tables that Init filled.
            new CameraManager().SetCameraNoise("Boss", true, "Handheld", 2f, 3f);
            Assert.Equal(2f, noise.m_AmplitudeGain);
            Assert.Equal(3f, noise.m_FrequencyGain);
            Assert.NotNull(noise.m_NoiseProfile);
            new CameraManager().SetCameraNoise("Boss", false);
            Assert.Null(noise.m_NoiseProfile);
            // Default has no noise component, and enabling noise on it does not add one.
            new CameraManager().SetCameraNoise("Default", true, "Handheld", 2f, 3f);
            Assert.Null(cameras[0].GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>());
        }
    }
}
