/*
 * Combines three flags into IsInteractableInHierarchy: the component's own setting, whether it is
 * enabled, and CanvasGroup interactability up the transform chain. That combined value drives the
 * disabled animation state. Awake seeds the CanvasGroup flag, and OnEnable and OnDisable set the
 * enabled flag and always invoke IsInteractableChanged. The IsInteractable setter and
 * OnCanvasGroupChanged invoke the event only when the combined value actually flips.
 */
using Fentafen;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UI
{
    [DisallowMultipleComponent]
    public class UIInteractable : MonoBehaviour
    {
        [SerializeField]
        private bool m_IsSelfInteractable = true;

        [SerializeField]
        private string m_DisabledAnimID = "Disabled";

        [SerializeField]
        private UnityEvent m_IsInteractableChanged = new UnityEvent();

        private UIAnimations m_Animations;

        private bool m_IsHierarchyInteractable;
        private bool m_IsCanvasGroupInteractable = true;

        protected void Awake()
        {
            // The hierarchy flag still holds its default false here, so effectively only the
            // CanvasGroup flag is seeded; OnEnable then sets the hierarchy flag to true.
            UpdateInteractable(m_IsSelfInteractable, m_IsHierarchyInteractable, CalculateIsCanvasGroupInteractable(transform));
        }

        protected void OnEnable()
        {
            // Reuses the cached CanvasGroup flag instead of walking the ancestors again.
            UpdateInteractable(m_IsSelfInteractable, true, m_IsCanvasGroupInteractable);
            SyncDisabledAnim(true);
            // Invoked even when the combined value did not change.
            m_IsInteractableChanged.Invoke();
        }

        protected void OnDisable()
        {
            UpdateInteractable(m_IsSelfInteractable, false, m_IsCanvasGroupInteractable);
            SyncDisabledAnim(true);
            m_IsInteractableChanged.Invoke();
        }

        /// <summary>
        /// Gets called when our CanvasGroup interactability changes.
        /// </summary>
        private void OnCanvasGroupChanged()
        {
            // Unity sends this message when a CanvasGroup on this object or an ancestor changes.
            // The ancestor walk is redone here because the cached flag may be stale, and the
            // earlier value is snapshotted so the event fires only on a real flip.
            bool interactableBefore = IsInteractableInHierarchy;
            UpdateInteractable(m_IsSelfInteractable, m_IsHierarchyInteractable, CalculateIsCanvasGroupInteractable(transform));

            if (interactableBefore != IsInteractableInHierarchy)
            {
                SyncDisabledAnim();
                m_IsInteractableChanged.Invoke();
            }
        }

        /// <summary>
        /// Updates variables tracking our interactability and our CanvasGroup's interactability.
        /// </summary>
        private void UpdateInteractable(bool isInteractableSelf, bool isHierarchyInteractable, bool isCanvasGroupInteractable)
        {
            // On both paths all three fields end equal to the arguments.
            if ((m_IsSelfInteractable == isInteractableSelf) && (m_IsHierarchyInteractable == isHierarchyInteractable))
            {
                m_IsCanvasGroupInteractable = isCanvasGroupInteractable;
                return;
            }

            m_IsSelfInteractable = isInteractableSelf;
            m_IsHierarchyInteractable = isHierarchyInteractable;
            m_IsCanvasGroupInteractable = isCanvasGroupInteractable;
        }

        public UIAnimations Animations => (m_Animations = (m_Animations != null) ? m_Animations : GetComponent<UIAnimations>());

        public bool IsInteractable
        {
            get => m_IsSelfInteractable;
            set
            {
                // Assigning the current value does nothing: no animation sync and no event.
                if (m_IsSelfInteractable != value)
                {
                    bool interactableBefore = IsInteractableInHierarchy;

                    m_IsSelfInteractable = value;
                    // Synced even if the combined value does not flip, for example when disabling
                    // while a CanvasGroup already blocks interaction.
                    SyncDisabledAnim();

                    if (interactableBefore != IsInteractableInHierarchy)
                        m_IsInteractableChanged.Invoke();
                }
            }
        }

        /// <summary>
        /// All three flags must be true. For example, self true and enabled but an ancestor
        /// CanvasGroup with interactable false gives false.
        /// </summary>
        public bool IsInteractableInHierarchy => (m_IsSelfInteractable && m_IsHierarchyInteractable && m_IsCanvasGroupInteractable);

        /// <summary>
        /// A void method with one bool argument, so it can be bound as a UnityEvent listener.
        /// </summary>
        public void SetInteractable(bool isInteractable)
        {
            IsInteractable = isInteractable;
        }

        public UnityEvent IsInteractableChanged => m_IsInteractableChanged;

        private void SyncDisabledAnim(bool immediate = false)
        {
            // The disabled state is on exactly when the combined flag is false.
            Animations.Ref()?.SetState(m_DisabledAnimID, !IsInteractableInHierarchy, immediate);
        }

        private static bool CalculateIsCanvasGroupInteractable(Transform t)
        {
            // Walks from this transform to the root and checks each CanvasGroup on every level in
            // component order.
            for (; t != null; t = t.parent)
            {
                // GetComponents clears and refills the shared static list, so no list is allocated
                // per call.
                t.GetComponents(ms_CanvasGroups);
                foreach (CanvasGroup canvasGroup in ms_CanvasGroups)
                {
                    // CanvasGroup marks us as not interactable, so short-circuit and return that.
                    if (canvasGroup.interactable == false)
                    {
                        return false;
                    }

                    // CanvasGroup tells us to ignore the parent's CanvasGroups so we are done traversing our ancestors.
                    if (canvasGroup.ignoreParentGroups)
                    {
                        // A group that ignores its parents ends the walk as interactable, even if
                        // higher groups would block.
                        return true;
                    }
                }
            }

            // Reached when no blocking group exists, including when there are no CanvasGroups at
            // all.
            return true;
        }

        /// <summary>
        /// Calls to this method, including building the argument string, are compiled away unless
        /// LOGGING is defined.
        /// </summary>
        [System.Diagnostics.Conditional("LOGGING")]
        private void Log(string text)
        {
            Debug.Log("[UIInteractable:" + name + "] " + text, this);
        }

        [System.Diagnostics.Conditional("VERBOSE")]
        private void LogVerbose(string text)
        {
            Debug.Log("[UIInteractable:" + name + "] " + text, this);
        }

        private static readonly List<CanvasGroup> ms_CanvasGroups = new List<CanvasGroup>();
    }
}
