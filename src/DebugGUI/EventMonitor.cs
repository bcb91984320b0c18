/*
 * Watches a configured list of game events and shows each one as a text block with a Raise button.
 * Sync rebuilds each event's text on the Layout pass, stamps the time whenever the text changes
 * and asks the base class to make the monitor visible. Draw shows every event in the All state,
 * and otherwise only those that changed within Timeout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DebugGUI
{
    public class EventMonitor : BaseMinimalMonitor
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            // Clearing makes every event count as changed on the next Sync, since a missing entry
            // has null text.
            m_Output.Clear();
        }

        public override string Title => m_Title;

        public override void Sync(DebugGUI.States guiState)
        {
            foreach (var ge in m_Events)
            {
                if (ge != null)
                {
                    var text = GetText(ge);

                    // A missing entry yields a default VarInfo, so an event is stored the first
                    // time it is seen.
                    m_Output.TryGetValue(ge, out var info);
                    if (info.Text != text)
                    {
                        info.LastChanged = DateTime.Now;
                        info.Text = text;
                        m_Output[ge] = info;

                        MakeVisible();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the highlighted name followed by one line for each awaited item and each
        /// listener. Unity objects are shown by name and other listeners by their ToString.
        /// </summary>
        private string GetText(GameEvent ge)
        {
            var text = Highlight(ge.name);

            if (ge is SyncEvent sync)
            {
                foreach (var waitingFor in sync.WaitingFor)
                {
                    text += $"\nWaiting for: {waitingFor}";
                }

                foreach (var listener in sync.Listeners)
                {
                    if(listener is UnityEngine.Object uo)
                    {
                        text += $"\nListener: {uo.name}";
                    }
                    else
                    {
                        text += $"\nListener: {listener}";
                    }
                }
            }

            if(ge is PhaseEvent phase)
            {
                foreach (var waitingFor in phase.WaitingFor)
                {
                    text += $"\nWaiting for: {waitingFor}";
                }
            
                foreach (var listener in phase.Listeners)
                {
                    if(listener is UnityEngine.Object uo)
                    {
                        text += $"\nListener: {uo.name}";
                    }
                    else
                    {
                        text += $"\nListener: {listener}";
                    }
                }
            }

            return text;
        }

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);
            foreach (var ge in m_Events)
            {
                if (ge != null && m_Output.TryGetValue(ge, out var info))
                {
                    // If Timeout were 5 seconds, an event last changed 6 seconds ago would be
                    // hidden in Minimal but still shown in All.
                    if (guiState == DebugGUI.States.All || (info.LastChanged + Timeout) >= DateTime.Now)
                    {
                        // A true result from ButtonRow raises the event.
                        if (ButtonRow(info.Text, "Raise"))
                        {
                            ge.Raise();
                        }
                    }
                }
            }
        }

        private struct VarInfo
        {
            public DateTime LastChanged;
            public string Text;
        }

        [SerializeField] string m_Title = "Events";
        [SerializeField] List<GameEvent> m_Events = new List<GameEvent>();
        /// <summary>
        /// Keyed by event; holds the last built text and the time it last changed.
        /// </summary>
        readonly Dictionary<GameEvent, VarInfo> m_Output = new Dictionary<GameEvent, VarInfo>();
    }
}
