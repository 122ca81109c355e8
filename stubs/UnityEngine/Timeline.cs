// Stand-in for Unity's Timeline and Playables: tracks hold clips, a director binds tracks to
// objects, and a script playable owns one behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
    }

    public struct Playable
    {
        internal object m_Behaviour;
    }

    public interface IPlayableBehaviour
    {
    }

    public class PlayableBehaviour : IPlayableBehaviour
    {
    }

    public class PlayableAsset : ScriptableObject
    {
    }

    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        T m_Behaviour;

        /// <summary>
        /// Graph and inputCount are ignored here; Unity adds the playable to the graph with that
        /// many inputs.
        /// </summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            var playable = new ScriptPlayable<T>();
            playable.m_Behaviour = new T();
            return playable;
        }

        public T GetBehaviour() { return m_Behaviour; }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            var result = new Playable();
            result.m_Behaviour = playable.m_Behaviour;
            return result;
        }
    }

    public class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();

        public void SetGenericBinding(Object key, Object value) { m_Bindings[key] = value; }

        public Object GetGenericBinding(Object key)
        {
            Object value;
            m_Bindings.TryGetValue(key, out value);
            return value;
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public class TimelineClip
    {
        public Object asset;
        public string displayName;
    }

    public class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public TimelineClip CreateClip<T>() where T : PlayableAsset, new()
        {
            var clip = new TimelineClip();
            clip.asset = new T();
            m_Clips.Add(clip);
            return clip;
        }

        public IEnumerable<TimelineClip> GetClips() { return m_Clips; }

        /// <summary>
        /// Empty Playable here; Unity's mixer has inputCount inputs.
        /// </summary>
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return new Playable();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type) { }
    }
}
