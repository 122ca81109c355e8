/*
 * Loads an asset from its bundle without blocking. Load asks ResourceManager for the bundle and
 * each dependency. Update is polled until they all finish, then starts an AssetBundleRequest, and
 * a later Update takes the asset once that handler is done. LoadImmediate forces the same path to
 * finish at once. An error from any bundle ends this request as Loaded, with that error copied.
 */
using UnityEngine;

public class AssetRequestAsync : AssetRequest
{
    public AssetRequestAsync(string assetName, string bundleName) : base(assetName, bundleName)
    {
    }

    AssetBundleRequest m_Handler;
    /// <summary>
    /// Progress has two phases: waiting on bundles covers 0 to 0.3 and loading the asset covers 0.3
    /// to 1.0. With the bundle at 0.5 and two dependencies at 1.0 and 0.0, the first phase gives
    /// (0.5 + 1.0 + 0.0) / 3 * 0.3 = 0.15.
    /// </summary>
    public override float Progress
    {
        get
        {
            if (IsDone)
                return 1.0f;

            if (State == LoadState.Init)
                return 0.0f;

            if (m_Handler != null)
                return m_Handler.progress * 0.7f + 0.3f;

            if (m_BundleReq == null)
                return 1.0f;

            // Calculate progress total of dependencies and bundle
            var progress = m_BundleReq.Progress;
            var total = m_DepBundleReqs.Count;
            if (total <= 0) return progress * 0.3f;

            for (int i = 0; i < total; i++)
            {
                var depReq = m_DepBundleReqs[i];
                progress += depReq.Progress;
            }

            return progress / (total + 1) * 0.3f;
        }
    }

    /// <summary>
    /// Copies the other request's error. A non-empty error finishes this request as Loaded and
    /// returns true, so callers stop.
    /// </summary>
    bool OnError(Request req)
    {
        Error = req.Error;
        if (!string.IsNullOrEmpty(Error))
        {
            State = LoadState.Loaded;
            return true;
        }

        return false;
    }

    internal override bool Update()
    {
        if (!base.Update()) return false;
        // Init means Load has not run yet and there is nothing to poll, so true keeps the request
        // in the loading list.
        if (State == LoadState.Init) return true;

        if (m_Handler == null)
        {
            // The main bundle and then every dependency must be done and error-free before the
            // asset load starts. Any unfinished one returns true so it is polled again next frame.
            if (!m_BundleReq.IsDone) return true;
            if (OnError(m_BundleReq)) return false;

            for (int i = 0; i < m_DepBundleReqs.Count; i++)
            {
                var req = m_DepBundleReqs[i];
                if (!req.IsDone) return true;
                if (OnError(req)) return false;
            }

            var bundle = m_BundleReq.Bundle;
            m_Handler = bundle.LoadAssetAsync(Name, AssetType);
            if (m_Handler == null)
            {
                Error = "LoadAssetAsync handler is null";
                State = LoadState.Loaded;
                return false;
            }

            State = LoadState.LoadAsset;
        }
        else
        {
            // A null asset after completion means the bundle had no asset of that name and
            // AssetType. The request still ends as Loaded, with the error set.
            if (m_Handler.isDone)
            {
                asset = m_Handler.asset;
                State = LoadState.Loaded;
                if (asset == null)
                {
                    Error = string.Format("LoadAssetAsync asset:{0} is not in bundle:{1}", Name, m_BundleName);
                }

                return false;
            }
        }

        return true;
    }

    internal override void Load()
    {
        m_BundleReq = ResourceManager.LoadBundleAsync(m_BundleName);

        foreach (var depName in ResourceManager.GetBundleDependencies(m_BundleName))
        {
            var req = ResourceManager.LoadBundleAsync(depName);
            m_DepBundleReqs.Add(req);
        }

        State = LoadState.LoadAssetBundle;
    }

    public override void LoadImmediate()
    {
        if (State == LoadState.Loaded) return;

        if (State == LoadState.LoadAssetBundle)
        {
            m_BundleReq.LoadImmediate();
            if (OnError(m_BundleReq)) return;

            foreach (var req in m_DepBundleReqs)
            {
                req.LoadImmediate();
                if (OnError(req)) return;
            }

            var bundle = m_BundleReq.Bundle;
            m_Handler = bundle.LoadAssetAsync(Name, AssetType);
        }

        if (m_Handler != null)
        {
            asset = m_Handler.asset;
            if (asset == null)
            {
                Error = string.Format("LoadImmediate asset:{0} is not in bundle:{1}", Name, m_BundleName);
            }
        }

        State = LoadState.Loaded;
    }

    internal override void Unload()
    {
        m_Handler = null;
        State = LoadState.Unload;
        base.Unload();
    }
}
