// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour). A plain in-memory scene graph driven by UnityEngine.Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = Interlocked.Increment(ref s_NextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public int GetInstanceID() { return m_InstanceID; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return m_InstanceID; }

        public override string ToString() { return string.Format("{0} ({1})", name, GetType().FullName); }

        public static Object Instantiate(Object original) { return Instantiate(original, null); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        /// <summary>
        /// A GameObject (or a component's GameObject) is copied with its children and components;
        /// the copy enters the scene under parent. Other objects are copied field by field.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                var source = original as GameObject ?? ((Component)original).gameObject;
                var clone = source.CloneHierarchy();
                clone.name = source.name + "(Clone)";
                clone.EnterScene(parent);
                if (original is GameObject) return clone;
                return clone.m_Components[source.m_Components.IndexOf((Component)original)];
            }
            // Makes a shallow copy, so reference fields such as lists are shared with the
            // original. The readonly instance ID is copied as well, so the copy has the original's
            // ID and hash code, where Unity makes a deep serialized copy with a new ID.
            var copy = (Object)original.MemberwiseClone();
            copy.m_Destroyed = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Player.DestroyLater(obj);
        }

        /// <summary>
        /// Marks the root of the target's hierarchy to survive scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its root here, where Unity accepts only root objects for this
            // call.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_DontDestroyOnLoad;
        bool m_ActiveSelf = true;
        bool m_InScene;

        /// <summary>
        /// Accepts any string as a tag, where Unity throws when a tag that is not defined is set.
        /// </summary>
        public string tag = "Untagged";

        public Transform transform { get { return (Transform)m_Components[0]; } }

        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>
        /// An object outside the scene is an asset (a prefab from a bundle): it is never found,
        /// updated or woken until it is instantiated.
        /// </summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            var transform = new Transform();
            transform.Attach(this);
            m_Components.Add(transform);
            m_InScene = inScene;
            if (inScene) s_Scene.Add(this);
        }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_InScene && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            bool before = activeInHierarchy;
            m_ActiveSelf = value;
            if (before != activeInHierarchy) PropagateActive(!before);
        }

        internal void PropagateActive(bool active)
        {
            foreach (var component in m_Components.ToArray()) component.OnHierarchyActive(active);
            foreach (var child in transform.m_Children.ToArray())
            {
                if (child.gameObject.m_ActiveSelf) child.gameObject.PropagateActive(active);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// Adds the RequireComponent types first, as Unity does. A RectTransform replaces the plain
        /// Transform. Awake (and OnEnable) run at once when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in require.m_Types)
                {
                    if (!required.IsAbstract && GetComponent(required) == null) AddComponent(required);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform)) transform.ReplaceWith((Transform)Activator.CreateInstance(type, true));
                return transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            m_Components.Add(component);
            if (activeInHierarchy) component.OnHierarchyActive(true);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var component in m_Components)
            {
                if (type.IsInstanceOfType(component) && !component.m_Destroyed) return component;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (var component in m_Components)
            {
                if (component is T match && !component.m_Destroyed) result.Add(match);
            }
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(GetComponents<T>());
            foreach (var child in transform.m_Children) child.gameObject.CollectInChildren(result, includeInactive);
        }

        /// <summary>
        /// Finds an active object by name, or by a path such as "A/B" that its parents must match.
        /// </summary>
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in s_Scene.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                var t = go.transform;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.name == parts[i])
                {
                    t = t.parent;
                    i--;
                }
                if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
            }
            return null;
        }

        internal GameObject CloneHierarchy()
        {
            var clone = new GameObject(name, false);
            clone.tag = tag;
            clone.m_ActiveSelf = m_ActiveSelf;
            clone.m_Components.Clear();
            foreach (var component in m_Components) clone.m_Components.Add(component.CloneTo(clone));
            foreach (var child in transform.m_Children)
            {
                var childClone = child.gameObject.CloneHierarchy();
                childClone.transform.m_Parent = clone.transform;
                clone.transform.m_Children.Add(childClone.transform);
            }
            return clone;
        }

        /// <summary>
        /// Brings an instantiated copy into the scene and wakes it.
        /// </summary>
        internal void EnterScene(Transform parent)
        {
            MarkInScene();
            transform.SetParent(parent, false);
            if (activeInHierarchy) PropagateActive(true);
        }

        void MarkInScene()
        {
            m_InScene = true;
            s_Scene.Add(this);
            foreach (var child in transform.m_Children) child.gameObject.MarkInScene();
        }

        internal override void DestroyNow()
        {
            foreach (var child in transform.m_Children.ToArray()) child.gameObject.DestroyNow();
            foreach (var component in m_Components.ToArray())
            {
                if (!(component is Transform)) component.DestroyNow();
            }
            transform.SetParent(null, false);
            transform.m_Destroyed = true;
            s_Scene.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.transform; } }

        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        internal void Attach(GameObject go) { m_GameObject = go; }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        internal virtual void OnHierarchyActive(bool active) { }

        internal virtual Component CloneTo(GameObject go)
        {
            // Makes the same shallow copy as Instantiate: fields that no override resets stay
            // shared, and the clone keeps the original's instance ID and hash code, where Unity
            // gives each copied component a new ID.
            var clone = (Component)MemberwiseClone();
            clone.m_GameObject = go;
            return clone;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool m_Awoken;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Awoken && gameObject.activeInHierarchy) Player.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }

        internal override void OnHierarchyActive(bool active)
        {
            if (active)
            {
                if (!m_Awoken)
                {
                    m_Awoken = true;
                    Player.Send(this, "Awake");
                }
                if (m_Enabled && !m_Destroyed) Player.Send(this, "OnEnable");
            }
            else if (m_Enabled && m_Awoken)
            {
                Player.Send(this, "OnDisable");
            }
        }

        internal override Component CloneTo(GameObject go)
        {
            var clone = (Behaviour)base.CloneTo(go);
            clone.m_Awoken = false;
            clone.m_Started = false;
            return clone;
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            if (m_Awoken)
            {
                if (isActiveAndEnabled) Player.Send(this, "OnDisable");
                Player.Send(this, "OnDestroy");
            }
            base.DestroyNow();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal List<KeyValuePair<float, string>> m_Invokes = new List<KeyValuePair<float, string>>();

        /// <summary>
        /// Runs the routine up to its first yield at once, then once a frame from Player.Tick.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even when the object is inactive, where Unity refuses with an error.
            var coroutine = new Coroutine(routine);
            m_Coroutines.Add(coroutine);
            coroutine.Step(this);
            return coroutine;
        }

        public void StopAllCoroutines() { m_Coroutines.Clear(); }

        public void Invoke(string methodName, float time)
        {
            m_Invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName));
        }

        internal override void OnHierarchyActive(bool active)
        {
            if (!active) StopAllCoroutines();
            base.OnHierarchyActive(active);
        }

        internal override Component CloneTo(GameObject go)
        {
            var clone = (MonoBehaviour)base.CloneTo(go);
            clone.m_Coroutines = new List<Coroutine>();
            clone.m_Invokes = new List<KeyValuePair<float, string>>();
            return clone;
        }

        /// <summary>
        /// Steps due coroutines and fires due Invoke calls.
        /// </summary>
        internal void Tick()
        {
            foreach (var coroutine in m_Coroutines.ToArray())
            {
                if (!m_Destroyed && m_Coroutines.Contains(coroutine)) coroutine.Step(this);
            }
            for (int i = 0; i < m_Invokes.Count && !m_Destroyed; i++)
            {
                if (m_Invokes[i].Key > Time.time) continue;
                var method = m_Invokes[i].Value;
                m_Invokes.RemoveAt(i--);
                Player.Send(this, method);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        float m_WaitUntil;
        Coroutine m_WaitFor;

        internal bool done { get { return m_Stack.Count == 0; } }

        internal Coroutine(IEnumerator routine) { m_Stack.Push(routine); }

        /// <summary>
        /// Advances until the next yield: a nested IEnumerator runs inside this one, WaitForSeconds
        /// waits on Time.time, a Coroutine waits for that one to end, anything else waits a frame.
        /// An exception is logged and ends the coroutine.
        /// </summary>
        internal void Step(MonoBehaviour owner)
        {
            if (Time.time < m_WaitUntil || (m_WaitFor != null && !m_WaitFor.done)) return;
            m_WaitFor = null;
            while (m_Stack.Count > 0)
            {
                bool moved;
                try
                {
                    moved = m_Stack.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Stack.Clear();
                    break;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                var current = m_Stack.Peek().Current;
                if (current is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds wait) m_WaitUntil = Time.time + wait.m_Seconds;
                m_WaitFor = current as Coroutine;
                return;
            }
            owner.m_Coroutines.Remove(this);
        }
    }
}
