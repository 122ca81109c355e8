/*
 * Static helpers for the client: reading config text from streaming assets, Unix timestamps,
 * toggling the Reporter log window, reading command-line values, fixed platform flags and MD5 hex
 * digests.
 */
using System;
using System.Timers;
using Game;
using Better.StreamingAssets;
using System.Security.Cryptography;
using UnityEngine;

public class ClientUtil
{
    public static string ReadActionCfg(string name)
    {
        // The path is relative to the streaming assets root, so a name of "run.txt" reads
        // Config/Action/run.txt.
        return BetterStreamingAssets.ReadAllText("Config/Action/" + name);
    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC; Convert.ToInt64 rounds the fractional seconds to
    /// the nearest integer.
    /// </summary>
    public static long GetTimeStamp()
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64(ts.TotalSeconds);
    }

    /// <summary>
    /// Does nothing when no GameObject named Reporter exists.
    /// </summary>
    public static void ShowLogWindow(bool show)
    {
        GameObject go = GameObject.Find("Reporter");
        if (go == null)
        {
            return;
        }
        Reporter component = go.GetComponent<Reporter>();
        if (show)
        {
            component.Show();
        }
        else
        {
            component.Hide();
        }
    }

    /// <summary>
    /// Returns the argument after the first exact match of name, so ["app","-port","80"] with
    /// "-port" gives "80"; returns null when name is absent or is the last argument.
    /// </summary>
    public static string GetCommandlineArg(string name)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == name)
            {
                if (i + 1 >= args.Length)
                {
                    return null;
                }
                return args[i + 1];
            }
        }
        return null;
    }

    public static bool IsRelease()
    {
        return true;
    }

    public static string GetUnityPlatform()
    {
        return "Android";
    }

    /// <summary>
    /// md5 加密
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static string Md5(string source)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(source);
        byte[] enbytes = md5.ComputeHash(bytes, 0, bytes.Length);
        md5.Clear();
        string rst = "";
        for (int i = 0; i < enbytes.Length; i++)
        {
            // Each hash byte becomes two lowercase hex digits, with a leading zero for values
            // under 16, giving 32 characters for the 16-byte digest.
            rst = rst + Convert.ToString(enbytes[i], 16).PadLeft(2, '0');
        }
        rst = rst.PadLeft(32, '0');
        return rst;
    }
}
