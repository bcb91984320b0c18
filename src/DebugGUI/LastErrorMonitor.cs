/*
 * Shows the first and the most recent error recorded by LogHistory, with call stacks in the All
 * state. The threaded log callback only marks the monitor dirty, and the copy from LogHistory
 * happens in Sync on the Layout pass, so the display strings are built during the GUI pass and not
 * in the callback.
 */
using UnityEngine;

namespace DebugGUI
{
    public class LastErrorMonitor : BaseMonitor
    {
        bool m_IsDirty;

        string m_FirstError;
        string[] m_FirstCallStack;

        string m_LastError;
        string[] m_LastCallStack;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Marked dirty on enable, so the first Sync loads errors logged while the monitor was
            // disabled.
            m_IsDirty = true;
            Application.logMessageReceivedThreaded += Application_Log;
        }

        protected void OnDisable()
        {
            Application.logMessageReceivedThreaded -= Application_Log;
        }

        public override string Title => "Errors";

        /// <summary>
        /// Off never shows the monitor, Minimal shows it once an error exists, and All always shows
        /// it.
        /// </summary>
        public override bool GetIsVisible(DebugGUI.States guiState)
        {
            switch (guiState)
            {
                case DebugGUI.States.Minimal:
                    return m_FirstError != null;
                case DebugGUI.States.All:
                    return true;
                default:
                    return false;
            }
        }

        public override void Sync(DebugGUI.States guiState)
        {
            base.Sync(guiState);

            if (m_IsDirty)
            {
                SyncHistory();
            }
        }

        public override void Draw(DebugGUI.States guiState)
        {
            TitleRow(Title);
            if(m_FirstError != null)
            {
                LabelRow(m_FirstError);
                if(guiState == DebugGUI.States.All)
                {
                    foreach(var stack in m_FirstCallStack)
                    {
                        LabelRow(stack);
                    }
                }
            }
            else 
            {
                LabelRow(Success("No errors"));
            }

            if(m_LastError != null)
            {
                LabelRow(m_LastError);
                if(guiState == DebugGUI.States.All)
                {
                    foreach(var stack in m_LastCallStack)
                    {
                        LabelRow(stack);
                    }
                }
            }
        }

        private void SyncHistory()
        {
            // Cleared before the copy, so a log arriving during the copy sets it again and the
            // next Sync repeats the copy.
            m_IsDirty = false;

            var first = LogHistory.FirstError;
            var last = LogHistory.LastError;

            // A default LogItem has a null Message, meaning no error has been logged yet.
            if(first.Message != null)
            {
                m_FirstError = Error(FormatLog(first.TimeStamp, first.Message));
                m_FirstCallStack = first.StackTrace.Split('\n');
            }
            else
            {
                m_FirstError = null;
                m_FirstCallStack = null;
            }

            // The object casts compare references. With one error logged, first and last share the
            // same string, so the last entry is hidden rather than shown twice.
            if(last.Message != null && (object)first.Message != (object)last.Message)
            {
                m_LastError = Error(FormatLog(last.TimeStamp, last.Message));
                m_LastCallStack = last.StackTrace.Split('\n');
            }
            else
            {
                m_LastError = null;
                m_LastCallStack = null;
            }
        }

        private void Application_Log(string message, string stackTrace, LogType type)
        {
            m_IsDirty = true;
        }
    }
}
