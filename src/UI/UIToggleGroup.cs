/*
 * Makes registered toggles act as a radio group in which the group's Value is the toggle that
 * should be on. Turning a toggle on sets Value. The Value setter then switches every registered
 * toggle to match before raising ValueChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    public class UIToggleGroup : MonoBehaviour
    {
        [HeaderAttribute("Settings")]
        [SerializeField]
        private UIToggleable m_InitialValue;

        private readonly HashSet<UIToggleable> m_AllToggles = new HashSet<UIToggleable>();
        private UIToggleable m_Value;

        public event Action<UIToggleGroup, UIToggleable> ValueChanged = (_, __) => { };

        protected void Start()
        {
            if (m_InitialValue != null)
            {
                m_Value = m_InitialValue;
                // Start assigns m_Value directly, so the initial choice raises no ValueChanged.
                m_InitialValue.SetIsToggled(true, false);
            }
            SyncToggles();
        }

        public UIToggleable Value
        {
            get => m_Value;
            set
            {
                if (m_Value != value)
                {
                    m_Value = value;
                    SyncToggles();
                    ValueChanged(this, m_Value);
                }
            }
        }

        public void SetValue(UIToggleable value)
        {
            Value = value;
        }

        public void RegisterToggle(UIToggleable toggle)
        {
            if (toggle == null || m_AllToggles.Contains(toggle))
                return;

            // A newly registered toggle takes its state from the current Value, so late
            // registrations stay consistent with the group.
            toggle.IsToggled = toggle == m_Value;
            m_AllToggles.Add(toggle);
            toggle.IsToggledChanged.AddListener(Toggle_ValueChanged);
        }

        public void UnregisterToggle(UIToggleable toggle)
        {
            if (toggle == null || !m_AllToggles.Contains(toggle))
                return;

            // Removing the chosen toggle clears Value without raising ValueChanged.
            if (toggle == m_Value)
                m_Value = null;

            m_AllToggles.Remove(toggle);
            toggle.IsToggledChanged.RemoveListener(Toggle_ValueChanged);
        }

        private void SyncToggles()
        {
            foreach (var toggle in m_AllToggles)
                toggle.IsToggled = toggle == m_Value;
        }

        private void Toggle_ValueChanged(UIToggleable toggle, bool value)
        {
            // Off transitions are ignored, so switching the current toggle off leaves Value
            // unchanged. When SyncToggles turns on the toggle already held in Value, the setter's
            // equality check stops any further work.
            if (value)
                Value = toggle;
        }
    }
}
