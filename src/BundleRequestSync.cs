/*
 * Loads an asset bundle synchronously through BetterStreamingAssets inside Load. On Unload it
 * destroys the bundle together with the objects loaded from it.
 */
using System;
using UnityEngine;
using Better.StreamingAssets;
using Object = UnityEngine.Object;

public class BundleRequestSync : BundleRequest
{
    internal override void Load()
    {
        asset = BetterStreamingAssets.LoadAssetBundle(Name);
        if (Bundle == null)
        {
            Error = string.Format("{0} LoadFromFile failed", Name);
        }

        State = LoadState.Loaded;
    }

    internal override void Unload()
    {
        if (Bundle != null)
        {
            Bundle.Unload(true);
            Bundle = null;
        }
        State = LoadState.Unload;
    }
}
