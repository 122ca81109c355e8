/*
 * Exercises the audio manager against cue-sheet files the tests write themselves, with each line
 * of a file read as one cue name. Each test builds the manager through Audio, then plays cues by
 * name, advances the host with Tick and checks the resulting sources, the pool, category and Aisac
 * values, ButtonEx effects and timeline clips. A file under persistent data is taken ahead of the
 * streaming-assets copy. Every test runs inside a TestHost that is disposed at its end.
 */
using System.IO;
using CriTimeline.Atom;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using Xunit;

public class AudioTests
{
    /// <summary>
    /// Writes se.acb only to streaming assets and bgm.acb only to persistent data, so the two
    /// sheets take the two lookup paths; both files exist before ResourceManager.Init and
    /// AddCueSheet run.
    /// </summary>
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
    public void CueSheetsMapTheirCuesAndPreferPatchedFiles()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            Assert.NotNull(GameObject.Find("CriWaveErrorHandler"));
            // bgm.acb exists only under persistent data, so loading it logs the patch path; theme
            // then maps to bgm, boom to se, and a cue in neither sheet gives null.
            host.AssertLogged("Found audio patch @ " + Application.persistentDataPath + "/Audio/bgm.acb");
            Assert.Equal("bgm", audio.GetCueSheetName("theme"));
            Assert.Equal("se", audio.GetCueSheetName("boom"));
            Assert.Null(audio.GetCueSheetName("none"));

