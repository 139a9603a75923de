/*
 * Routes each message to the Unity console call that matches its severity. While a file path is
 * held, it also appends a copy stamped with the local time and the severity name. One lock covers
 * both the path and every write, so a change of EchoToFile never lands halfway through a line and
 * lines from different threads do not interleave.
 */
using System;
using System.IO;
using UnityEngine;

namespace BRITENEX.Utils
{
    /// <summary>
    /// The program's log. Safe to call from native and worker threads; with EchoToFile each line is
    /// also appended to log.txt under the persistent data path.
    /// </summary>
    public static class CustomDebug
    {
        public enum DebugFormat
        {
            LOG,
            WARNING,
            ERROR
        }

        private static readonly object _lock = new object();
        private static string _logFile;

        public static bool EchoToFile
        {
            set
            {
                lock (_lock)
                    _logFile = value ? Path.Combine(Application.persistentDataPath, "log.txt") : null;
            }
        }

        public static void Trace(string message, DebugFormat format = DebugFormat.LOG)
        {
            lock (_lock)
            {
                switch (format)
                {
                    case DebugFormat.WARNING:
                        Debug.LogWarning(message);
                        break;
                    case DebugFormat.ERROR:
                        Debug.LogError(message);
                        break;
                    default:
                        Debug.Log(message);
                        break;
                }

                // Example: a warning logged at 14:03:07.250 is appended as "14:03:07.250 [WARNING]
                // text" followed by a newline.
                if (_logFile != null)
                    File.AppendAllText(_logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " [" + format + "] " + message + Environment.NewLine);
            }
        }
    }
}
