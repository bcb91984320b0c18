/*
 * Two serializable string records: an event with ID, value and scene, and a state with ID and
 * value.
 */
using System;

namespace Fentafen.Analytics
{
    [Serializable]
    public struct AnalyticsEvent
    {
        public string EventID;
        public string Value;
        public string Scene;
    }

    [Serializable]
    public struct AnalyticsState
    {
        public string StateID;
        public string Value;
    }
}
