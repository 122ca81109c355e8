/*
 * Tests for the update flow and the HttpDownLoad client: they serve test files over local HTTP,
 * run downloads as coroutines pumped by a TestHost, and check file bytes, callbacks, progress
 * values, error codes and the boot outcome. The Download helper wraps HttpDownLoad.Start so each
 * test can wait for its single (success, code) callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UpdateTests
{
    static byte[] Apk(int size)
    {
        var bytes = new byte[size];
        // Seeding with the size makes the bytes repeatable for a given size, while random content
        // makes any misplaced or missing range show up in the byte comparison.
        new Random(size).NextBytes(bytes);
        return bytes;
    }

    /// <summary>
    /// Runs HttpDownLoad.Start as a coroutine until it completes; gives (success, code).
    /// </summary>
    static Tuple<bool, int> Download(TestHost host, string url, string path, List<float> progress = null)
    {
        Tuple<bool, int> result = null;
        // Start is an iterator, so it needs a MonoBehaviour to run it, and it only advances while
        // RunUntil keeps ticking the host.
        var runner = new GameObject("Runner").AddComponent<MonoBehaviour>();
        // When no progress list is passed, progress reports are dropped rather than causing a null
        // reference.
        runner.StartCoroutine(new HttpDownLoad().Start(url, path, (success, code) => result = Tuple.Create(success, code), p => progress?.Add(p)));
        host.RunUntil(() => result != null);
        return result;
    }

    [Fact]
    public void ANewerVersionIsDownloadedAndInstalled()
    {
        var apk = Apk(300000);
        using (var game = new GameRun("1.0.1", true, ("66m_1.0.1.apk", apk)))
        {
            SceneManager.LoadScene(1);
            // Unity applies LoadScene on the next frame, so one tick is needed before the
            // PreloadCanvas objects can be found.
            game.Host.Tick();
            var loading = GameObject.Find("PreloadCanvas/Loading").transform;
            game.Host.RunUntil(() => GameRun.Booted);
            var path = Application.persistentDataPath + "/66m.apk";
            Assert.Equal(apk, File.ReadAllBytes(path));
            // Only the latest install request is checked, so earlier entries in installedApks
            // don't affect the test.
            Assert.Equal(path, AndroidJavaObject.installedApks[AndroidJavaObject.installedApks.Count - 1]);
            Assert.Equal("正在重新载入游戏", loading.Find("tips").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(1f, loading.Find("Slider").GetComponent<Slider>().value);
            game.Host.AssertLogged("boot_init");
        }
    }

    [Fact]
    public void AMissingApkStopsTheStart()
    {
        // No apk is served here, so the update can't complete and the error tip is expected
        // instead of a boot.
        using (var game = new GameRun("1.0.2"))
        {
            SceneManager.LoadScene(1);
            game.Host.Tick();
            var tips = GameObject.Find("PreloadCanvas/Loading/tips").GetComponent<TextMeshProUGUI>();
            game.Host.RunUntil(() => tips.text == "网络数据异常");
            // The extra ten ticks check that booting doesn't happen later on; waiting only until
            // the tip appears wouldn't show that.
            game.Host.Tick(10);
            Assert.False(GameRun.Booted);
        }
    }

    [Fact]
    public void StartResumesAPartialFileAndReportsProgress()
    {
        var apk = Apk(200000);
        using (var game = new GameRun(null, true, ("full.apk", apk)))
        {
            var path = Path.Combine(game.Host.Dir, "dl/full.apk");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A 50000-byte prefix of the 200000-byte apk stands in for an interrupted download, so
            // Start should request only the remaining 150000 bytes.
            File.WriteAllBytes(path, new ArraySegment<byte>(apk, 0, 50000).ToArray());
            var progress = new List<float>();
            Assert.Equal(Tuple.Create(true, 0), Download(game.Host, game.Url + "/full.apk", path, progress));
            Assert.Equal(apk, File.ReadAllBytes(path));
            game.Host.AssertLogged("Continue to http download file, offset:50000");
            Assert.Equal(1f, progress[progress.Count - 1]);
            // Progress must never go backwards; sorting an already ordered list gives the same
            // sequence.
            Assert.Equal(progress, progress.OrderBy(p => p));

            var done = new byte[apk.Length];
            // A zero-filled file of the full length differs from the served bytes, so an unchanged
            // file after the call shows a file whose local length already matches is left alone.
            File.WriteAllBytes(path, done);
            Assert.Equal(Tuple.Create(true, 0), Download(game.Host, game.Url + "/full.apk", path));
            Assert.Equal(done, File.ReadAllBytes(path));
        }
    }

    [Fact]
    public void StartReportsHeaderAndDisconnectFailures()
    {
        using (var host = new TestHost())
        {
            var path = Path.Combine(host.Dir, "file.bin");
            // Nothing listens on this free port, so the connection fails before any headers
            // arrive.
            var closed = "http://127.0.0.1:" + GameRun.FreePort() + "/file.bin";
            Assert.Equal(Tuple.Create(false, HttpDownLoad.ErrorCode.E_HTTP_HEADER_FAIL), Download(host, closed, path));

            int port = GameRun.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        if (context.Request.Url.AbsolutePath == "/unsized") context.Response.SendChunked = true;
                        else context.Response.ContentLength64 = context.Request.HttpMethod == "HEAD" ? 100 : 50;
                        // HEAD responses carry no body.
                        if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(new byte[50], 0, 50);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                Assert.Equal(Tuple.Create(false, HttpDownLoad.ErrorCode.E_HTTP_DISCONNECT), Download(host, "http://127.0.0.1:" + port + "/short", path));
                // The chunked response gives no length, so header checking fails; a fresh path
                // keeps the bytes left by the previous download from being resumed.
                Assert.Equal(Tuple.Create(false, HttpDownLoad.ErrorCode.E_HTTP_HEADER_FAIL), Download(host, "http://127.0.0.1:" + port + "/unsized", path + ".new"));
            }
            finally
            {
                listener.Close();
            }
        }
    }

    [Fact]
    public void GetLengthAndDownloadText()
    {
        using (var game = new GameRun("9.9.9"))
        {
            var http = new HttpDownLoad();
            // The length 5 matches the five characters of "9.9.9".
            Assert.Equal(5, http.GetLength(game.Url + "/version.txt"));
            Assert.Equal("9.9.9", http.HttpDownloadText(game.Url + "/version.txt", 5));
            Assert.True(http.GetIsDone());

            var failing = new HttpDownLoad();
            Assert.Null(failing.HttpDownloadText(game.Url + "/missing.txt", 5));
            Assert.Equal(HttpDownLoad.ErrorCode.E_HTTP_CONN_FAIL, failing.GetErrorCode());
            // The same instance is reused, so the error code reflects the most recent call:
            // CONN_FAIL from the text download, then HEADER_FAIL from GetLength.
            Assert.Equal(0, failing.GetLength(game.Url + "/missing.txt"));
            Assert.Equal(HttpDownLoad.ErrorCode.E_HTTP_HEADER_FAIL, failing.GetErrorCode());
        }
    }
}
