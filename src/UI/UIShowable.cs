/*
 * Wraps one animation ID on a sibling UIAnimations as a shown or hidden state with completion
 * tracking. Show and Hide apply or remove that animation and mark completion from its callback,
 * and SetShown adds a shortcut for requests that change nothing. Start, OnEnable and OnDisable can
 * each force a state. The Show and Hide actions first snap to the opposite state so the transition
 * plays in full.
 */
using Fentafen;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    [RequireComponent(typeof(UIAnimations))]
    public class UIShowable : MonoBehaviour
    {
        [SerializeField]
        private string m_ShowAnimID = "Shown";
        [SerializeField]
        private InitialStates m_StartAction = InitialStates.DoNothing;
        [SerializeField]
        private InitialStates m_OnEnableAction = InitialStates.DoNothing;
        [SerializeField]
        private EndStates m_OnDisableAction = EndStates.DoNothing;

        private UIAnimations m_Animations;
        /// <summary>
        /// Null until the first Show or Hide, so the first SetShown always runs; IsShown reads it
        /// as false meanwhile.
        /// </summary>
        private bool? m_IsShown;
        /// <summary>
        /// Set at once for immediate calls, otherwise only when UIAnimations invokes the completion
        /// callback.
        /// </summary>
        private bool m_IsComplete;

        protected void Start()
        {
            switch (m_StartAction)
            {
                case InitialStates.Show: Hide(true); Show(false); break;
                case InitialStates.Hide: Show(true); Hide(false); break;
                case InitialStates.Shown: Show(true); break;
                case InitialStates.Hidden: Hide(true); break;
            }
        }

        protected void OnEnable()
        {
            switch (m_OnEnableAction)
            {
                case InitialStates.Show: Hide(true); Show(false); break;
                case InitialStates.Hide: Show(true); Hide(false); break;
                case InitialStates.Shown: Show(true); break;
                case InitialStates.Hidden: Hide(true); break;
            }
        }

        protected void OnDisable()
        {
            switch (m_OnDisableAction)
            {
                // Snapping hidden on disable makes the next enable start from hidden.
                case EndStates.Hidden: Hide(true); break;
            }
        }

        public bool IsShown
        {
            get => m_IsShown ?? false;
            set => SetShown(value);
        }

        public bool IsFullyShown => IsShown && m_IsComplete;
        public bool IsFullyHidden => !IsShown && m_IsComplete;
        public float ShowDuration => Animations.Ref()?.GetApplyDuration(m_ShowAnimID) ?? 0f;
        public float HideDuration => Animations.Ref()?.GetRemoveDuration(m_ShowAnimID) ?? 0f;

        public void SetShown(bool isShown, bool immediate = false, Action onComplete = null)
        {
            // An animated request for the current state just invokes onComplete right away; an
            // immediate request always reapplies, so callers can snap.
            if (!immediate && m_IsShown == isShown)
            {
                onComplete?.Invoke();
                return;
            }

            if (isShown)
                Show(immediate, onComplete);
            else
                Hide(immediate, onComplete);
        }

        public void Show(bool immediate = false, Action onComplete = null)
        {
            // The state flips at once, so IsShown reports the target while IsFullyShown waits for
            // the animation.
            m_IsShown = true;
            m_IsComplete = immediate;
            Animations.Ref()?.Apply(m_ShowAnimID, immediate, () =>
            {
                m_IsComplete = true;
                onComplete?.Invoke();
            });
        }

        public void Hide(bool immediate = false, Action onComplete = null)
        {
            m_IsShown = false;
            m_IsComplete = immediate;
            Animations.Ref()?.Remove(m_ShowAnimID, immediate, () =>
            {
                m_IsComplete = true;
                onComplete?.Invoke();
            });
        }

        private UIAnimations Animations
        {
            get
            {
                if (m_Animations == null)
                    m_Animations = GetComponent<UIAnimations>();
                return m_Animations;
            }
        }

        private enum InitialStates
        {
            DoNothing,
            Show,
            Hide,
            Shown,
            Hidden
        }

        private enum EndStates
        {
            DoNothing,
            Hidden
        }
    }
}
