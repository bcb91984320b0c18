/*
 * Draws the overlay's menu: a header row with an Off button and an expand toggle, then rows of
 * toggle buttons that switch sibling monitors' GameObjects on and off. Siblings are collected once
 * in Start and split by IsExclusive. Turning an exclusive monitor on first turns every exclusive
 * one off, so through this menu at most one exclusive monitor is active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DebugGUI
{
    public class DebugMenuMonitor : BaseMonitor
    {
        readonly List<BaseMonitor> m_Monitors = new List<BaseMonitor>();
        readonly List<BaseMonitor> m_ExclusiveMonitors = new List<BaseMonitor>();
        readonly List<BaseMonitor> m_NonExclusiveMonitors = new List<BaseMonitor>();

        bool m_IsExpanded = true;

        protected void Start()
        {
            m_Monitors.Clear();
            m_ExclusiveMonitors.Clear();
            m_NonExclusiveMonitors.Clear();

            // Siblings are the other children of this monitor's parent; monitors added after Start
            // are not listed.
            foreach (Transform child in transform.parent)
            {
                var monitor = child.GetComponent<BaseMonitor>();
                if (monitor != null && monitor != this)
                {
                    m_Monitors.Add(monitor);
                }
            }

            m_ExclusiveMonitors.AddRange(m_Monitors.Where(m => m.IsExclusive));
            m_NonExclusiveMonitors.AddRange(m_Monitors.Where(m => !m.IsExclusive));
        }

        public override string Title => "Debug Menu";

        public override void Draw(DebugGUI.States guiState)
        {
            BeginRow();
            TitleText(Title);
            LabelText("  |  ");
            ToggleButton("Off", Owner.State == DebugGUI.States.Off, onPress: () => { Owner.State = DebugGUI.States.Off; });
            // Shows ">" while expanded and "<" while collapsed; each press flips the state.
            ToggleButton(m_IsExpanded ? ">" : "<", m_IsExpanded, onPress: () => { m_IsExpanded = !m_IsExpanded; });
            EndRow();

            if (m_IsExpanded)
            {
                DrawMonitorsMenu(m_ExclusiveMonitors);
                DrawMonitorsMenu(m_NonExclusiveMonitors);
            }
        }

        private void DrawMonitorsMenu(IEnumerable<BaseMonitor> monitors)
        {
            BeginRow();

            var index = 0;
            foreach (var monitor in monitors)
            {
                if (monitor != null)
                {
                    // Toggle visibility
                    var isActive = monitor.gameObject.activeSelf;
                    // The returned flag is compared with the current active state, and a
                    // difference means the button was pressed on this pass.
                    var newIsActive = ToggleButton(monitor.Title, isActive, onPress: null);
                    if (newIsActive != isActive)
                    {
                        if (newIsActive && monitor.IsExclusive)
                        {
                            // Disable other exclusives
                            DisableExclusives();
                        }

                        // The chosen monitor is enabled after the exclusives are cleared, so it
                        // ends up the only exclusive one active.
                        monitor.gameObject.SetActive(newIsActive);
                    }
                }

                index++;
            }

            EndRow();
        }

        private void DisableExclusives()
        {
            foreach (var monitor in m_ExclusiveMonitors)
            {
                monitor.gameObject.SetActive(false);
            }
        }
    }
}
