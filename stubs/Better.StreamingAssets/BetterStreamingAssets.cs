// Replacement for the Better Streaming Assets package: reads files and bundles under
// Application.streamingAssetsPath.
using System.IO;
using UnityEngine;

namespace Better.StreamingAssets
{
    public static class BetterStreamingAssets
    {
        static string s_Root;

        public static void Initialize()
        {
            s_Root = Application.streamingAssetsPath;
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(Path.Combine(s_Root, path));
        }

        public static AssetBundle LoadAssetBundle(string path)
        {
            return AssetBundle.LoadFromFile(Path.Combine(s_Root, path));
        }

        public static AssetBundleCreateRequest LoadAssetBundleAsync(string path)
        {
            return AssetBundle.LoadFromFileAsync(Path.Combine(s_Root, path));
        }
    }
}
