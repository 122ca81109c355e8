/*
 * Lets any thread hand work to the game thread: Dispatch appends an action under a lock, and
 * Update, called from the game loop, takes the whole batch under the same lock. Init must run
 * before either is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class GameThreadQueue
{
	private static List<Action> m_TaskQueue;

	public static void Init()
	{
		m_TaskQueue = new List<Action>();
	}

	public static void Shutdown()
	{
		m_TaskQueue = null;
	}

	public static void Update()
	{
		Action[] tasks;
		lock (m_TaskQueue)
		{
			if (m_TaskQueue.Count == 0)
				return;
			tasks = m_TaskQueue.ToArray();
			m_TaskQueue.Clear();
		}

		// Tasks run outside the lock, so a task may Dispatch more work, which runs on the next
		// Update; a throwing task is logged and the rest still run.
		foreach (var task in tasks)
		{
			try
			{
				task();
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("GameThreadQueue receive a exception.\n error={0} \n stack={1}", e.Message, e.StackTrace);
			}
		}
	}

	public static void Dispatch(Action task)
	{
		lock (m_TaskQueue)
		{
			m_TaskQueue.Add(task);
		}
	}
}
