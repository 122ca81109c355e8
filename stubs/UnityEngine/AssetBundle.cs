// Stand-in for the Unity engine: asset bundles. A bundle is a folder; an asset is the file at its
// asset path inside it. Requests are done at once.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        readonly string m_Folder;

        AssetBundle(string folder)
        {
            m_Folder = folder;
            name = Path.GetFileName(folder);
        }

        /// <summary>
        /// Null when there is no such bundle folder.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path))
            {
                Debug.LogErrorFormat("Unable to open archive file: {0}", path);
                return null;
            }
            return new AssetBundle(path);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(LoadFromFile(path));
        }

        /// <summary>
        /// A missing file gives null; a .prefab gives a GameObject asset named after the file; a
        /// TextAsset (or plain Object) the file's bytes; any other type a new instance of it.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            var file = Path.Combine(m_Folder, name);
            if (m_Destroyed || !File.Exists(file)) return null;
            var assetName = Path.GetFileNameWithoutExtension(file);
            if (name.EndsWith(".prefab")) return new GameObject(assetName, false);
            Object asset;
            if (type == typeof(TextAsset) || type == typeof(Object)) asset = new TextAsset(File.ReadAllBytes(file));
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(LoadAsset(name, type));
        }

        /// <summary>
        /// The bundle is gone afterwards, so it compares equal to null.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            DestroyNow();
        }
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

        public AssetBundle assetBundle { get; private set; }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public AssetBundleRequest(Object asset) { this.asset = asset; }

        public Object asset { get; private set; }
    }
}
