/*
 * Holds curves named in the editor and returns the first curve whose name matches, or null when
 * none does.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurveContainer : MonoBehaviour
{
    [System.Serializable]
    public class CurveInfo
    {
        public string name;
        public AnimationCurve curve;
    }
    

    [HideInInspector]
    public List<CurveInfo> allCurves;

    public AnimationCurve FindCurve(string name)
    {
        foreach(var tempItem in allCurves)
        {
            if(tempItem.name == name)
            {
                return tempItem.curve;
            }
        }
        return null;
    }
}
