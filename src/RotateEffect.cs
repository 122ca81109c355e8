/*
 * Spins the object continuously about Axis in local space at Speed degrees per second.
 */
using UnityEngine;


public class RotateEffect : MonoBehaviour
{
    public float Speed=10;
    public Vector3 Axis=new Vector3(0,0,1);

    Transform m_Transform;

    private void Awake()
    {
        m_Transform = transform;
    }
    private void Update()
    {
        m_Transform.Rotate(Axis, Speed * Time.deltaTime);
    }
}
