/*
 * Looks up Unity objects assigned in the editor by name, using a dictionary built from the
 * serialized list. The dictionary is built on Awake or on the first lookup, whichever comes first,
 * so lookups also work before Awake.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using UnityEngine;


public class GameObjectContainer:MonoBehaviour {

    [System.Serializable]
    public class GameObjectInfo
    {
        public string name;
        public Object gameObject;
    }
    
    [HideInInspector]
    public List<GameObjectInfo> allObjects;

    bool inited = false;
    public virtual void Awake()
    {
        TryInitObjects();
    }

    void TryInitObjects()
    {
        if (inited)
        {
            return;
        }
        if (allObjects != null)
        {
            foreach (var item in allObjects)
            {
                // Add throws on a duplicate name, which leaves inited false.
                allObjectDict.Add(item.name, item.gameObject);
            }
        }
        inited = true;
    }

    private Dictionary<string, Object> allObjectDict = new Dictionary<string, Object>();


    public Object FindObject(string name)
    {
        TryInitObjects();
        if(!allObjectDict.ContainsKey(name))
        {
            return null;
        }
        return allObjectDict[name];
    }

    /// <summary>
    /// Logs an error and returns null when the named object exists but is not a GameObject.
    /// </summary>
    public GameObject FindGameObject(string name)
    {
        Object obj = FindObject(name);
        if(obj == null)
        {
            return null;
        }
        GameObject ret = obj as GameObject;
        if(ret == null)
        {
            Debug.LogError(string.Format("Object({0}) is not GameObject, but {1}", name, obj.GetType()));
        }
        return ret;
    }

    /// <summary>
    /// Returns null when the name is missing or the object is not a T.
    /// </summary>
    public T FindObject<T>(string name) where T: Object
    {
        return FindObject(name) as T;
    }

    /// <summary>
    /// Reused buffer; GetNames still returns a new array on each call.
    /// </summary>
    List<string> tempKeys = new List<string>();
    public string[] GetNames()
    {
        tempKeys.Clear();
        foreach (var key in allObjectDict.Keys)
        {
            tempKeys.Add(key);
        }
        return tempKeys.ToArray();
    }
}
