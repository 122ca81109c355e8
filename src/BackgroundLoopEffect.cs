/*
 * Scrolls background sprites left at m_Speed world units per second and moves each one right by
 * the total width once it leaves the camera view on the left.
 */
using UnityEngine;


public class BackgroundLoopEffect : MonoBehaviour
{
    public SpriteRenderer[] m_Backgrounds = new SpriteRenderer[0];
    public Camera m_Camera;
    //背景的移动速度
    public float m_Speed=1.0f;

    private float m_Offset;

    void Awake()
    {
        // With three sprites each 10 units wide, m_Offset becomes 30, so a wrapped sprite lands
        // just past the last one.
        m_Offset = 0;
        for (int i = 0; i < m_Backgrounds.Length; i ++) 
        {
            var item = m_Backgrounds[i];
            m_Offset += item.bounds.max.x - item.bounds.min.x;
        }
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < m_Backgrounds.Length; i++)
        {
            var item = m_Backgrounds[i];
            Transform t = item.transform;
            //记录位置
            Vector3 pos = t.position;
            pos.x -= m_Speed*Time.deltaTime;

            // A right edge at viewport x 0 or less means the sprite is fully off screen to the
            // left.
            if (m_Camera.WorldToViewportPoint(item.bounds.max).x <= 0)
            {
                pos.x += m_Offset;
            }

            t.position = pos;
        }
    }
}
