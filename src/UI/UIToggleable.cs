using Fentafen.Audio;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI
{
    /// <summary>
    /// Toggleable element for UI that can be used in toggle groups or as toggle buttons
    /// </summary>
    public class UIToggleable : MonoBehaviour, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>Event callback for when IsToggled value changes</summary>
        [System.Serializable]
        public class IsToggledChangedUnityEvent : UnityEvent<UIToggleable, bool>
        {
        }

        /// <summary>States of the toggleable</summary>
        private enum ClickActions
        {
            None,
            SetOnClick,
            ToggleOnClick,
        }

        /// <summary>Actions to perform on click</summary>
        [Header("Settings")]
        [SerializeField]
        private ClickActions m_ClickAction = ClickActions.ToggleOnClick;

        /// <summary>Animation ID to display state</summary>
        [Header("Animations")]
        [SerializeField]
        private string m_ToggledAnimID = "Toggled";

        /// <summary>Event invoked when IsToggled changes</summary>
        [Header("Events")]
        [SerializeField]
        private IsToggledChangedUnityEvent m_IsToggledChanged = new IsToggledChangedUnityEvent();

        /// <summary>Current value</summary>
        [SerializeField]
        private bool m_IsToggled;

        /// <summary>Toggle group for this toggle</summary>
        [SerializeField]
        private UIToggleGroup m_Group;

        /// <summary>Sound to play when toggled</summary>
        [Header("Sfx")]
        [SerializeField]
        private SoundEffect m_ToggledSfx;

        /// <summary>Sound to play when untoggled</summary>
        [SerializeField]
        private SoundEffect m_UntoggledSfx;

        // Animator
        private UIAnimations m_Animations;

        /// <summary>
        /// Registration waits for Start rather than Awake so the group has had its own Awake before
        /// this toggle joins it.
        /// </summary>
        protected void Start()
        {
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
            }
        }

        protected void OnEnable()
        {
            // Snaps the animation to the stored state without a transition, so a toggle re-enabled
            // while hidden shows its value at once instead of animating into it.
            SyncToggledAnim(true);
        }

        /// <summary>
        /// Leaves the group on destroy so the group keeps no reference to a destroyed toggle.
        /// </summary>
        protected void OnDestroy()
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            PerformClick();
        }

        void ISubmitHandler.OnSubmit(BaseEventData eventData)
        {
            PerformClick();
        }

        /// <summary>Gets or sets whether toggle is toggled</summary>
        public bool IsToggled
        {
            get
            {
                return m_IsToggled;
            }
            set
            {
                SetIsToggled(value);
            }
        }

        /// <summary>Gets or sets the toggle group</summary>
        public UIToggleGroup Group
        {
            get
            {
                return m_Group;
            }
            set
            {
                // Assigning the same group again does nothing, so a toggle is never registered
                // twice in one group.
                if (m_Group != value)
                {
                    if (m_Group != null)
                    {
                        m_Group.UnregisterToggle(this);
                    }
                    m_Group = value;
                    if (m_Group != null)
                    {
                        m_Group.RegisterToggle(this);
                    }
                }
            }
        }

        /// <summary>Sets IsToggled with events</summary>
        public void SetIsToggled(bool value, bool raiseEvent = true, bool immediate = false)
        {
            // Setting the current value again is a no-op: no sound, no animation change and no
            // event.
            if (m_IsToggled != value)
            {
                m_IsToggled = value;
                if (m_IsToggled)
                {
                    // A missing sound is allowed; Ref() turns a destroyed or unassigned reference
                    // into null so the call is skipped.
                    m_ToggledSfx.Ref()?.Play();
                }
                else
                {
                    m_UntoggledSfx.Ref()?.Play();
                }
                // The animation is synced before listeners run, so a handler that reads the visual
                // state sees the new value.
                SyncToggledAnim(immediate);
                // Passing raiseEvent false still plays the sound and animation; only listeners are
                // skipped.
                if (raiseEvent)
                {
                    IsToggledChanged.Invoke(this, value);
                }
            }
        }

        /// <summary>Gets event invoked when IsToggled value changes</summary>
        public IsToggledChangedUnityEvent IsToggledChanged => m_IsToggledChanged;

        /// <summary>Gets or attempts to locate animations</summary>
        private UIAnimations Animations => m_Animations = m_Animations != null ?
            m_Animations : GetComponent<UIAnimations>();

        /// <summary>Synchronizes the animation to match the state</summary>
        private void SyncToggledAnim(bool immediate = false)
        {
            Animations.Ref()?.SetState(m_ToggledAnimID, m_IsToggled, immediate);
        }

        /// <summary>Performs the action in response to a click</summary>
        private void PerformClick()
        {
            // None falls through with no case, so clicks and submits are ignored entirely.
            switch (m_ClickAction)
            {
                case ClickActions.SetOnClick:
                    // SetOnClick only ever turns the toggle on; a second click on a toggled item
                    // does nothing, which suits radio-style groups.
                    IsToggled = true;
                    break;
                case ClickActions.ToggleOnClick:
                    // Goes through the property so sounds, animation and events fire just as for
                    // code changes.
                    IsToggled = !IsToggled;
                    break;
            }
        }
    }
}
