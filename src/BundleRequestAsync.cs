/*
 * Loads an asset bundle asynchronously through BetterStreamingAssets. Load starts an
 * AssetBundleCreateRequest, Update polls it until it is done and stores the bundle, and
 * LoadImmediate takes the result at once. Unload drops the handler and unloads the bundle together
 * with its loaded objects.
 */
using System;
using UnityEngine;
using Better.StreamingAssets;
using Object = UnityEngine.Object;

public class BundleRequestAsync : BundleRequest
{
    AssetBundleCreateRequest m_Handler;
    public override float Progress
    {
        get
        {
            if (IsDone)
                return 1.0f;

            if (State == LoadState.Init)
                return 0.0f;

            if (m_Handler == null)
                return 1.0f;

            return m_Handler.progress;
        }
    }

    internal override bool Update()
    {
        if (!base.Update())
            return false;

        // Only the LoadAsset state has a handler to poll. Returning false takes the request out of
        // ResourceManager's loading list.
        if (State == LoadState.LoadAsset)
        {
            if (m_Handler.isDone)
            {
                Bundle = m_Handler.assetBundle;
                if (Bundle == null)
                {
                    Error = string.Format("unable to load assetBundle:{0}", Name);
                }

                State = LoadState.Loaded;
                return false;
            }
        }

        return true;
    }

    internal override void Load()
    {
        if (m_Handler == null)
        {
            m_Handler = BetterStreamingAssets.LoadAssetBundleAsync(Name);
            if (m_Handler == null)
            {
                Error = string.Format("BundleRequestAsync:{0} handle is null.", Name);
                State = LoadState.Loaded;
                return;
            }

            State = LoadState.LoadAsset;
        }
    }

    public override void LoadImmediate()
    {
        // Reading assetBundle before the handler is done makes Unity finish the load
        // synchronously.
        if (m_Handler != null)
        {
            Bundle = m_Handler.assetBundle;
            if (Bundle == null)
            {
                Error = string.Format("BundleRequestAsync failed to load assetBundle:{0}", Name);
            }
        }

        State = LoadState.Loaded;
    }

    internal override void Unload()
    {
        m_Handler = null;

        if (Bundle != null)
        {
            // Unload(true) also destroys any objects already loaded from this bundle.
            Bundle.Unload(true);
            Bundle = null;
        }
        State = LoadState.Unload;
    }
}
