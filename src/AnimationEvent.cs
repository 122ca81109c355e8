/*
 * Passes an animation event's string argument to the assigned callback, if one is set.
 */
using System;
using UnityEngine;


public class AnimationEvent : MonoBehaviour
{
    public Action<string> callback;

    public void OnAnimationEvent(string arg)
    {
        if(callback != null)
        {
            callback(arg);
        }
    }

}
