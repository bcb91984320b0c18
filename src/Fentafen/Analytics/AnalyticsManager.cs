/*
 * Acts as the analytics hub: a session begins before the first scene loads and ends when the
 * application quits. LogEvent and SetState wrap their arguments in records and broadcast them
 * through static events to whichever listeners have subscribed.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fentafen.Analytics
{
    public static class AnalyticsManager
    {
        /// <summary>
        /// The session runs from start-up until the application quits.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void BeginSession()
        {
            // Removing before adding leaves a single subscription if this runs more than once, so
            // SessionEnded is raised once per quit.
            Application.quitting -= EndSession;
            Application.quitting += EndSession;
            SessionBegan();
        }

        private static void EndSession() => SessionEnded();

        public static void LogEvent(string eventID, string value = null)
        {
            // Each event is stamped with the name of the scene active at the moment of the call.
            EventAdded(new AnalyticsEvent { EventID = eventID, Value = value, Scene = SceneManager.GetActiveScene().name });
        }

        public static void SetState(string stateID, string value)
        {
            StateAdded(new AnalyticsState { StateID = stateID, Value = value });
        }

        /// <summary>
        /// Every event starts with an empty handler, so raising it with no subscribers does not
        /// throw a null reference.
        /// </summary>
        public static event Action SessionBegan = () => { };
        public static event Action<AnalyticsEvent> EventAdded = a => { };
        public static event Action<AnalyticsState> StateAdded = a => { };
        public static event Action SessionEnded = () => { };
    }
}
