/*
 * Keeps a row of tab toggles and their panels in step so that only the panel at m_SelectedID is
 * shown. Selection changes arrive through the SelectedID setter, from a toggle turning on, or from
 * Previous and Next, and each one ends in Sync. Sync shows or hides each toggle by its visibility
 * flag and shows only the selected panel. Setup, enabling and registration sync immediately, while
 * selection changes let panels animate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    public class UITabPanel : MonoBehaviour
    {
        [SerializeField]
        private List<TabInfo> m_Tabs = new List<TabInfo>();
        [SerializeField]
        private int m_SelectedID;
        /// <summary>
        /// A struct, so entries read from m_Tabs are copies and must be written back after any
        /// change.
        /// </summary>
        [Serializable]
        private struct TabInfo
        {
            public UIToggleable m_TabToggle;
            public UIShowable m_Panel;
            public bool m_IsVisible;
        }

        protected void Start()
        {
            foreach (var tab in m_Tabs)
            {
                HookTab(tab.m_TabToggle);
            }
            Sync(immediate: true);
        }

        protected void OnEnable()
        {
            Sync(immediate: true);
        }

        protected void OnDestroy()
        {
            foreach (var tab in m_Tabs)
            {
                UnhookTab(tab.m_TabToggle);
            }
        }

        public int SelectedID
        {
            get { return m_SelectedID; }
            set
            {
                // Out-of-range values clamp to the nearest tab instead of being rejected.
                value = Mathf.Clamp(value, 0, m_Tabs.Count - 1);
                if (m_SelectedID != value)
                {
                    m_SelectedID = value;
                    Sync(immediate: false);
                }
            }
        }

        public int GetTabID(UIToggleable tabToggle)
        {
            if (tabToggle != null)
            {
                return m_Tabs.FindIndex((i) => i.m_TabToggle == tabToggle);
            }
            return -1;
        }

        public int GetPanelID(UIShowable panel)
        {
            if (panel != null)
            {
                return m_Tabs.FindIndex((i) => i.m_Panel == panel);
            }
            return -1;
        }

        public int RegisterTab(UIToggleable tabToggle, UIShowable panel)
        {
            if (tabToggle != null && panel != null)
            {
                TabInfo info = new TabInfo()
                {
                    m_TabToggle = tabToggle,
                    m_Panel = panel,
                    m_IsVisible = true,
                };

                HookTab(tabToggle);
                m_Tabs.Add(info);
                Sync(immediate: true);
                // The new tab takes the last index; -1 means that an argument was null and nothing
                // was added.
                return (m_Tabs.Count - 1);
            }
            return -1;
        }

        public void UnregisterTab(int tabID)
        {
            if (tabID >= 0 && tabID < m_Tabs.Count)
            {
                var info = m_Tabs[tabID];
                if (info.m_TabToggle != null)
                {
                    UnhookTab(info.m_TabToggle);
                }
                // Later tabs move down one index; the selected number is only clamped to the new
                // range, not shifted.
                m_Tabs.RemoveAt(tabID);
                m_SelectedID = Mathf.Clamp(m_SelectedID, 0, m_Tabs.Count - 1);
                Sync(immediate: false);
            }
        }

        public void SetTabVisible(int tabID, bool isVisible)
        {
            if (tabID >= 0 && tabID < m_Tabs.Count)
            {
                var info = m_Tabs[tabID];
                if (info.m_IsVisible != isVisible)
                {
                    info.m_IsVisible = isVisible;
                    m_Tabs[tabID] = info;

                    if (m_SelectedID == tabID)
                    {
                        // Hiding the selected tab moves the selection to the first visible tab, or
                        // to -1 when none remain, which shows no panel.
                        m_SelectedID = m_Tabs.FindIndex((t) => t.m_IsVisible);
                    }

                    Sync(immediate: false);
                }
            }
        }

        public void Previous()
        {
            // Both directions need at least one tab, since the modulo divides by the count. A
            // selection of -1 starts Previous from 0, so the first step lands on the last tab.
            var start = m_SelectedID < 0 ? 0 : m_SelectedID;
            var current = start;
            do
            {
                // Adding Count - 1 instead of subtracting 1 keeps the modulo non-negative: with 4
                // tabs, 0 goes to 3.
                current = (current + m_Tabs.Count - 1) % m_Tabs.Count;
                // Hidden tabs are skipped. After a full circle the loop stops, leaving the
                // selection unchanged if no tab is visible.
                if (m_Tabs[current].m_IsVisible)
                {
                    SelectedID = current;
                    break;
                }
            }
            while (current != start);
        }

        public void Next()
        {
            // A selection of -1 starts Next from the last index, so the first step lands on tab 0.
            var start = m_SelectedID < 0 ? m_Tabs.Count - 1 : m_SelectedID;
            var current = start;
            do
            {
                current = (current + 1) % m_Tabs.Count;
                if (m_Tabs[current].m_IsVisible)
                {
                    SelectedID = current;
                    break;
                }
            }
            while (current != start);
        }

        private void Sync(bool immediate)
        {
            for (int i = 0; i < m_Tabs.Count; i++)
            {
                TabInfo info = m_Tabs[i];

                bool isSelected = (i == m_SelectedID);

                info.m_TabToggle.Ref()?.gameObject.SetActive(info.m_IsVisible);
                // Toggles always switch state at once; only panels follow the immediate flag.
                info.m_TabToggle.Ref()?.SetIsToggled(isSelected, immediate: true);
                info.m_Panel.Ref()?.SetShown(isSelected, immediate: immediate);
            }
        }

        private void HookTab(UIToggleable tabToggle)
        {
            if (tabToggle != null)
            {
                tabToggle.IsToggledChanged.AddListener(TabToggle_ValueChanged);
            }
        }

        private void UnhookTab(UIToggleable tabToggle)
        {
            if (tabToggle != null)
            {
                tabToggle.IsToggledChanged.RemoveListener(TabToggle_ValueChanged);
            }
        }

        private void TabToggle_ValueChanged(UIToggleable tabToggle, bool value)
        {
            if (value)
            {
                // Only a toggle turning on changes the selection; a toggle not in the list gives
                // -1, which the setter clamps to 0.
                SelectedID = GetTabID(tabToggle);
            }
        }
    }
}
