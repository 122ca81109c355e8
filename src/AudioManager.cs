/*
 * Plays CRI Atom cues through a pool of reusable CriAtomSource components and maps cue names to
 * the cue sheets that hold them. AddCueSheet resolves file paths, preferring files under
 * persistentDataPath/Audio over the relative Audio folder, and fills cueTable. Play looks up the
 * sheet, takes a pooled or new source, configures it and records it as playing. Once per interval,
 * Update returns finished or stopped sources to the pool. Stop, Pause and the Find methods match
 * playing sources by GameObject name, which Play sets to the cue name. Stored global AISAC values
 * are applied to newly created sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Applied to each matching playing source; val carries the pause flag for SourcePause and is
    /// ignored by SourceStop.
    /// </summary>
    public delegate void SourceCallback(CriAtomSource source, bool val);

    /// <summary>
    /// Assigned in Awake to the latest instance.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    /// <summary>
    /// Cue name to cue sheet name; when two sheets hold a cue with the same name, the sheet added
    /// last wins because ProcessCueMapping overwrites entries.
    /// </summary>
    public Dictionary<string, string> cueTable { get; private set; }

    /// <summary>
    /// Inactive sources ready for reuse: TakeSource pops from it and RecycleSource pushes onto it.
    /// </summary>
    private Stack<CriAtomSource> _sourcePool = new Stack<CriAtomSource>();
    /// <summary>
    /// Sources started by Play or PlayWith; Update scans it for sources that have ended or stopped.
    /// </summary>
    private List<CriAtomSource> _playingSource = new List<CriAtomSource>();

    /// <summary>
    /// Seconds between recycling scans in Update.
    /// </summary>
    private float _recycleInterval = 1f;     // 1 second

    private float _musicVolume = 1f;
    private float _soundVolume = 1f;

    /// <summary>
    /// Last value set for each AISAC control name by BatchSetAisacControl; read by TakeSource and
    /// GetGlobalAisacValue.
    /// </summary>
    private Dictionary<string, float> _globalAisacValue = new Dictionary<string, float>();

    // Pool should never go higher than this to avoid memory issues
    private const int MAX_POOL_COUNT = 30;

    /// <summary>
    /// Parent transform of every source GameObject created by TakeSource.
    /// </summary>
    private Transform _poolTrans;

    private GameObject _errorHandler;

    private GameObject _criWare;

    /// <summary>
    /// Time accumulated since the last recycling scan.
    /// </summary>
    private float _deltaTime = 0;

    /// <summary>
    /// cueTable is created here, so AddCueSheet, Play and the other lookups need Awake to have run
    /// first.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        _criWare = GameObject.Instantiate(ResourceManager.LoadObject("Prefabs/Criware.prefab") as GameObject);
        _criWare.AddComponent<CriAtom>();
        _errorHandler = new GameObject("CriWaveErrorHandler");
        _errorHandler.AddComponent<CriWareErrorHandler>();

        _poolTrans = new GameObject("AudioPool").transform;

        cueTable = new Dictionary<string, string>();
    }

    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {
        // The scan runs at most once per interval; at 60 fps and a 1 second interval it runs about
        // every 60 frames. Resetting to zero drops any overshoot.
        _deltaTime += Time.deltaTime;
        if(_deltaTime < _recycleInterval)
        {
            return;
        }
        _deltaTime = 0;
        
        // Iterates backwards because RecycleSource removes the current entry from _playingSource,
        // which would skip elements in a forward loop.
        for(int i = _playingSource.Count - 1; i >= 0; --i)
        {
            CriAtomSource source = _playingSource[i];
            if(source.status == CriAtomSource.Status.PlayEnd || source.status == CriAtomSource.Status.Stop)
            {
                RecycleSource(source);
            }
        }
    }

    /// <summary>
    /// Uses the ACF under persistentDataPath/Audio if that file exists, otherwise the relative
    /// Audio path.
    /// </summary>
    public void RegisterAcf(string acfFile)
    {
        string dir = Application.persistentDataPath + "/Audio";
        string filepath = dir + "/" + acfFile;
        if (!File.Exists(filepath))
        {
            filepath = "Audio/" + acfFile;
        }
        else
        {
            UnityEngine.Debug.Log("Found audio patch @ " + filepath);
        }

        CriAtomEx.RegisterAcf(null, filepath);
    }

    /// <summary>
    /// For "a.acb", returns the full persistentDataPath/Audio/a.acb path when that file exists,
    /// otherwise "Audio/a.acb"; null is returned unchanged.
    /// </summary>
    public string GetAudioFilePath(string fileName)
    {
        if(fileName != null)
        {
            string dir = Application.persistentDataPath + "/Audio";
            string filepath = dir + "/" + fileName;
            if (!File.Exists(filepath))
            {
                fileName = "Audio/" + fileName;
            }
            else
            {
                UnityEngine.Debug.Log("Found audio patch @ " + filepath);
                fileName = filepath;
            }
        }
        
        return fileName;
    }

    /// <summary>
    /// Both files are resolved through GetAudioFilePath, then every cue in the loaded sheet is
    /// recorded in cueTable.
    /// </summary>
    public void AddCueSheet(string name, string acbFile, string awbFile)
    {
        acbFile = GetAudioFilePath(acbFile);
        awbFile = GetAudioFilePath(awbFile);
        var cueSheet = CriAtom.AddCueSheet(name, acbFile, awbFile, null);
        ProcessCueMapping(cueSheet);
    }

    public void RemoveCueSheet(string name)
    {
        CriAtom.RemoveCueSheet(name);
    }

    public void SetMusicVolume(float value)
    {
        _musicVolume = value;

        // Applies the value to category id 0 with AISAC control id 0; SetSoundVolume uses ids 1
        // and 1.
        CriAtomExCategory.SetAisacControl(0, 0, value);
    }

    public void SetSoundVolume(float value)
    {
        _soundVolume = value;

        CriAtomExCategory.SetAisacControl(1, 1, value);
    }

    public void SetCategoryVolume(string category, float volume)
    {
        CriAtom.SetCategoryVolume(category, volume);
    }

    /// <summary>
    /// Stores the value for sources created later by TakeSource and applies it now to every pooled
    /// and playing source.
    /// </summary>
    public void BatchSetAisacControl(string ctrlName, float value)
    {
        _globalAisacValue[ctrlName] = value;

        foreach (var source in _sourcePool)
        {
            source.SetAisacControl(ctrlName, value);
        }

        foreach (var source in _playingSource)
        {
            source.SetAisacControl(ctrlName, value);
        }
    }

    public void SetCategoryAisacControl(string name, string ctrlName, float value)
    {
        CriAtomExCategory.SetAisacControl(name, ctrlName, value);
    }

    public void SetCategoryAisacControl(int id, int ctrlId, float value)
    {
        CriAtomExCategory.SetAisacControl(id, ctrlId, value);
    }

    /// <summary>
    /// Unknown cues fall back to the sheet name ErrorCueSheet instead of returning early. The
    /// source's GameObject is renamed to cueName, the key that Stop, Pause and the Find methods
    /// match on.
    /// </summary>
    public CriAtomExPlayback Play(string cueName, float volume = 1f, bool loop = false, bool low_latency = false)
    {
        string cueSheetName = GetCueSheetName(cueName);
        if (string.IsNullOrEmpty(cueSheetName))
        {
            cueSheetName = "ErrorCueSheet";
        }

        CriAtomSource source = TakeSource();
        source.gameObject.name = cueName;
        source.volume = volume;
        source.loop = loop;
        source.androidUseLowLatencyVoicePool = low_latency;
        source.cueSheet = cueSheetName;
        source.cueName = cueName;
        var playback = source.Play(cueName);

        // Activates the source and adds it to _playingSource so the recycling scan in Update can
        // reclaim it later.
        MarkPlaying(source);

        return playback;
    }

    /// <summary>
    /// Plays a source that the caller has already configured; its GameObject name is left as is, so
    /// name lookups match whatever name it has.
    /// </summary>
    public CriAtomExPlayback PlayWith(CriAtomSource source)
    {
        var playback = source.Play();
        MarkPlaying(source);
        return playback;
    }

    /// <summary>
    /// Does nothing for cue names missing from cueTable; otherwise stops every playing source whose
    /// GameObject name equals cueName.
    /// </summary>
    public void Stop(string cueName)
    {
        string cueSheetName = GetCueSheetName(cueName);
        if (string.IsNullOrEmpty(cueSheetName))
        {
            return;
        }

        FindSourceAndProcess(cueName, true, SourceStop);
    }

    public void SourceStop(CriAtomSource source, bool val)
    {
        if (source == null)
        {
            return;
        }

        source.Stop();
    }

    public void SourcePause(CriAtomSource source, bool val)
    {
        if (source == null)
        {
            return;
        }

        source.Pause(val);
    }

    /// <summary>
    /// sw is passed to each matching source's Pause call: true pauses and false resumes.
    /// </summary>
    public void Pause(string cueName, bool sw)
    {
        string cueSheetName = GetCueSheetName(cueName);
        if (string.IsNullOrEmpty(cueSheetName))
        {
            return;
        }

        FindSourceAndProcess(cueName, sw, SourcePause);
    }

    /// <summary>
    /// Removes nothing; a stopped source stays in _playingSource until the next recycling scan sees
    /// its Stop or PlayEnd status.
    /// </summary>
    public void FindSourceAndProcess(string cueName, bool val, SourceCallback process)
    {
        for (int i = 0; i < _playingSource.Count; ++i)
        {
            CriAtomSource source = _playingSource[i];
            if (source.gameObject.name == cueName)
            {
                process.Invoke(source, val);
            }
        }
    }

    /// <summary>
    /// Reuses a pooled source when one is available; a new source is parented under the pool root
    /// and receives every stored global AISAC value. The caller must pass the source to MarkPlaying
    /// for it to be tracked and recycled.
    /// </summary>
    public CriAtomSource TakeSource()
    {
        CriAtomSource source;
        if(_sourcePool.Count > 0)
        {
            source = _sourcePool.Pop();
        }
        else
        {
            GameObject go = new GameObject("TempCriAtomSource");
            go.transform.SetParent(_poolTrans);
            source = go.AddComponent<CriAtomSource>();
            foreach (var pair in _globalAisacValue)
            {
                source.SetAisacControl(pair.Key, pair.Value);
            }
        }

        return source;
    }

    /// <summary>
    /// Moves a source from the playing list into the pool. A source already in the pool is logged
    /// and skipped so it is not pooled twice. Once the pool holds MAX_POOL_COUNT (30) sources,
    /// further ones are destroyed. A pooled source is renamed Idle, has its cue cleared and is
    /// deactivated.
    /// </summary>
    private void RecycleSource(CriAtomSource source)
    {
        _playingSource.Remove(source);

        if(_sourcePool.Contains(source))
        {
            Debug.Log("The pool has contains same ob");
            return;
        }

        if (_sourcePool.Count >= MAX_POOL_COUNT)
        {
            Destroy(source.gameObject);
            return;
        }

        source.gameObject.name = "Idle";
        source.cueName = null;
        source.cueSheet = null;
        source.androidUseLowLatencyVoicePool = false;
        source.gameObject.SetActive(false);
        _sourcePool.Push(source);
    }

    /// <summary>
    /// Returns the first playing source whose GameObject name equals cueName, or null.
    /// </summary>
    public CriAtomSource FindSource(string cueName)
    {
        for(int i = 0; i < _playingSource.Count; ++i)
        {
            var ret = _playingSource[i];
            if(ret.gameObject.name == cueName)
            {
                return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns a new list of every match, which is empty when nothing matches.
    /// </summary>
    public List<CriAtomSource> FindSourceAll(string cueName)
    {
        List<CriAtomSource> ret = new List<CriAtomSource>();
        for (int i = 0; i < _playingSource.Count; ++i)
        {
            CriAtomSource source = _playingSource[i];
            if (source.gameObject.name == cueName)
            {
                ret.Add(source);
            }
        }
        return ret;
    }

    /// <summary>
    /// Reactivates a source that RecycleSource deactivated and appends it to _playingSource.
    /// </summary>
    public void MarkPlaying(CriAtomSource source)
    {
        source.gameObject.SetActive(true);
        _playingSource.Add(source);
    }

    // CriWare
    //      AtomCueSheet
    //          [ACB File] [AWB File
    //
    //              Name1             ->          [ Cue1[Id=0, Type=Cue] Cue2[Id=1, Type=Cue] ]
    //              Name2             ->          [ Cue2[Id=0, Type=Cue] Cue3[Id=1, Type=Cue] ]
    public void ProcessCueMapping(CriAtomCueSheet cueSheet)
    {
        // Maps each cue name in the sheet's ACB to this sheet's name, replacing any earlier
        // mapping.
        var infoList = cueSheet.acb.GetCueInfoList();
        foreach(var info in infoList)
        {
            cueTable[info.name] = cueSheet.name;
        }
    }

    /// <summary>
    /// Returns null for unknown cue names; a null cueName throws from Dictionary.ContainsKey.
    /// </summary>
    public string GetCueSheetName(string cueName)
    {

        if (!cueTable.ContainsKey(cueName))
        {
            return null;
        }

        return cueTable[cueName];
    }

    /// <summary>
    /// Returns -1 for control names never set through BatchSetAisacControl.
    /// </summary>
    public float GetGlobalAisacValue(string ctrlName)
    {
        if(!_globalAisacValue.ContainsKey(ctrlName))
        {
            return -1;
        }
        return _globalAisacValue[ctrlName];
    }
}
