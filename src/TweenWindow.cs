using UnityEngine;
using DG.Tweening;

/// <summary>
/// Unity still calls Start and Update on this component even though they are empty.
/// </summary>
public class TweenWindow : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
