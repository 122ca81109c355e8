/*
 * Base for asset loads that depend on an asset bundle. Subclasses fill m_BundleReq and
 * m_DepBundleReqs in Load. Unload releases the main bundle request and each dependency request
 * once, empties the list and clears the loaded asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class AssetRequest : Request
{
    protected string m_BundleName;
    protected BundleRequest m_BundleReq;
    protected List<BundleRequest> m_DepBundleReqs = new List<BundleRequest>();

    protected AssetRequest(string assetName, string bundleName)
    {
        m_BundleName = bundleName;
        Name = assetName;
    }

    internal override void Unload()
    {
        if (m_BundleReq != null)
        {
            m_BundleReq.Release();
            m_BundleReq = null;
        }

        if (m_DepBundleReqs.Count > 0)
        {
            foreach (var bundle in m_DepBundleReqs)
            {
                bundle.Release();
            }

            m_DepBundleReqs.Clear();
        }

        asset = null;
    }
}
