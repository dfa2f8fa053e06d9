/*
 * Copies every Unity log message into a file for the current date under Output/Log, appending one
 * timestamped line per message. The file name is fixed by the date at the time LoadLog is called,
 * not by the date of each message.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Writes the game's log messages to Output/Log/yyyy-MM-dd.log.
/// </summary>
public class MHLogManager
{
    private static StreamWriter m_writer;
    private static readonly object m_lock = new object();

    public static void LoadLog()
    {
        // Destroy runs first so that a repeated LoadLog does not subscribe OnLog twice, which
        // would write each message twice.
        Destroy();
        Directory.CreateDirectory("Output/Log");
        m_writer = new StreamWriter("Output/Log/" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".log", true) { AutoFlush = true };
        Application.logMessageReceived += OnLog;
    }

    public static void Destroy()
    {
        Application.logMessageReceived -= OnLog;
        lock (m_lock)
        {
            m_writer?.Dispose();
            m_writer = null;
        }
    }

    private static void OnLog(string condition, string stackTrace, LogType type)
    {
        lock (m_lock)
        {
            m_writer?.WriteLine(System.DateTime.Now.ToString("HH:mm:ss.fff") + " [" + type + "] " + condition);
        }
    }
}