            // A sheet added later that lists boom again takes that cue over, so the last added
            // sheet wins a shared name.
            File.WriteAllText(Path.Combine(host.StreamingAssets(), "Audio/more.acb"), "boom\n");
            audio.AddCueSheet("more", "more.acb", "more.awb");
            Assert.Equal("more", audio.GetCueSheetName("boom"));
            Assert.Equal(CriAtomExAcbLoader.Status.Complete, CriAtom.GetCueSheet("more").loaderStatus);
            // The awb name is stored as a relative path under Audio even though no such file was
            // written.
            Assert.Equal("Audio/more.awb", CriAtom.GetCueSheet("more").awbFile);
            // RegisterAcf takes the persistent-data copy when one exists; other.acf is written
            // nowhere, so it falls back to the relative Audio path.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "Audio/game.acf"), "");
            audio.RegisterAcf("game.acf");
            Assert.Equal(Application.persistentDataPath + "/Audio/game.acf", CriAtomEx.acfPath);
            audio.RegisterAcf("other.acf");
            Assert.Equal("Audio/other.acf", CriAtomEx.acfPath);
        }
    }

    [Fact]
    public void PlayStopAndPauseActOnEverySourceOfACue()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            // The third argument sets loop and the fourth androidUseLowLatencyVoicePool, as
            // checked below; the second Play of the same cue makes a second source instead of
            // reusing the first.
            audio.Play("theme", 0.8f, true, true);
            audio.Play("theme", 1f, true);
            var theme = audio.FindSource("theme");
            Assert.Equal(CriAtomSource.Status.Playing, theme.status);
            Assert.Equal("bgm", theme.cueSheet);
            Assert.Equal("AudioPool", theme.transform.parent.name);
            Assert.True(theme.loop && theme.androidUseLowLatencyVoicePool && theme.volume == 0.8f);
            Assert.Equal(2, audio.FindSourceAll("theme").Count);
            // A cue that no sheet lists is still played, under the ErrorCueSheet sheet.
            audio.Play("unknown");
            Assert.Equal("ErrorCueSheet", audio.FindSource("unknown").cueSheet);

            var own = new GameObject("own").AddComponent<CriAtomSource>();
            own.cueSheet = "se";
            own.cueName = "click";
            own.loop = true;
            // PlayWith plays a source the caller owns; FindSource then returns it by its object
            // name, yet Stop with that name leaves it playing.
            audio.PlayWith(own);
            Assert.Same(own, audio.FindSource("own"));
            audio.Stop("own");
            Assert.Equal(CriAtomSource.Status.Playing, own.status);

            // A paused one-shot cue survives a tick still Playing; once resumed, the next tick
            // ends it with PlayEnd.
            audio.Play("click");
            audio.Pause("click", true);
            host.Tick();
            Assert.Equal(CriAtomSource.Status.Playing, audio.FindSource("click").status);
            audio.Pause("click", false);
            host.Tick();
            Assert.Equal(CriAtomSource.Status.PlayEnd, audio.FindSource("click").status);
            audio.Stop("theme");
            Assert.All(audio.FindSourceAll("theme"), source => Assert.Equal(CriAtomSource.Status.Stop, source.status));
        }
    }

    [Fact]
    public void FinishedSourcesGoBackToAPoolOfThirtyOnceASecond()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            // Thirty-one finished clicks are still listed after five ticks and gone after eleven,
            // so the return to the pool happens in between.
            for (int i = 0; i < 31; i++) audio.Play("click");
            host.Tick(5);
            Assert.Equal(31, audio.FindSourceAll("click").Count);
            host.Tick(6);
            Assert.Null(audio.FindSource("click"));
            // Only thirty come back as idle, inactive sources with their cue sheet cleared; the
            // thirty-first TakeSource finds the pool empty and makes a TempCriAtomSource.
            for (int i = 0; i < 30; i++)
            {
                var source = audio.TakeSource();
                Assert.Equal("Idle", source.name);
                Assert.False(source.gameObject.activeSelf);
                Assert.Null(source.cueSheet);
            }
            Assert.Equal("TempCriAtomSource", audio.TakeSource().name);
        }
    }

    [Fact]
    public void VolumesAndAisacControlsReachTheCategoriesAndEverySource()
    {
        using (var host = new TestHost())
        {
            var audio = Audio(host);
            audio.SetMusicVolume(0.3f);
            audio.SetSoundVolume(0.6f);
            // Music volume lands on the key 0/0 and sound volume on 1/1; numeric ids are joined as
            // category/control, so (2, 5) gives 2/5, and the named pair gives Voice/Echo.
            audio.SetCategoryAisacControl(2, 5, 0.1f);
            audio.SetCategoryAisacControl("Voice", "Echo", 0.2f);
            audio.SetCategoryVolume("Voice", 0.7f);
            Assert.Equal(0.3f, CriAtomExCategory.s_Aisac["0/0"]);
            Assert.Equal(0.6f, CriAtomExCategory.s_Aisac["1/1"]);
            Assert.Equal(0.1f, CriAtomExCategory.s_Aisac["2/5"]);
            Assert.Equal(0.2f, CriAtomExCategory.s_Aisac["Voice/Echo"]);
            Assert.Equal(0.7f, CriAtom.s_CategoryVolumes["Voice"]);

            audio.Play("click");
            audio.Play("boom");
            // Eleven ticks return click and boom to the pool as two idle sources; playing theme
            // then uses one of them, which leaves one.
            host.Tick(11);
            audio.Play("theme", 1f, true);
            // BatchSetAisacControl reaches the playing theme and the idle source; once the pool is
            // empty, fresh TempCriAtomSource objects get Reverb as well, so the value is kept for
            // sources made later.
            audio.BatchSetAisacControl("Reverb", 0.5f);
            Assert.Equal(0.5f, audio.FindSource("theme").m_Aisac["Reverb"]);
            Assert.Equal(0.5f, audio.TakeSource().m_Aisac["Reverb"]);
            Assert.Equal("TempCriAtomSource", audio.TakeSource().name);
            Assert.Equal(0.5f, audio.TakeSource().m_Aisac["Reverb"]);
            Assert.Equal(0.5f, audio.GetGlobalAisacValue("Reverb"));
            // A control that was never set reads as -1.
            Assert.Equal(-1f, audio.GetGlobalAisacValue("Echo"));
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
            var up = button.AddCriEffect();
            up.type = ButtonEx.Type.UP;
            up.cueName = "boom";
            up.stopFirst = true;
            up.stopCueName = "theme";
            var empty = button.AddCriEffect();
            // MoveBackwardCriEffect(0) swaps entries 0 and 1 and MoveForwardCriEffect(1) swaps
            // them back, so only RemoveCriEffect(2) changes the list, dropping the blank effect
            // added third.
            button.MoveBackwardCriEffect(0);
            button.MoveForwardCriEffect(1);
            button.RemoveCriEffect(2);
            Assert.Equal(new[] { down, later, up, empty }, button.criEffects);

            // The first effect keeps the default type and fires on pointer down; the effect with
            // no cue name plays nothing, so no source has an empty cue.
            button.OnPointerDown(new PointerEventData());
            Assert.NotNull(audio.FindSource("click"));
            Assert.Null(audio.FindSource(""));
            audio.Play("theme", 1f, true);
            // The UP effect stops theme first, then plays boom once.
            button.OnPointerUp(new PointerEventData());
            Assert.Equal(CriAtomSource.Status.Stop, audio.FindSource("theme").status);
            Assert.Single(audio.FindSourceAll("boom"));
            // The Click effect waits out its 0.5 delay: nothing new plays at once, and a second
            // boom exists after six ticks.
            button.OnPointerClick(new PointerEventData());
            Assert.Single(audio.FindSourceAll("boom"));
            host.Tick(6);
            Assert.Equal(2, audio.FindSourceAll("boom").Count);
            // With showCriEffect off, neither pointer down nor pointer up plays anything more.
            button.showCriEffect = false;
            button.OnPointerDown(new PointerEventData());
            button.OnPointerUp(new PointerEventData());
            Assert.Single(audio.FindSourceAll("click"));
            Assert.Equal(2, audio.FindSourceAll("boom").Count);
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

            // Creating the mixer fills the clips from the bound source: the empty clip takes the
            // source's sheet and shows its cue as display name, while the named clip keeps its own
            // cue as display name and still takes the sheet.
            var mixer = (CriAtomMixerBehaviour)track.CreateTrackMixer(new PlayableGraph(), director.gameObject, 2).m_Behaviour;
            Assert.Same(source, mixer.m_Bind);
            Assert.Equal("Reverb", mixer.m_AisacControls);
            Assert.Equal("se", ((CriAtomClip)empty.asset).cueSheet);
            Assert.Equal("click", empty.displayName);
            Assert.Equal("boom", named.displayName);
            Assert.Equal("se", ((CriAtomClip)named.asset).cueSheet);

            // Without a binding the mixer still gets the track's Aisac controls, but the clip
            // keeps a null sheet and a null display name.
            var unbound = new CriAtomTrack { m_AisacControls = "Echo" };
            var clip = unbound.CreateClip<CriAtomClip>();
            mixer = (CriAtomMixerBehaviour)unbound.CreateTrackMixer(new PlayableGraph(), director.gameObject, 1).m_Behaviour;
            Assert.Equal("Echo", mixer.m_AisacControls);
            Assert.Null(((CriAtomClip)clip.asset).cueSheet);
            Assert.Null(clip.displayName);
        }
    }
}
