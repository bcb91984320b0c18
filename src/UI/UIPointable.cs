/*
 * Tracks pointer hover and press on a UI element, mirrors each into a UIAnimations state, and
 * plays sounds and raises UnityEvents only when a flag actually changes. Enter and down set their
 * flag to the element's interactability from InteractableHelper. They can also select the object
 * through SelectionHelper when configured. Exit and up always clear their flag. OnDisable clears
 * both flags without sounds or events and snaps the animations.
 */
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(UIAnimations))]
    public class UIPointable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// A concrete serializable subclass lets the generic event appear and serialize in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public class IsHoveredChangedEvent : UnityEvent<UIPointable, bool> { }

        [System.Serializable]
        public class IsPressedChangedEvent : UnityEvent<UIPointable, bool> { }

        [Header("Settings")]
        [SerializeField]
        private bool m_SelectOnEnter;
        
        [SerializeField]
        private bool m_SelectOnPressed = true;

        [Header("Animations")]
        [SerializeField]
        private string m_HoveredAnimID = "Hovered";

        [SerializeField]
        private string m_PressedAnimID = "Pressed";

        [Header("Sfx")]
        [SerializeField]
        private SoundEffect m_SelectSfx;

        [SerializeField]
        private SoundEffect m_EnteredSfx;

        [SerializeField]
        private SoundEffect m_ExitedSfx;

        [SerializeField]
        private SoundEffect m_PressedSfx;

        [SerializeField]
        private SoundEffect m_ReleasedSfx;


        [Header("Events")]
        [SerializeField]
        private IsHoveredChangedEvent m_IsHoveredChanged = new IsHoveredChangedEvent();

        [SerializeField]
        private IsPressedChangedEvent m_IsPressedChanged = new IsPressedChangedEvent();

        private UIAnimations m_Animations;

        private bool m_IsHovered;
        private bool m_IsPressed;

        protected void OnEnable()
        {
            // Immediate so a re-enabled element shows its flags without a transition; after
            // OnDisable both flags are false.
            SyncHoveredAnim(true);
            SyncPressedAnim(true);
        }

        protected void OnDisable()
        {
            // Reset without sounds or change events.
            m_IsHovered = false;
            m_IsPressed = false;

            SyncHoveredAnim(true);
            SyncPressedAnim(true);
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            bool isSelected = (SelectionHelper.GetSelected() == gameObject);
            bool isInteractable = InteractableHelper.IsInteractable(gameObject);

            bool hoveredBefore = m_IsHovered;
            // Hover follows interactability, so entering a non-interactable element leaves the
            // flag false and plays no sound.
            m_IsHovered = isInteractable;

            if (hoveredBefore != m_IsHovered)
                m_EnteredSfx.Ref()?.Play();
            
            // Synced on every enter, even when the flag did not change.
            SyncHoveredAnim(false);

            // Requires interactability and that the object is not already selected, so re-entering
            // a selected element does not play the select sound again.
            if (m_SelectOnEnter && !isSelected && isInteractable)
            {
                m_SelectSfx.Ref()?.Play();
                
                SelectionHelper.SetSelected(gameObject, false);
            }
            
            // Raised last, after the sound, the animation and any selection.
            if (hoveredBefore != m_IsHovered)
                IsHoveredChanged.Invoke(this, m_IsHovered);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            bool hoveredBefore = m_IsHovered;
            // Cleared unconditionally, whatever the interactability.
            m_IsHovered = false;

            if (hoveredBefore != m_IsHovered)
                m_ExitedSfx.Ref()?.Play();
            
            SyncHoveredAnim(false);

            if (hoveredBefore != m_IsHovered)
                IsHoveredChanged.Invoke(this, m_IsHovered);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            bool isSelected = (SelectionHelper.GetSelected() == gameObject);
            bool isInteractable = InteractableHelper.IsInteractable(gameObject);

            bool pressedBefore = m_IsPressed;
            // As with hover, a non-interactable element never becomes pressed.
            m_IsPressed = isInteractable;

            if (pressedBefore != m_IsPressed)
                m_PressedSfx.Ref()?.Play();
            
            SyncPressedAnim(false);
            
            // Like the enter path, this selects only when the object is not already
            // selected.
            if (m_SelectOnPressed && !isSelected && isInteractable)
            {
                m_SelectSfx.Ref()?.Play();

                SelectionHelper.SetSelected(gameObject, false);
            }

            if (pressedBefore != m_IsPressed)
                IsPressedChanged.Invoke(this, m_IsPressed);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            bool pressedBefore = m_IsPressed;
            // Cleared unconditionally; the released sound plays only if a press had been recorded.
            m_IsPressed = false;

            if (pressedBefore != m_IsPressed)
                m_ReleasedSfx.Ref()?.Play();

            SyncPressedAnim(false);

            if (pressedBefore != m_IsPressed)
                IsPressedChanged.Invoke(this, m_IsPressed);
        }

        public bool IsHovered => m_IsHovered;

        public bool IsPressed => m_IsPressed;

        public IsHoveredChangedEvent IsHoveredChanged => m_IsHoveredChanged;

        public IsPressedChangedEvent IsPressedChanged => m_IsPressedChanged;

        private UIAnimations Animations => (m_Animations = (m_Animations != null) ? m_Animations : GetComponent<UIAnimations>());

        private void SyncHoveredAnim(bool immediate)
        {
            Animations.Ref()?.SetState(m_HoveredAnimID, m_IsHovered, immediate);
        }

        private void SyncPressedAnim(bool immediate)
        {
            Animations.Ref()?.SetState(m_PressedAnimID, m_IsPressed, immediate);
        }

        /// <summary>
        /// Calls to this method are compiled away unless LOGGING is defined.
        /// </summary>
        [System.Diagnostics.Conditional("LOGGING")]
        private void Log(string text)
        {
            Debug.Log("[UIPointable:" + gameObject.name + "] " + text);
        }
    }
}
