using System.IO;
using CriTimeline.Atom;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class AudioTests
{
    static AudioManager Audio(TestHost host)
    {
        var root = host.StreamingAssets();
        Directory.CreateDirectory(Path.Combine(root, "Audio"));
        File.WriteAllText(Path.Combine(root, "Audio/se.acb"), "click\nboom\n");
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Audio"));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "Audio/bgm.acb"), "theme\n");
        ResourceManager.Init();
        var audio = new GameObject("Audio").AddComponent<AudioManager>();
        audio.AddCueSheet("se", "se.acb", null);
        audio.AddCueSheet("bgm", "bgm.acb", null);
        return audio;
    }

    [Fact]
    public void AudioManagerPlaysCuesAndRecyclesFinishedSources()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            Assert.NotNull(GameObject.Find("CriWaveErrorHandler"));
            host.AssertLogged("Found audio patch @ " + Application.persistentDataPath + "/Audio/bgm.acb");
            Assert.Equal("bgm", audio.GetCueSheetName("theme"));
            Assert.Null(audio.GetCueSheetName("none"));

            audio.BatchSetAisacControl("Reverb", 0.5f);
            Assert.Equal(0.5f, audio.GetGlobalAisacValue("Reverb"));
            Assert.Equal(-1f, audio.GetGlobalAisacValue("Echo"));
            audio.Play("click");
            audio.Play("theme", 0.8f, true);
            var click = audio.FindSource("click");
            Assert.Equal(CriAtomSource.Status.Playing, click.status);
            Assert.Equal("se", click.cueSheet);
            host.Tick(11);
            Assert.Null(audio.FindSource("click"));
            Assert.Equal("Idle", click.name);
            Assert.False(click.gameObject.activeSelf);
            Assert.Single(audio.FindSourceAll("theme"));

            audio.Stop("theme");
            host.Tick(11);
            Assert.Null(audio.FindSource("theme"));
            Assert.Equal("Idle", audio.TakeSource().name);
        }
    }

    [Fact]
    public void ButtonExPlaysItsEffects()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            var button = new GameObject("Button", typeof(RectTransform)).AddComponent<ButtonEx>();
            var down = button.AddCriEffect();
            down.cueName = "click";
            var later = button.AddCriEffect();
            later.type = ButtonEx.Type.Click;
            later.cueName = "boom";
            later.delayTime = 0.5f;
            button.AddCriEffect();
            button.MoveBackwardCriEffect(0);
            button.MoveForwardCriEffect(1);
            button.RemoveCriEffect(2);
            Assert.Equal(new[] { down, later }, button.criEffects);

            button.OnButtonDown();
            Assert.NotNull(audio.FindSource("click"));
            button.OnButtonClick();
            Assert.Null(audio.FindSource("boom"));
            host.Tick(6);
            Assert.NotNull(audio.FindSource("boom"));
        }
    }

    [Fact]
    public void CriAtomTrackFillsItsClipsFromTheBoundSource()
    {
        using (new TestHost())
        {
            var track = new CriAtomTrack { m_AisacControls = "Reverb" };
            var empty = track.CreateClip<CriAtomClip>();
            var named = track.CreateClip<CriAtomClip>();
            ((CriAtomClip)named.asset).cueName = "boom";
            var director = new GameObject("Director").AddComponent<PlayableDirector>();
            var source = director.gameObject.AddComponent<CriAtomSource>();
            source.cueSheet = "se";
            source.cueName = "click";
            director.SetGenericBinding(track, source);

            var mixer = (CriAtomMixerBehaviour)track.CreateTrackMixer(new PlayableGraph(), director.gameObject, 2).m_Behaviour;
            Assert.Same(source, mixer.m_Bind);
            Assert.Equal("Reverb", mixer.m_AisacControls);
            Assert.Equal("se", ((CriAtomClip)empty.asset).cueSheet);
            Assert.Equal("click", empty.displayName);
            Assert.Equal("boom", named.displayName);
            Assert.Equal("se", ((CriAtomClip)named.asset).cueSheet);
        }
    }
}
