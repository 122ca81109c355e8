/*
 * Appends each message Unity reports through logMessageReceived to log.txt under
 * persistentDataPath, as "[Type] message", using one lazily made shared instance. Init opens the
 * file and subscribes, and Shutdown unsubscribes and closes it. All three methods lock on the
 * instance around the writer. A message that arrives while no writer is open is dropped.
 */
using System.IO;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Writes every Unity log message with its type to log.txt in persistentDataPath.
    /// </summary>
    public class LogReporter
    {
        private static LogReporter s_Instance;
        private StreamWriter m_Writer;

        public static LogReporter Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new LogReporter();
                }
                return s_Instance;
            }
        }

        public void Init()
        {
            lock (this)
            {
                // A second Init returns here before subscribing, so the handler is added once for
                // each writer opened.
                if (m_Writer != null)
                {
                    return;
                }
                Directory.CreateDirectory(Application.persistentDataPath);
                // true appends to an existing log instead of overwriting it; AutoFlush sends each
                // line to the file as soon as it is written.
                m_Writer = new StreamWriter(Path.Combine(Application.persistentDataPath, "log.txt"), true);
                m_Writer.AutoFlush = true;
            }
            Application.logMessageReceived += OnLogMessage;
        }

        public void Shutdown()
        {
            Application.logMessageReceived -= OnLogMessage;
            lock (this)
            {
                if (m_Writer != null)
                {
                    m_Writer.Close();
                    m_Writer = null;
                }
            }
        }

        private void OnLogMessage(string condition, string stackTrace, LogType type)
        {
            lock (this)
            {
                if (m_Writer != null)
                {
                    m_Writer.WriteLine("[{0}] {1}", type, condition);
                }
            }
        }
    }
}
