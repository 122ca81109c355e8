// Stand-in for the game's update server: serves one folder over HTTP on 127.0.0.1. HEAD answers
// the file's Content-Length; GET with "Range: bytes=N-" answers 206 with the rest of the file.
using System;
using System.IO;
using System.Net;
using System.Threading;

public class UpdateServer
{
    readonly string m_Root;
    readonly HttpListener m_Listener = new HttpListener();

    public UpdateServer(string root, int port)
    {
        m_Root = root;
        m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
    }

    public static void Main(string[] args)
    {
        var server = new UpdateServer(args[0], int.Parse(args[1]));
        server.Start();
        Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", Path.GetFullPath(args[0]), args[1]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        m_Listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        m_Listener.Close();
    }

    void Serve()
    {
        while (m_Listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = m_Listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Answer(context.Request, context.Response);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, e.Message);
            }
            context.Response.Close();
        }
    }

    void Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        var path = Path.Combine(m_Root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
        if (!File.Exists(path))
        {
            response.StatusCode = 404;
            Console.WriteLine("{0} {1} 404", request.HttpMethod, request.Url.AbsolutePath);
            return;
        }
        var bytes = File.ReadAllBytes(path);
        long start = 0;
        var range = request.Headers["Range"];
        if (range != null && range.StartsWith("bytes=") && range.EndsWith("-"))
        {
            start = Math.Min(long.Parse(range.Substring(6, range.Length - 7)), bytes.Length);
            response.StatusCode = 206;
            response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, bytes.Length - 1, bytes.Length));
        }
        response.ContentLength64 = bytes.Length - start;
        Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.Url.AbsolutePath, response.StatusCode);
        if (request.HttpMethod != "HEAD") response.OutputStream.Write(bytes, (int)start, (int)(bytes.Length - start));
    }
}
