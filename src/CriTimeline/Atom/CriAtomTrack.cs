/*
 * Defines a Timeline track of CRI Atom clips bound to a CriAtomSource. Building its mixer hands
 * the director, clips, binding and AISAC control string to the mixer behaviour, and fills blank
 * clip cues from the bound source.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace CriTimeline.Atom
{
    [TrackColor(0.3317462f, 0.6611561f, 0.990566f)]
	[TrackClipType(typeof(CriAtomClip))]
	[TrackBindingType(typeof(CriAtomSource))]
	public class CriAtomTrack : TrackAsset
	{
        public string m_AisacControls;

		public override Playable CreateTrackMixer(PlayableGraph graph, GameObject owner, int inputCount)
		{
			ScriptPlayable<CriAtomMixerBehaviour> scriptPlayable = ScriptPlayable<CriAtomMixerBehaviour>.Create(graph, inputCount);
			CriAtomMixerBehaviour behaviour = scriptPlayable.GetBehaviour();
			if (behaviour != null)
			{
				behaviour.m_Director = owner.GetComponent<PlayableDirector>();
				behaviour.m_Clips = GetClips();
				behaviour.m_Bind = behaviour.m_Director.GetGenericBinding(this) as CriAtomSource;
				// Without a CriAtomSource binding, clips keep their own cue values and display
				// names.
				if (behaviour.m_Bind != null)
				{
					foreach (TimelineClip clip in behaviour.m_Clips)
					{
						CriAtomClip playableClip = clip.asset as CriAtomClip;
						// A blank cue sheet or cue name falls back to the source's value, and the
						// clip is then labelled with its cue name. Example: a clip with an empty
						// cueName on a track whose source has cueName "Bgm" gets "Bgm" and shows
						// "Bgm".
						if (string.IsNullOrEmpty(playableClip.cueSheet))
						{
							playableClip.cueSheet = behaviour.m_Bind.cueSheet;
						}
						if (string.IsNullOrEmpty(playableClip.cueName))
						{
							playableClip.cueName = behaviour.m_Bind.cueName;
						}
						clip.displayName = playableClip.cueName;
					}
				}
				behaviour.m_AisacControls = m_AisacControls;
			}
			return scriptPlayable;
		}
	}
}
