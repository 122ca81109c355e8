/*
 * Downloads a URL to a file, resuming a partial download, and can also fetch a text body. Start is
 * a coroutine. It gets the total length with a HEAD request, opens the file and requests only the
 * missing byte range. A thread-pool worker copies the response while the coroutine reports
 * progress every 0.1 seconds. The worker and the coroutine share m_IsDone and m_CurrLength, which
 * are volatile because one thread writes them and another reads them. When the copy ends, the
 * sizes are compared and OnComplete gets a success flag and an ErrorCode value.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Threading;
using UnityEngine;

public class HttpDownLoad
{
    public class ErrorCode
    {
        public const int E_OK = 0;
        public const int E_CLOSE_FAIL = 100;
        public const int E_HTTP_CONN_FAIL = 101;
        public const int E_HTTP_DISCONNECT = 102;
        public const int E_HTTP_HEADER_FAIL = 103;
        public const int E_DATA_ERROR = 104;
    }

    /// <summary>
    /// Set by GetLength and HttpDownloadText. Start passes it to OnComplete on some paths and
    /// passes an ErrorCode constant on others.
    /// </summary>
    private int m_ErrorCode;
    /// <summary>
    /// The worker sets this when the copy stops, for any reason, and the coroutine polls it;
    /// HttpDownloadText also sets it.
    /// </summary>
    private volatile bool m_IsDone;
    private volatile int m_CurrLength;
    public float Progress { get; private set; }

    public IEnumerator Start(string url, string filePath, OnComplete onComplete, System.Action<float> onProgress = null)
    {
        int lStartPos = 0;
        int totalLength;
        HttpWebRequest request = null;
        HttpWebResponse response = null;
        FileStream fs = null;

        PathUtil.CheckAndCreateDirectory(Path.GetDirectoryName(filePath), false);

        //询问文件的总长度
        totalLength = GetLength(url);
        // Zero means GetLength failed or the server gave no length, with the error code set, or
        // the server reported an empty file.
        if (0 == totalLength)
        {
            onComplete(false, m_ErrorCode);
            yield break;
        }

        // 从服务端下载到本地
        Stream readStream = null;

        try
        {
            fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write);
            // The length of an existing partial file becomes the resume offset. For example, 300
            // bytes on disk out of 1000 in total requests bytes from 300 onward via AddRange(300).
            lStartPos = (int) fs.Length;
            // A file at least as long as the server's size counts as complete; only the lengths
            // are compared.
            if (totalLength <= lStartPos) // 说明 这个文件已经下载完毕了啊
            {
                fs.Close();
                onComplete(true, m_ErrorCode);
                yield break;
            }
            request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.Timeout = 5000;
            request.ReadWriteTimeout = 5000;
            request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            request.KeepAlive = true;
            if (lStartPos > 0)
            {
                request.AddRange(lStartPos);
            }
            response = request.GetResponse() as HttpWebResponse;
            // For a range request, ContentLength is the size of the requested range, not of the
            // whole file. Zero, or -1 when unknown, skips the copy and goes straight to the size
            // check.
            int nLength = (int) response.ContentLength;
            readStream = response.GetResponseStream();
            if (nLength > 0)
            {
                if (lStartPos > 0)
                {
                    // OpenOrCreate opens at offset 0, so a resume must seek past the existing
                    // bytes before writing.
                    fs.Seek(lStartPos, SeekOrigin.Begin);
                    Debug.LogFormat("Continue to http download file, offset:{0}", lStartPos);
                }

                m_CurrLength = lStartPos;
                // The blocking read loop runs off the main thread. It writes straight to fs,
                // advances m_CurrLength, and sets m_IsDone when the stream ends or a read or write
                // throws.
                ThreadPool.QueueUserWorkItem(ob =>
                {
                    var bArr = new byte[128 * 1024];
                    int size = 0;
                    try
                    {
                        while ((size = readStream.Read(bArr, 0, bArr.Length)) > 0)
                        {
                            fs.Write(bArr, 0, size);
                            m_CurrLength += size;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("http download fail:" + e.Message);
                        m_IsDone = true;
                    }

                    m_IsDone = true;
                });
            }
            else
            {
                m_IsDone = true;
            }
        }
        catch (System.Exception e)
        {
            if (response != null) response.Close();
            if (fs != null) fs.Close();
            Debug.LogError("http dowanload fail:" + e.Message);
            onComplete(false, ErrorCode.E_HTTP_CONN_FAIL);
            yield break;
        }

        // Progress is m_CurrLength over the full file size, so a resumed download starts above 0;
        // 300 of 1000 bytes reports 0.3.
        while (!m_IsDone)
        {
            if (onProgress != null)
            {
                Progress = m_CurrLength / (float) totalLength;
                onProgress(Progress);
            }

            yield return new WaitForSeconds(0.1f);
        }

        // One more report once the copy has ended, so a finished download reaches 1.
        if (onProgress != null)
        {
            Progress = m_CurrLength / (float) totalLength;
            onProgress(Progress);
        }

        try
        {
            if (response != null) response.Close();
            if (fs != null) fs.Close();
        }
        catch (System.Exception e)
        {
            Debug.LogError("http dowanload fail:" + e.Message);
            onComplete(false, ErrorCode.E_CLOSE_FAIL);
            yield break;
        }

        Debug.LogFormat("Finish http download,IsDone:{0}, m_CurrLength：{1}, totalLength:{2}", m_IsDone, m_CurrLength, totalLength);
        
        // 判断文件长度 下载成功
        if (m_CurrLength == totalLength) onComplete(true, m_ErrorCode);
        else if (m_CurrLength < totalLength) onComplete(false, ErrorCode.E_HTTP_DISCONNECT);
        else onComplete(false, ErrorCode.E_DATA_ERROR);
    }

    /// <summary>
    /// Returns 0 and sets E_HTTP_HEADER_FAIL when the HEAD request throws or the server gives no
    /// length.
    /// </summary>
    public int GetLength(string url)
    {
        var request = WebRequest.Create(url) as HttpWebRequest;
        request.Method = "HEAD";
        long totalLength = 0;
        try
        {
            using (var response = (HttpWebResponse) request.GetResponse())
            {
                totalLength = response.ContentLength;
            }
            if (totalLength < 0)
            {
                totalLength = 0;
                m_ErrorCode = ErrorCode.E_HTTP_HEADER_FAIL;
            }
        }
        catch 
        {
            m_ErrorCode = ErrorCode.E_HTTP_HEADER_FAIL;
        }

        return (int) totalLength;
    }

    /// <summary>
    /// Fetches a whole response body as a string, with the timeout given in seconds. Returns null
    /// on any failure and leaves the reason in m_ErrorCode.
    /// </summary>
    public string HttpDownloadText(string url, int timeout)
    {
        var request = WebRequest.Create(url) as HttpWebRequest;
        request.Method = "GET";
        request.Timeout = timeout * 1000;
        request.ReadWriteTimeout = timeout * 1000;
        string responseText = null;
        HttpWebResponse response = null;

        try
        {
            response = request.GetResponse() as HttpWebResponse;
            using (Stream responseStream = response.GetResponseStream())
            {
                if (responseStream != null)
                {
                    StreamReader reader = new StreamReader(responseStream);
                    responseText = reader.ReadToEnd();
                }
            }
            m_IsDone = true;
        }
        catch (System.Exception e)
        {
            Debug.LogError("http dowanload fail:" + e.Message);
            m_ErrorCode = ErrorCode.E_HTTP_CONN_FAIL;
            return null;
        }

        try
        {
            if (response != null) response.Close();
            return responseText;
        }
        catch (System.Exception e)
        {
            Debug.LogError("http dowanload fail:" + e.Message);
            m_ErrorCode = ErrorCode.E_CLOSE_FAIL;
        }

        return null;
    }

    /// <summary>
    /// success is true only when the file has reached the expected length. code is an ErrorCode
    /// value, or m_ErrorCode on the success paths.
    /// </summary>
    public delegate void OnComplete(bool success, int code);

    public int GetErrorCode()
    {
        return m_ErrorCode;
    }

    public bool GetIsDone()
    {
        return m_IsDone;
    }
}
