/*
 * Copies the main camera's rotation onto this object every frame, so it always faces the way the
 * camera does. Turns itself off when no main camera exists at enable time.
 */
using UnityEngine;


public class LookAtMainCamera : MonoBehaviour
{
    private Transform m_TransCache;
    private Transform m_Camera;

    private void OnEnable()
    {
        if (Camera.main == null)
        {
            this.enabled = false;
            return;
        }
        m_TransCache = this.transform;
        m_Camera = Camera.main.transform;
    }

    // Update is called once per frame
    void Update()
    {
        m_TransCache.rotation = m_Camera.rotation;
    }
}
