/*
 * Collects analytics events and states in memory and writes them out as indented JSON when the
 * session ends. After the first scene loads, handlers subscribe to the manager's notifications.
 * Each event is appended to a list, and each state replaces any earlier state with the same ID.
 * The session-end notification serializes both collections, prints the JSON to the console and
 * writes it to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Fentafen.Analytics
{
    public static class AnalyticsLogger
    {
        //--------------------------------------------------
        [Serializable]
        private class JsonData
        {
            /// <summary>
            /// JsonUtility cannot serialize dictionaries, so the stored states are copied into this
            /// list before serializing.
            /// </summary>
            public List<AnalyticsState> States = new List<AnalyticsState>();
            public List<AnalyticsEvent> Events = new List<AnalyticsEvent>();
        }

        //--------------------------------------------------
        private static readonly Dictionary<string, AnalyticsState> ms_States = new Dictionary<string, AnalyticsState>();
        /// <summary>
        /// Events keep their arrival order and any duplicates, while states are keyed by ID in
        /// ms_States, so only the last value set for an ID is written.
        /// </summary>
        private static readonly List<AnalyticsEvent> ms_Events = new List<AnalyticsEvent>();

        //--------------------------------------------------
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Initialise()
        {
            AnalyticsManager.EventAdded += AnalyticsManager_EventAdded;
            AnalyticsManager.StateAdded += AnalyticsManager_StateAdded;
            AnalyticsManager.SessionEnded += AnalyticsManager_SessionEnded;
        }

        //--------------------------------------------------
        private static void WriteLog()
        {
            string log = GetJson();
            Debug.Log($"[AnalyticsLogger] WriteLog\n{log}");
            WriteFile(log);
        }

        private static string GetJson()
        {
            var data = new JsonData();

            // States come out in dictionary enumeration order, not necessarily the order in which
            // they were set.
            foreach (string stateID in ms_States.Keys)
            {
                data.States.Add(ms_States[stateID]);
            }

            data.Events.AddRange(ms_Events);
            return JsonUtility.ToJson(data, true);
        }

        private static void WriteFile(string json)
        {
            try
            {
                // Export to root 'Analytics' folder
                Directory.CreateDirectory("Analytics");
                var date = DateTime.Now;
                // The file is named from local time as yyMMdd-HHmmss, and the folder is resolved
                // against the process's working directory.
                File.WriteAllText($"Analytics/{date:yyMMdd}-{date:HHmmss}.txt", json);
            }
            catch (Exception ex)
            {
                // A failed write is only reported to the console, so the JSON printed by WriteLog
                // is then the only copy.
                Debug.LogException(ex);
            }
        }

        //--------------------------------------------------
        private static void AnalyticsManager_EventAdded(AnalyticsEvent e) => ms_Events.Add(e);
        /// <summary>
        /// Assigning by key instead of calling Add means a repeated state ID overwrites the old
        /// value instead of throwing.
        /// </summary>
        private static void AnalyticsManager_StateAdded(AnalyticsState s) => ms_States[s.StateID] = s;
        private static void AnalyticsManager_SessionEnded() => WriteLog();
    }
}
