/*
 * Drives a sibling UIToggleable from selection events; by default selecting turns it on and
 * deselecting leaves it as it is.
 */
using Fentafen;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class UIToggleOnSelect : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private ToggleStates m_SelectedState = ToggleStates.On;
        [SerializeField]
        private ToggleStates m_DeselectedState = ToggleStates.NoChange;

        private UIToggleable m_Toggle;

        protected void Start()
        {
            // Looked up in Start, so selection events before Start, or with no UIToggleable
            // present, change nothing.
            m_Toggle = GetComponent<UIToggleable>();
        }

        public void OnSelect(BaseEventData eventData)
        {
            SyncToggle(m_SelectedState);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            SyncToggle(m_DeselectedState);
        }

        private void SyncToggle(ToggleStates state)
        {
            if (m_Toggle != null)
            {
                // NoChange matches no case and leaves the toggle untouched.
                switch (state)
                {
                    case ToggleStates.Off: m_Toggle.IsToggled = false; break;
                    case ToggleStates.On: m_Toggle.IsToggled = true; break;
                }
            }
        }

        private enum ToggleStates
        {
            NoChange,
            Off,
            On
        }
    }
}
