// Stand-in for the Unity engine: cameras, renderers, assets, attributes and small engine types.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera looking down +z.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.s_Scene)
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    var camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // Treats the camera as orthographic with a fixed aspect, where Unity also handles
            // perspective cameras and takes the aspect from the screen. For example, with size 5 a
            // point 8.89 units to the right gives x = 8.89 / 17.78 + 0.5 = 1.
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;

        /// <summary>
        /// The sprite's size in world units, centred on the object.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                // Ignores the sprite's pivot and the object's scale and rotation, which Unity's
                // world-space bounds include.
                var size = sprite == null ? Vector2.zero : sprite.rect.size / sprite.pixelsPerUnit;
                return new Bounds(transform.position, size);
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Material : Object
    {
    }

    public class AnimationCurve
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public byte[] bytes { get { return m_Bytes; } }

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
    }

    /// <summary>
    /// A sprite is its rect in a texture of the same size, its border (left, bottom, right, top)
    /// and its pixels per unit.
    /// </summary>
    public class Sprite : Object
    {
        public Rect rect;
        public Vector4 border;
        public float pixelsPerUnit = 100f;
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] m_Types;

        public RequireComponent(Type requiredComponent) { m_Types = new[] { requiredComponent }; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always reports done and full progress, where Unity reports the real loading state.
        /// </summary>
        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }
    }

    /// <summary>
    /// Device stand-in for the Android bridge: answers the calls the game makes on this machine.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// Paths handed to ApkUtils.installApk, in order.
        /// </summary>
        public static readonly List<string> installedApks = new List<string>();

        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        /// <summary>
        /// Only the few calls below get an answer and any other call throws a plain Exception,
        /// where Unity passes the call on to the Java object.
        /// </summary>
        public T Call<T>(string methodName, params object[] args)
        {
            if (methodName == "getApplicationContext") return (T)(object)new AndroidJavaObject("android.content.Context");
            throw new Exception(string.Format("java.lang.NoSuchMethodError: {0}.{1}", m_ClassName, methodName));
        }

        public T GetStatic<T>(string fieldName)
        {
            if (m_ClassName == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity") return (T)(object)new AndroidJavaObject("android.app.Activity");
            throw new Exception(string.Format("java.lang.NoSuchFieldError: {0}.{1}", m_ClassName, fieldName));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (m_ClassName == "java.lang.System" && methodName == "getProperty" && (string)args[0] == "os.arch")
            {
                switch (System.Runtime.InteropServices.RuntimeInformation.OSArchitecture)
                {
                    case System.Runtime.InteropServices.Architecture.X64: return (T)(object)"x86_64";
                    case System.Runtime.InteropServices.Architecture.Arm64: return (T)(object)"aarch64";
                    case System.Runtime.InteropServices.Architecture.X86: return (T)(object)"i686";
                    default: return (T)(object)"armv7l";
                }
            }
            throw new Exception(string.Format("java.lang.NoSuchMethodError: {0}.{1}", m_ClassName, methodName));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            if (m_ClassName == "com.jaldelio.tools.install.ApkUtils" && methodName == "installApk")
            {
                Debug.Log("[Android] installApk " + args[1]);
                installedApks.Add((string)args[1]);
                return;
            }
            throw new Exception(string.Format("java.lang.NoSuchMethodError: {0}.{1}", m_ClassName, methodName));
        }

        /// <summary>
        /// Releases nothing, where Unity frees the Java reference here.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

// The game names it Sprites.DataUtility from outside any namespace.
namespace Sprites
{
    using UnityEngine;

    public static class DataUtility
    {
        /// <summary>
        /// The UV rect inside the sprite's border: (left, bottom, right, top).
        /// </summary>
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var r = sprite.rect;
            // Treats the texture as the same size as the rect, where Unity divides by the
            // texture's size. For example, a 100 by 50 rect with border (10, 5, 20, 10) gives
            // (0.1, 0.1, 0.8, 0.8).
            return new Vector4(sprite.border.x / r.width, sprite.border.y / r.height, 1f - sprite.border.z / r.width, 1f - sprite.border.w / r.height);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }

        public void RemoveListener(UnityAction<T0> call) { m_Listeners.Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in m_Listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.Networking
{
}
