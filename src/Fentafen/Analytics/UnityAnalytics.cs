/*
 * Subscribes handlers to the manager's event and state notifications once the first scene has
 * loaded. The event handler copies the event's Value into a dictionary under the key "Value". The
 * state handler takes no action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentafen.Analytics
{
    public static class UnityAnalytics
    {
        //--------------------------------------------------
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Initialise()
        {
            AnalyticsManager.EventAdded += AnalyticsManager_EventAdded;
            AnalyticsManager.StateAdded += AnalyticsManager_StateAdded;
        }

        //--------------------------------------------------
        private static void AnalyticsManager_EventAdded(AnalyticsEvent e)
        {
            var data = new Dictionary<string, object>();
            data.Add("Value", e.Value);
        }

        private static void AnalyticsManager_StateAdded(AnalyticsState s)
        {
        }
    }
}
