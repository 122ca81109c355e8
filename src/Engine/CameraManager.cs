/*
 * Keeps static handles to the main camera, a UI camera and the Cinemachine brain, plus a
 * name-keyed registry of virtual cameras. Init must run first, because it fills those handles and
 * registers the virtual cameras. Switching works through priorities alone: the target is raised
 * above the camera the brain reports as active, and the brain blends using the style and time
 * written into its default blend.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;
using Cinemachine;

namespace Engine
{
    public class CameraManager
    {
        public static UnityEngine.Camera MainCamera
        {
            get
            {
                return m_MainCamera;
            }
        }
        
        public static UnityEngine.Camera UICamera
        {
            get
            {
                return m_UICamera;
            }
        }

        public static CinemachineVirtualCamera DefaultVirtualCamera
        {
            get
            {
                // Looked up once by the name "Default" and then cached; the dictionary indexer
                // throws if that name is not registered at first access.
                if (m_DefaultVirtualCamera == null)
                {
                    m_DefaultVirtualCamera = m_VirtualCameraDict["Default"];
                }
                return m_DefaultVirtualCamera;
            }
        }

        public static CinemachineVirtualCamera ActiveVirtualCamera
        {
            get
            {
                return m_CinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
            }
        }

        public static void Init()
        {
            m_MainCamera = Camera.main;
            Transform cameraContainer = m_MainCamera.transform.parent;
            // The UI camera must be a child named "Camera2D" of the parent that also holds the
            // main camera and the virtual cameras.
            m_UICamera = cameraContainer.Find("Camera2D").gameObject.GetComponent<Camera>();
            m_CinemachineBrain = m_MainCamera.GetComponent<CinemachineBrain>();
            // Passing true includes inactive objects, so disabled virtual cameras are registered
            // too; for duplicate names only the first found is kept.
            var cameraArray = cameraContainer.GetComponentsInChildren<CinemachineVirtualCamera>(true);
            foreach (var camera in cameraArray)
            {
                RegisterVirtualCamera(camera.name, camera);
            }
        }

        public static void RegisterVirtualCamera(string name, CinemachineVirtualCamera camera)
        {
            // A duplicate name logs an error and keeps the existing entry, so replacing a camera
            // needs UnRegisterVirtualCamera first.
            if (m_VirtualCameraDict.ContainsKey(name))
            {
                Debug.LogError("虚拟相机(" + name + ")已存在");
                return;
            }

            m_VirtualCameraDict.Add(name, camera);
        }

        public static void UnRegisterVirtualCamera(string name)
        {
            if (!m_VirtualCameraDict.ContainsKey(name))
            {
                Debug.LogError("虚拟相机(" + name + ")不存在");
                return;
            }

            m_VirtualCameraDict.Remove(name);
        }

        public static CinemachineVirtualCamera GetVirtualCamera(string name)
        {
            if (m_VirtualCameraDict.ContainsKey(name))
            {
                return m_VirtualCameraDict[name];
            }
            return null;
        }

        public static void SwitchToCamera(string name, CinemachineBlendDefinition.Style blendStyle = CinemachineBlendDefinition.Style.EaseInOut, float blendTime = 0.5f)
        {
            if (!m_VirtualCameraDict.ContainsKey(name))
            {
                Debug.LogError("无法找到相机(" + name + ")");
                return;
            }
            var virtualCamera = m_VirtualCameraDict[name];

            var currentCamera = m_CinemachineBrain.ActiveVirtualCamera;
            // Switching to the already active camera returns before blend settings or priorities
            // change.
            if (currentCamera as CinemachineVirtualCamera == virtualCamera)
            {
                return;
            }

            // These writes change the brain's default blend, which stays in effect for later
            // switches.
            m_CinemachineBrain.m_DefaultBlend.m_Style = blendStyle;
            m_CinemachineBrain.m_DefaultBlend.m_Time = blendTime;
            // Only the previously active camera is lowered. Example: with A active, switching to B
            // sets A to 10 and B to 100, and the brain blends over 0.5 s with EaseInOut.
            if (currentCamera != null)
                currentCamera.Priority = DEFAULT_CAM_PRIORITY;
            virtualCamera.Priority = ACTIVE_CAM_PRIORITY;
        }

        //设置 multi-channel 的噪点属性
        public void SetCameraNoise(string name, bool enable, string noiseType = "Handheld_normal_mild", float amplitude = 1.0f, float frequency = 1.0f)
        {
            CinemachineVirtualCamera camera = GetVirtualCamera(name);
            CinemachineBasicMultiChannelPerlin channelPerlin = camera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            if (channelPerlin == null)
            {
                return;
            }
            // Enabling only sets the two gains; disabling clears the noise profile and leaves the
            // gains.
            if (enable)
            {
                channelPerlin.m_AmplitudeGain = amplitude;
                channelPerlin.m_FrequencyGain = frequency;
            }
            else
            {
                channelPerlin.m_NoiseProfile = null;
            }
        }

        private static UnityEngine.Camera m_MainCamera;
        private static UnityEngine.Camera m_UICamera;
        private static CinemachineVirtualCamera m_DefaultVirtualCamera;
        private static CinemachineBrain m_CinemachineBrain;
        private static Dictionary<string, CinemachineVirtualCamera> m_VirtualCameraDict = new Dictionary<string, CinemachineVirtualCamera>();
        private const int DEFAULT_CAM_PRIORITY = 10;
        private const int ACTIVE_CAM_PRIORITY = 100;
    }
}
