/*
 * Gives a UI element one place to reach its optional behaviour components on the same GameObject,
 * such as clicking, pointing, interactability and toggling. Awake caches each component once.
 * Every property goes through Get, which returns the cached reference or looks the component up
 * again. The forwarding methods and event properties fall back to doing nothing or returning null
 * when a component is absent. IsInteractable and IsInteractableInHierarchy read the cached field
 * directly instead.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    public class UIComponent : MonoBehaviour
    {
        private bool m_IsInitialised;

        private UIAnimations m_Animations;
        private UIClickable m_Clickable;
        private UISelectable m_Selectable;
        private UIPointable m_Pointable;
        private UIInteractable m_Interactable;
        private UIToggleable m_Toggleable;
        private UINavigable m_Navigable;

        protected virtual void Awake()
        {
            Initialise();
        }

        public UIAnimations Animations => Get(ref m_Animations);

        public UIClickable Clickable => Get(ref m_Clickable);

        public UISelectable Selectable => Get(ref m_Selectable);

        public UIPointable Pointable => Get(ref m_Pointable);

        public UIInteractable Interactable => Get(ref m_Interactable);

        public UIToggleable Toggleable => Get(ref m_Toggleable);

        public UINavigable Navigable => Get(ref m_Navigable);

        /// <summary>
        /// Reads the cached field without Initialise or GetComponent, so it reflects only what
        /// Awake or an earlier property access stored; with no component it yields false.
        /// </summary>
        public bool IsInteractable => m_Interactable.Ref()?.IsInteractable ?? false;
        public bool IsInteractableInHierarchy => m_Interactable.Ref()?.IsInteractableInHierarchy ?? false;

        public void Click(bool isPointer = false, bool isSubmit = false)
        {
            Clickable.Ref()?.Click(isPointer, isSubmit);
        }

        public void SetInteractable(bool isInteractable)
        {
            Interactable.Ref()?.SetInteractable(isInteractable);
        }

        public UnityEvent PointerClicked => Clickable.Ref()?.PointerClicked;
        public UnityEvent Submitted => Clickable.Ref()?.Submitted;
        public UnityEvent Clicked => Clickable.Ref()?.Clicked;
        public UIPointable.IsHoveredChangedEvent IsHoveredChanged => Pointable.Ref()?.IsHoveredChanged;
        public UIPointable.IsPressedChangedEvent IsPressedChanged => Pointable.Ref()?.IsPressedChanged;
        public UnityEvent IsInteractableChanged => Interactable.Ref()?.IsInteractableChanged;
        public UIToggleable.IsToggledChangedUnityEvent ToggledChanged => Toggleable.Ref()?.IsToggledChanged;

        protected virtual void Initialise()
        {
            // The flag makes the lookups run once, even though Initialise is reached from Awake
            // and from every Get call.
            if (!m_IsInitialised)
            {
                m_IsInitialised = true;

                m_Animations = GetComponent<UIAnimations>();
                m_Clickable = GetComponent<UIClickable>();
                m_Selectable = GetComponent<UISelectable>();
                m_Pointable = GetComponent<UIPointable>();
                m_Interactable = GetComponent<UIInteractable>();
                m_Toggleable = GetComponent<UIToggleable>();
                m_Navigable = GetComponent<UINavigable>();
            }
        }

        /// <summary>
        /// Calls Initialise first, so a property used before Awake still fills the cache.
        /// </summary>
        private T Get<T>(ref T value) where T : UnityEngine.Object
        {
            Initialise();
            // When Ref yields null, GetComponent runs again and the result is written back through
            // the ref parameter. A component added after initialisation is therefore picked up on
            // its next access.
            return value = value.Ref() ?? GetComponent<T>();
        }
    }
}
