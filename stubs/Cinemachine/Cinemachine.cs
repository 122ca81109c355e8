// Stand-in for the Cinemachine camera package (plain): virtual cameras with a priority, and a brain
// whose active camera is the live one of highest priority.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class NoiseSettings : ScriptableObject
    {
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public interface ICinemachineCamera
    {
        int Priority { get; set; }
    }

    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        public int Priority { get; set; } = 10;

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase { return GetComponent<T>(); }

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase { return gameObject.AddComponent<T>(); }
    }

    public struct CinemachineBlendDefinition
    {
        public enum Style
        {
            Cut,
            EaseInOut,
            EaseIn,
            EaseOut,
            HardIn,
            HardOut,
            Linear,
            Custom,
        }

        public Style m_Style;
        public float m_Time;
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend;

        /// <summary>
        /// The enabled virtual camera on an active object with the highest Priority; the first
        /// found wins a tie.
        /// </summary>
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCamera best = null;
                foreach (var go in GameObject.s_Scene)
                {
                    var camera = go.GetComponent<CinemachineVirtualCamera>();
                    if (camera != null && camera.isActiveAndEnabled && (best == null || camera.Priority > best.Priority)) best = camera;
                }
                return best;
            }
        }
    }
}
