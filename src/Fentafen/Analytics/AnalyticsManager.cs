using System;
using UnityEngine;

namespace Fentafen.Analytics
{
    public static class AnalyticsManager
    {
        public static void LogEvent(string eventID, string value = null)
        {
        }

        public static void SetState(string stateID, string value)
        {
        }

        /// <summary>
        /// Each event starts with an empty handler so raising it needs no null check.
        /// </summary>
        public static event Action SessionBegan = () => { };
        public static event Action<AnalyticsEvent> EventAdded = a => { };
        public static event Action<AnalyticsState> StateAdded = a => { };
        public static event Action SessionEnded = () => { };
    }
}
