using System.Collections.Generic;
using Object = UnityEngine.Object;

/// <summary>
/// Reference count of a request. Objects bound with Require hold one reference each until they are
/// destroyed.
/// </summary>
public class Reference
{
    private int m_RefCount;
    protected List<Object> m_Requires;

    /// <summary>
    /// Unused at a count of 0 or below. Destroyed bound objects are released first, since a
    /// finished request is no longer updated.
    /// </summary>
    public bool IsUnused()
    {
        if (m_Requires != null)
        {
            UpdateRequires();
        }
        return m_RefCount <= 0;
    }

    public void Retain()
    {
        m_RefCount++;
    }

    public void Release()
    {
        m_RefCount--;
    }

    /// <summary>
    /// Each tracked object that has become null triggers one Release and leaves the list. An empty
    /// list is set to null so checkRequires stops the scan.
    /// </summary>
    protected void UpdateRequires()
    {
        for (int i = 0; i < m_Requires.Count; i++)
        {
            if (m_Requires[i] == null)
            {
                Release();
                m_Requires.RemoveAt(i);
                i--;
            }
        }

        if (m_Requires.Count == 0)
        {
            m_Requires = null;
        }
    }

    public void Require(Object obj)
    {
        if (m_Requires == null)
        {
            m_Requires = new List<Object>();
        }
        m_Requires.Add(obj);
        Retain();
    }
}
