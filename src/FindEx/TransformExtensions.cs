/*
 * Finds transforms by slash-separated name paths. Each segment may match at any depth below the
 * previous match, not only among direct children. FindEx walks the segments, gathering the matches
 * of each one under all matches of the one before, and returns the first that remains or null.
 * FindChildren does the depth-first search for one name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FindEx
{
    public static class TransformExtensions
    {
        /// <summary>
        /// 层级查找
        /// </summary>
        static public Transform FindEx(this Transform transform, string path)
        {
            // Example: "A/B" first collects every descendant named A, then every descendant named
            // B under those, and returns the first in child order.
            string[] patharray = path.Split('/');
            List<Transform> trans = new List<Transform>() { transform };
            for (int i = 0; i < patharray.Length; ++i)
            {
                List<Transform> tf = new List<Transform>();
                foreach (Transform t in trans)
                {
                    tf.AddRange(FindChildren(t, patharray[i]));
                }
                trans = tf;
            }
            if (trans.Count == 0)
            {
                return null;
            }
            return trans[0]; 
        }

        static public T FindEx<T>(this Transform transform, string path) where T : Component
        {
            var tran = FindEx(transform, path);
            return tran != null ? tran.GetComponent<T>() : null;
        }

        static public Transform FindEx(this Component component, string path)
        {
            return FindEx(component.transform, path);
        }

        static public T FindEx<T>(this Component component, string path) where T : Component
        {
            var tran = FindEx(component.transform, path);
            return tran != null ? tran.GetComponent<T>() : null;
        }

        static public List<Transform> FindChildren(this Transform transform, string name)
        {
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i);
                // A matching child is not searched further, so a same-named transform nested
                // inside a match is never returned.
                if (child.name == name)
                {
                    children.Add(child);
                }
                else
                {
                    List<Transform> temp = FindChildren(child, name);
                    if (temp != null)
                    {
                        children.AddRange(temp);
                    }
                }
            }
            return children;
        }
    }
}
