/*
 * Keeps the scene's 2D and 3D canvases and cameras, finds other objects by name through the
 * required GameObjectContainer, and restarts the game through Startup.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(GameObjectContainer))]
public class GameRoot : MonoBehaviour
{
    public Canvas canvas2D;
    public Canvas canvas3D;
    public Camera camera2D;
    public Camera camera3D;

    GameObjectContainer m_otherObjects;

    void Awake()
    {
        m_otherObjects = GetComponent<GameObjectContainer>();
    }

    public UnityEngine.Object GetObject(string name)
    {
        // Works only after Awake has cached the container.
        return m_otherObjects.FindObject(name);
    }

    public void ResetGame()
    {
        Startup.Instance.Reboot();
    }
}
