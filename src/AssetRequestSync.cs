/*
 * Loads an asset synchronously. LoadBundle fetches the bundle and its dependencies, and LoadAsset
 * reads the asset by name and AssetType. The request is already Loaded when Load returns, with an
 * error set if the bundle or the asset is missing.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class AssetRequestSync : AssetRequest
{
    public AssetRequestSync(string assetName, string bundleName) : base(assetName, bundleName)
    {
    }

    internal override void Load()
    {
        m_BundleReq = ResourceManager.LoadBundle(m_BundleName);
        foreach (var depName in ResourceManager.GetBundleDependencies(m_BundleName))
        {
            var req = ResourceManager.LoadBundle(depName);
            m_DepBundleReqs.Add(req);
        }

        AssetBundle assetBundle = null;
        if (m_BundleReq != null) assetBundle = m_BundleReq.Bundle;
        else assetBundle = (m_BundleReq as BundleRequestAsync)?.Bundle;

        if (assetBundle != null)
            asset = assetBundle.LoadAsset(Name, AssetType);

        if (asset == null)
            Error = string.Format("asset({0}) load failed in bundle({1})", Name, m_BundleName);

        State = LoadState.Loaded;
    }
}
