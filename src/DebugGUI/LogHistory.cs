/*
 * Keeps a static, lock-guarded list of the 30 most recent log messages and remembers the first and
 * the latest error. It subscribes to Unity's threaded log callback after assemblies load, so
 * messages from any thread are recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DebugGUI
{
    public static class LogHistory
    {
        static int ms_MaxMessages = 30;
        static readonly List<LogItem> ms_Logs = new List<LogItem>();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        private static void Initialise()
        {
            Application.logMessageReceivedThreaded += Application_Log;
        }

        public struct LogItem
        {
            public DateTime TimeStamp;
            public LogType LogType;
            public string Message;
            public string StackTrace;
        }

        static LogItem ms_FirstError;
        static LogItem ms_LastError;

        public static int NumItems
        {
            get
            {
                lock (ms_Logs)
                {
                    return ms_Logs.Count;
                }               
            }
        }

        public static LogItem FirstError => ms_FirstError;
        public static LogItem LastError => ms_LastError;

        /// <summary>
        /// An index outside the list returns a default item with null fields.
        /// </summary>
        public static LogItem GetItem(int index)
        {
            lock (ms_Logs)
            {
                return ms_Logs.ElementAtOrDefault(index);
            }
        }

        private static void Application_Log(string message, string stackTrace, LogType type)
        {
            lock (ms_Logs)
            {
                // The oldest entries go first, so the 31st message removes the first one.
                while (ms_Logs.Count >= ms_MaxMessages)
                {
                    ms_Logs.RemoveAt(0);
                }

                var item = new LogItem()
                {
                    TimeStamp = DateTime.Now,
                    LogType = type,
                    Message = message,
                    StackTrace = stackTrace
                };

                ms_Logs.Add(item);

                // Exceptions, errors and asserts count as errors; warnings and plain logs do not.
                if (type == LogType.Exception ||
                    type == LogType.Error ||
                    type == LogType.Assert)
                {
                    // The first error is stored once and kept, while every later error replaces
                    // the last one.
                    if (ms_FirstError.Message == null)
                    {
                        ms_FirstError = item;
                    }
                    ms_LastError = item;
                }
            }
        }
    }
}
