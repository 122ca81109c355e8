/*
 * Base request shared by asset and bundle loads. ResourceManager calls Load once, then Update each
 * frame while it returns true, and finally Unload; LoadImmediate lets a subclass finish at once.
 * IsDone counts both Loaded and Unload as finished, so a failed request ends in Loaded with Error
 * set.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using System.Net.Cache;
using Better.StreamingAssets;

public class Request : Reference
{
    public Type AssetType;
    public Action<Request> Completed;
    public string Name;
    protected LoadState m_State;

    public Request()
    {
        State = LoadState.Init;
    }

    public LoadState State
    {
        get { return m_State; }
        protected set { m_State = value; }
    }

    public virtual bool IsDone { get { return State == LoadState.Loaded || State == LoadState.Unload; } }

    public virtual float Progress { get { return 1.0f; } }

    public virtual string Error { get; protected set; }

    public string Text { get; protected set; }

    public byte[] Bytes { get; protected set; }

    public UnityEngine.Object asset { get; protected set; }

    bool checkRequires { get { return m_Requires != null; } }

    internal virtual void Load()
    {
        Error = "Load function not implement, asset:" + Name;
        State = LoadState.Loaded;
    }

    internal virtual void Unload()
    {
        if (asset == null) return;
        asset = null;
        State = LoadState.Unload;
    }

    internal virtual bool Update()
    {
        // Returns true while the request still needs polling. When m_Requires is set,
        // UpdateRequires runs first on every call, even after the request is done.
        if (checkRequires)
        {
            UpdateRequires();
        }

        if (!IsDone)
        {
            return true;
        }

        return false;
    }

    public virtual void LoadImmediate()
    {
    }
}
