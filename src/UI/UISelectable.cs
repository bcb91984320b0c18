/*
 * Tracks whether a UI object is the current selection, plays sounds on selection, deselection and
 * navigation, and drives a selected animation state on a sibling UIAnimations. Every instance
 * joins a static registry from Awake to OnDestroy, which includes the time it spends disabled.
 * While enabled it listens to InputManager, so raised events resync the animation, which stays off
 * on the Mobile scheme unless m_ShowSelectedInTouch is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Fentafen;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(UIInteractable))]
    public class UISelectable : MonoBehaviour, IGameEventListener, ISelectHandler, IDeselectHandler
    {
        [HeaderAttribute("Settings")]
        [SerializeField]
        private bool m_IsSelectable = true;
        [SerializeField]
        private bool m_ShowSelectedInTouch;

        [HeaderAttribute("Sfx")]
        [SerializeField]
        private SoundEffect m_SelectedSfx;
        [SerializeField]
        private SoundEffect m_DeselectedSfx;
        [SerializeField]
        private SoundEffect m_NavigatedToSfx;

        [HeaderAttribute("Animations")]
        [SerializeField]
        private string m_SelectedAnimID = "Selected";

        private UIAnimations m_Animations;
        private bool m_IsSelected;

        /// <summary>
        /// Filled in Awake and emptied in OnDestroy, so disabled instances stay listed; Awake runs
        /// only once the GameObject has been active.
        /// </summary>
        private static readonly HashSet<UISelectable> ms_AllSelectables = new HashSet<UISelectable>();

        public static IEnumerable<UISelectable> All => ms_AllSelectables;

        public event Action<UISelectable, bool> IsSelectedChanged = (_, __) => { };
        public event Action<UISelectable> NavigatedTo = _ => { };

        protected void Awake()
        {
            ms_AllSelectables.Add(this);
        }

        protected void OnEnable()
        {
            InputManager.Instance.Ref()?.RegisterListener(this);
            var selected = SelectionHelper.GetSelected();
            // The selection may have changed while this was disabled, so it is re-read instead of
            // trusting the old flag.
            m_IsSelected = selected == gameObject;
            // Immediate, so enabling and disabling snap the animation without a transition.
            SyncSelectedAnim(true);
        }

        protected void OnDisable()
        {
            InputManager.Instance.Ref()?.UnregisterListener(this);
            m_IsSelected = false;
            SyncSelectedAnim(true);
        }

        protected void OnDestroy()
        {
            ms_AllSelectables.Remove(this);
        }

        public bool IsSelectable
        {
            get => m_IsSelectable;
            set => m_IsSelectable = value;
        }

        public bool IsSelected => m_IsSelected;

        /// <summary>
        /// Both the local flag and InteractableHelper's view of the hierarchy must allow selection.
        /// </summary>
        public bool IsSelectableInHierarchy => m_IsSelectable && InteractableHelper.IsInteractable(gameObject);

        public void OnSelect(BaseEventData eventData)
        {
            m_IsSelected = true;
            m_SelectedSfx.Ref()?.Play();
            SyncSelectedAnim(false);
            IsSelectedChanged(this, m_IsSelected);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            m_IsSelected = false;
            m_DeselectedSfx.Ref()?.Play();
            SyncSelectedAnim(false);
            IsSelectedChanged(this, m_IsSelected);
        }

        public void OnNavigatedTo(BaseEventData eventData)
        {
            m_NavigatedToSfx.Ref()?.Play();
            NavigatedTo(this);
        }

        public void Select(bool force = false)
        {
            // force bypasses both checks; the single | evaluates both operands but acts as a
            // logical or here.
            if (IsSelectableInHierarchy | force)
                SelectionHelper.SetSelected(gameObject);
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // When touch shows selection, the animation doesn't depend on the scheme, so there is
            // nothing to resync.
            if (!m_ShowSelectedInTouch)
                SyncSelectedAnim(false);
        }

        private UIAnimations Animations =>
            m_Animations = m_Animations != null ? m_Animations : GetComponent<UIAnimations>();

        private void SyncSelectedAnim(bool immediate)
        {
            var isSelected = IsSelected;

            if (!m_ShowSelectedInTouch)
            {
                // With no InputManager the scheme counts as None, which keeps the selected look.
                var scheme = InputManager.Instance.Ref()?.ActiveScheme ?? InputManager.Scheme.None;
                if (scheme == InputManager.Scheme.Mobile)
                    isSelected = false;
            }

            Animations.Ref()?.SetState(m_SelectedAnimID, isSelected, immediate);
        }

        /// <summary>
        /// Calls are compiled away unless LOGGING is defined.
        /// </summary>
        [Conditional("LOGGING")]
        private void Log(string text)
        {
            UnityEngine.Debug.Log($"[UISelectable:{name}] {text}");
        }
    }
}
