/*
 * A request whose asset is an AssetBundle; Bundle reads null for any other object.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class BundleRequest : Request
{
    public string BundleName;
    public AssetBundle Bundle
    {
        get { return asset as AssetBundle; }
        set { asset = value; }   
    }
}
