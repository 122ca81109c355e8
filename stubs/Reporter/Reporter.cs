// Stand-in for the Reporter in-game log viewer (plain): a component that is shown or hidden.
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public bool show;

    public void Show() { show = true; }

    public void Hide() { show = false; }
}
