/*
 * Serialized window data: a window name and a list of control GameObjects, each tagged with a
 * ControlType. No behaviour is defined here.
 */
using System.Collections.Generic;
using UnityEngine;

public class LuaWindow : MonoBehaviour
{
	public enum ControlType
	{
        Auto,
        Button,
        ButtonEx,
        Text ,
        TMP_Text,
        Slider,
        DropDown,
        Image,
        GameObject,
        InputField,
        TMP_InputField,
    }

    [System.Serializable]
    public class ControlInfo
    {
        public GameObject controlObject ;
        public ControlType controlType;
    }
    
    [HideInInspector]
    public string windowName;
	[HideInInspector]
	public List<ControlInfo> allControls = new List<ControlInfo>();
}
