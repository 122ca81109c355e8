/*
 * On Start, instantiates the startWindow prefab as a child of mainCanvas's transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEditor : MonoBehaviour
{

	public GameObject startWindow;
	public Canvas mainCanvas;

	// Use this for initialization
	void Start() {
		GameObject.Instantiate<GameObject>(startWindow, mainCanvas.transform);
	}


}
