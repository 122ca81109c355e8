/*
 * Runs actions after a delay in game time through a single shared instance. Invoke inserts each
 * task into a list kept sorted by execution time, and Update runs and removes every due task from
 * the front.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class Delay : MonoBehaviour
{
    public static Delay Instance;

    public struct DelayTask {
        public float executeTime;
        public Action action;
    }

    private List<DelayTask> m_DelayTasks = new List<DelayTask>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    public void Invoke(float delay,Action action)
    {
        float time = Time.time + delay;
        var task = new DelayTask();
        task.action = action;
        task.executeTime = time;

        bool inserted = false;
        // Inserts before the first task that runs later, so tasks with equal times run in the
        // order they were added. For example, two calls with a 2 second delay in the same frame
        // run in call order.
        for (int i = 0; i < m_DelayTasks.Count; i++)
        {
            if (time < m_DelayTasks[i].executeTime)
            {
                m_DelayTasks.Insert(i, task);
                inserted = true;
                break;
            }
        }
        if (!inserted)
        {
            m_DelayTasks.Add(task);
        }
    }

    // Update is called once per frame
    void Update()
    {
        while (true)
        {
            if (m_DelayTasks.Count == 0)
            {
                break;
            }
            if (Time.time >= m_DelayTasks[0].executeTime)
            {
                // An exception in one action is logged and its task is still removed, so later
                // tasks still run. A task added with zero delay from inside an action runs in the
                // same frame.
                try
                {
                    m_DelayTasks[0].action();
                }
                catch (Exception exp)
                {
                    Debug.LogError(exp.Message+":"+exp.StackTrace);
                }
                
                m_DelayTasks.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }
}
