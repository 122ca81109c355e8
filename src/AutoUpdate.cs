/*
 * Checks a server for a newer Android build and, if one exists, downloads and installs it while
 * driving a loading screen. Start downloads the remote version.txt and compares it with the
 * bundled one. The download callbacks only set m_State, and Update acts on that state each frame,
 * either starting the APK download or finishing. Both downloads report through OnProgress, which
 * updates the tip text and slider from m_Size and m_StartTime. When the state reaches IsDone, the
 * callback passed to Init runs and the loading UI is hidden.
 */
using System;
using System.IO;
using Better.StreamingAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AutoUpdate : MonoBehaviour
{
    /// <summary>
    /// Update acts only on StartDownload and IsDone; the other states leave it idle while a
    /// download or a failed check is pending.
    /// </summary>
    enum UpdateState
    {
        CheckVersion,
        StartDownload,
        DownloadAPK,
        DownloadAPKOK,
        IsDone,
    }

    /// <summary>
    /// Multiplying a byte count by this gives megabytes, so 2097152 bytes becomes 2.
    /// </summary>
    const float BYTES_2_MB = 1f / 1048576f;

    UpdateState m_State;
    GameObject m_LoadingGo;
    TextMeshProUGUI m_Tips;
    TextMeshProUGUI m_Content;
    Slider m_Progress;
    float m_DownloadSpeed;
    /// <summary>
    /// Size of the current download in megabytes, shown by GetTotalSize.
    /// </summary>
    float m_Size;
    /// <summary>
    /// Unix time in whole seconds at the last progress callback, or at the start of the download.
    /// </summary>
    long m_StartTime;
    /// <summary>
    /// Starts as a format template with a {0} placeholder; the version check replaces it with the
    /// remote version string.
    /// </summary>
    string m_ApkUrl;
    Action m_UpdateDone;

    public static AutoUpdate Instance { get; private set; }

    /// <summary>
    /// Root of the update server, holding version.txt and the 66m_{version}.apk files.
    /// </summary>
    public string serverUrl = "http://203.0.113.10/66m_autoupdate/android";

    /// <summary>
    /// Re-enables the component, so an instance that OnUpdateDone has disabled runs Update again; a
    /// null callback keeps any earlier one.
    /// </summary>
    public void Init(Action updateDone)
    {
        enabled = true;
        if (updateDone != null)
        {
            m_UpdateDone = updateDone;
        }
    }

    void Awake()
    {
        // The scene must contain PreloadCanvas/Loading with children tips, Text and Slider; they
        // are read here with no null checks.
        m_LoadingGo = GameObject.Find("PreloadCanvas/Loading");
        m_Tips = m_LoadingGo.transform.Find("tips").GetComponent<TextMeshProUGUI>();
        m_Content = m_LoadingGo.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        m_Progress = m_LoadingGo.transform.Find("Slider").GetComponent<Slider>();
        m_DownloadSpeed = 0f;
        m_LoadingGo.SetActive(true);
        m_ApkUrl = serverUrl + "/66m_{0}.apk";
    }

    void Start()
    {
        m_State = UpdateState.CheckVersion;
        string versionUrl = serverUrl + "/version.txt";
        // The stale copy is removed so the completion callback reads only the newly downloaded
        // file.
        string versionSavePath = string.Format("{0}/version.txt", Application.persistentDataPath);
        string localInfo = BetterStreamingAssets.ReadAllText("version.txt");
        // Spaces, tabs and line breaks are stripped from both versions before comparing, so
        // "1.2\n" and " 1.2" count as equal.
        localInfo = localInfo.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
        if (File.Exists(versionSavePath))
        {
            File.Delete(versionSavePath);
        }

        HttpDownLoad downloader = new HttpDownLoad();
        HttpDownLoad.OnComplete onComplete = (bool success, int code) =>
        {
            if (success)
            {
                string remoteInfo = File.ReadAllText(versionSavePath);
                remoteInfo = remoteInfo.Replace("\n", "").Replace(" ", "").Replace("\t", "").Replace("\r", "");
                Debug.LogWarningFormat("远程版本文件下载完成， 版本校验: local:[{0}]  remove[{1}]", localInfo, remoteInfo);
                // Any difference, not only a higher remote version, leads to a download.
                if (localInfo.Equals(remoteInfo))
                {
                    SetTips("没有需要更新的内容");
                    m_State = UpdateState.IsDone;
                    return;
                }
                m_ApkUrl = string.Format(m_ApkUrl, remoteInfo);
                m_State = UpdateState.StartDownload;
                return;
            }
            // On either failure m_State stays CheckVersion, so Update neither downloads nor
            // finishes and the Init callback is not called; only the tip text and the log change.
            if (code == HttpDownLoad.ErrorCode.E_HTTP_CONN_FAIL)
            {
                SetTips("版本地址异常");
                Debug.LogWarningFormat("下载地址异常: {0}", versionUrl);
                return;
            }
            SetTips("网络数据异常");
            Debug.LogWarningFormat("网络数据异常: {0}     \nerror_code: {1}", versionUrl, code);
        };

        // For example, a length of 5242880 gives an m_Size of 5, shown as 5.00M.
        m_Size = (float)(downloader.GetLength(versionUrl) * 1d / 1048576);
        m_StartTime = ClientUtil.GetTimeStamp();
        Debug.LogWarningFormat("开始版本校验，本地版本：{0} \n远程版本地址: {1},  ", localInfo, versionUrl);
        StartCoroutine(downloader.Start(versionUrl, versionSavePath, onComplete, OnProgress));
    }

    void OnProgress(float progress)
    {
        long now = ClientUtil.GetTimeStamp();
        // The value is the whole seconds elapsed since the previous callback, which
        // GetDisplaySpeed then formats.
        m_DownloadSpeed = now - m_StartTime;
        m_StartTime = now;
        SetTips(GetDisplaySpeed(m_DownloadSpeed) + GetTotalSize(m_Size));
        // Progress is clamped to the range 0..1 before it reaches the slider.
        progress = progress > 1f ? 1f : progress;
        progress = progress < 0f ? 0f : progress;
        SetProgress(progress);
    }

    string GetTotalSize(float size)
    {
        return string.Format("(本次下载总大小：{0:f2}M)", size);
    }

    /// <summary>
    /// Picks the largest unit the value reaches: 2048 gives 2.00KB/s, 3145728 gives 3.00MB/s and
    /// 500 gives 500.00B/s.
    /// </summary>
    string GetDisplaySpeed(float downloadSpeed)
    {
        if (downloadSpeed >= 1048576f)
        {
            return string.Format("{0:f2}MB/s", downloadSpeed * BYTES_2_MB);
        }
        if (downloadSpeed >= 1024f)
        {
            return string.Format("{0:f2}KB/s", downloadSpeed / 1024f);
        }
        return string.Format("{0:f2}B/s", downloadSpeed);
    }

    void SetTips(string tips)
    {
        m_Tips.text = tips;
    }

    void SetContent(string content)
    {
        m_Content.text = content;
    }

    void SetProgress(float progress)
    {
        m_Progress.value = progress;
    }

    void Update()
    {
        // Each handled state either changes the state or disables the component, so neither action
        // repeats every frame.
        switch (m_State)
        {
            case UpdateState.StartDownload:
                m_LoadingGo.SetActive(true);
                StartDownload();
                break;
            case UpdateState.IsDone:
                OnUpdateDone();
                break;
        }
    }

    /// <summary>
    /// Disabling the component stops Update, so this runs once per Init.
    /// </summary>
    void OnUpdateDone()
    {
        if (m_UpdateDone != null)
        {
            m_UpdateDone();
        }
        m_Tips.gameObject.SetActive(false);
        m_LoadingGo.SetActive(false);
        enabled = false;
    }

    void StartDownload()
    {
        // The previous APK is deleted first so the download writes a fresh file.
        string apkSavePath = string.Format("{0}/66m.apk", Application.persistentDataPath);
        if (File.Exists(apkSavePath))
        {
            File.Delete(apkSavePath);
        }

        HttpDownLoad downloader = new HttpDownLoad();
        HttpDownLoad.OnComplete onComplete = (bool success, int code) =>
        {
            if (success)
            {
                SetTips("正在重新载入游戏");
                // IsDone is set before the install so the next Update runs the Init callback and
                // hides the loading UI.
                m_State = UpdateState.IsDone;
                InstallAPK(apkSavePath);
                return;
            }
            if (code == HttpDownLoad.ErrorCode.E_HTTP_CONN_FAIL)
            {
                SetTips("apk地址异常");
                Debug.LogWarningFormat("下载地址异常: {0}", m_ApkUrl);
                return;
            }
            SetTips("网络数据异常");
            Debug.LogWarningFormat("网络数据异常: {0}     \nerror_code: {1}", m_ApkUrl, code);
        };

        // Setting DownloadAPK moves Update off StartDownload, so the download starts only once.
        if (m_ApkUrl != string.Empty)
        {
            m_State = UpdateState.DownloadAPK;
            m_Size = (float)(downloader.GetLength(m_ApkUrl) * 1d / 1048576);
            m_StartTime = ClientUtil.GetTimeStamp();
            StartCoroutine(downloader.Start(m_ApkUrl, apkSavePath, onComplete, OnProgress));
        }
    }

    /// <summary>
    /// Gets the current Android activity's application context and passes it, with the APK path, to
    /// a static installApk Java method; any exception is logged and the method returns false.
    /// </summary>
    public bool InstallAPK(string path)
    {
        try
        {
            using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (AndroidJavaObject context = activity.Call<AndroidJavaObject>("getApplicationContext"))
                    {
                        using (AndroidJavaClass apkUtils = new AndroidJavaClass("com.jaldelio.tools.install.ApkUtils"))
                        {
                            apkUtils.CallStatic("installApk", context, path);
                        }
                    }
                }
            }
            Debug.Log("Install New Apk Ok");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Error Install APK:" + e.Message + " -- " + e.StackTrace);
            return false;
        }
    }
}
