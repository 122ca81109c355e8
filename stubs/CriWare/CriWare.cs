// Stand-in for the CriWare audio middleware (plain). There is no sound: an ACB file is a text file
// with one cue name per line, a source plays a cue of a loaded cue sheet, and a cue that does not
// loop ends on the frame after it started.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CriAtom : MonoBehaviour
{
    static readonly Dictionary<string, CriAtomCueSheet> s_CueSheets = new Dictionary<string, CriAtomCueSheet>();
    internal static readonly Dictionary<string, float> s_CategoryVolumes = new Dictionary<string, float>();

    /// <summary>
    /// Paths are relative to StreamingAssets unless rooted. A missing ACB leaves acb null with the
    /// Error status.
    /// </summary>
    public static CriAtomCueSheet AddCueSheet(string name, string acbFile, string awbFile, object binder)
    {
        var cueSheet = new CriAtomCueSheet();
        cueSheet.name = name;
        cueSheet.acbFile = acbFile;
        cueSheet.awbFile = awbFile;
        // awbFile is stored but never read and binder is ignored, unlike CRI ADX, which also sets
        // up the AWB for streamed waveforms.
        var path = Path.Combine(Application.streamingAssetsPath, acbFile);
        if (File.Exists(path))
        {
            cueSheet.acb = new CriAtomExAcb(File.ReadAllLines(path));
            cueSheet.loaderStatus = CriAtomExAcbLoader.Status.Complete;
        }
        else
        {
            Debug.LogErrorFormat("[CRIWARE] Failed to load ACB file: {0}", acbFile);
            cueSheet.loaderStatus = CriAtomExAcbLoader.Status.Error;
        }
        s_CueSheets[name] = cueSheet;
        return cueSheet;
    }

    public static void RemoveCueSheet(string name) { s_CueSheets.Remove(name); }

    public static CriAtomCueSheet GetCueSheet(string name)
    {
        CriAtomCueSheet cueSheet;
        s_CueSheets.TryGetValue(name, out cueSheet);
        return cueSheet;
    }

    public static void SetCategoryVolume(string name, float volume) { s_CategoryVolumes[name] = volume; }
}

public static class CriAtomEx
{
    public static string acfPath { get; private set; }

    /// <summary>
    /// Only records the path and ignores binder; no ACF is read, unlike CRI ADX, where registering
    /// loads the ACF.
    /// </summary>
    public static void RegisterAcf(object binder, string acfPath)
    {
        CriAtomEx.acfPath = acfPath;
    }
}

public class CriAtomExAcb
{
    public struct CueInfo
    {
        public string name;
    }

    readonly List<string> m_Cues = new List<string>();

    internal CriAtomExAcb(string[] lines)
    {
        foreach (var line in lines)
        {
            if (line.Trim() != "") m_Cues.Add(line.Trim());
        }
    }

    public bool Exists(string cueName) { return m_Cues.Contains(cueName); }

    public CueInfo[] GetCueInfoList()
    {
        var infos = new CueInfo[m_Cues.Count];
        for (int i = 0; i < infos.Length; i++) infos[i].name = m_Cues[i];
        return infos;
    }
}

public static class CriAtomExAcbLoader
{
    public enum Status
    {
        Stop,
        Loading,
        Complete,
        Error,
    }
}

public static class CriAtomExCategory
{
    internal static readonly Dictionary<string, float> s_Aisac = new Dictionary<string, float>();

    public static void SetAisacControl(int categoryId, int controlId, float value) { s_Aisac[categoryId + "/" + controlId] = value; }

    public static void SetAisacControl(string categoryName, string controlName, float value) { s_Aisac[categoryName + "/" + controlName] = value; }
}

public struct CriAtomExPlayback
{
    public uint id;

    public CriAtomExPlayback(uint id) { this.id = id; }
}

public class CriAtomSource : MonoBehaviour
{
    public enum Status
    {
        Stop,
        Prep,
        Playing,
        PlayEnd,
        Error,
    }

    static uint s_NextPlayback;
    internal readonly Dictionary<string, float> m_Aisac = new Dictionary<string, float>();
    Status m_Status = Status.Stop;
    bool m_Paused;

    public string cueSheet;
    public string cueName;
    public float volume = 1f;
    public bool loop;
    public bool androidUseLowLatencyVoicePool;

    public Status status { get { return m_Status; } }

    public CriAtomExPlayback Play() { return Play(cueName); }

    /// <summary>
    /// A cue missing from the source's cue sheet gives the Error status.
    /// </summary>
    public CriAtomExPlayback Play(string cueName)
    {
        var sheet = CriAtom.GetCueSheet(cueSheet ?? "");
        m_Paused = false;
        m_Status = sheet != null && sheet.acb != null && sheet.acb.Exists(cueName) ? Status.Playing : Status.Error;
        return new CriAtomExPlayback(++s_NextPlayback);
    }

    public void Stop() { m_Status = Status.Stop; }

    public void Pause(bool sw) { m_Paused = sw; }

    public void SetAisacControl(string controlName, float value) { m_Aisac[controlName] = value; }

    /// <summary>
    /// A non-looping cue reaches PlayEnd at the first Update of a playing, unpaused source, unlike
    /// CRI ADX, where it ends after the cue's length. A paused source stays Playing.
    /// </summary>
    void Update()
    {
        if (m_Status == Status.Playing && !loop && !m_Paused) m_Status = Status.PlayEnd;
    }
}

public class CriWareErrorHandler : MonoBehaviour
{
}

namespace CriTimeline.Atom
{
    public class CriAtomClip : UnityEngine.Playables.PlayableAsset
    {
        public string cueSheet;
        public string cueName;
    }

    public class CriAtomMixerBehaviour : UnityEngine.Playables.PlayableBehaviour
    {
        public UnityEngine.Playables.PlayableDirector m_Director;
        public IEnumerable<UnityEngine.Timeline.TimelineClip> m_Clips;
        public CriAtomSource m_Bind;
        public string m_AisacControls;
    }
}
