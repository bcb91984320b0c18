/*
 * Base for UI panels with two nested states, shown and focused. Show ends by focusing and Hide
 * starts by unfocusing. Each change plays a UIAnimations state, toggles the optional CanvasGroup's
 * input, calls an overridable hook and raises a changed event. The force flag repeats all of this
 * even when the state is unchanged. Start puts the panel into a hidden, unfocused state and
 * registers it with UIScreenManager, and OnDestroy unregisters it. Every frame the panel remembers
 * the last selected object under it so that EnsureSelected can restore it.
 */
using System.Diagnostics;
using System.Linq;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(UIAnimations))]
    public abstract class UIBasePanel : MonoBehaviour
    {
        [SerializeField] private string m_PanelID;
        /// <summary>
        /// State names handed to UIAnimations.SetState, paired with m_IsShown and m_IsFocused
        /// respectively.
        /// </summary>
        [SerializeField] private string m_ShownAnimID = "Shown";
        [SerializeField] private string m_FocusedAnimID = "Focused";

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_CanGoBack = true;
        [SerializeField] private CanvasGroup m_CanvasGroup;

        private bool m_IsShown;
        private bool m_IsFocused;
        /// <summary>
        /// Set when the shown animation starts and cleared by its completion callback. Focus
        /// animations do not touch it.
        /// </summary>
        private bool m_IsTransitioning;
        private GameObject m_LastSelected;

        private UIAnimations m_Animations;

        public string ID => m_PanelID;
        public bool IsShown => m_IsShown;
        public bool IsFocused => m_IsFocused;
        public bool IsTransitioning => m_IsTransitioning;

        public bool CanGoBack => m_CanGoBack;

        /// <summary>
        /// The empty default handlers let the events be raised without a null check.
        /// </summary>
        public event System.Action<UIBasePanel, bool> IsShownChanged = (a, b) => { };
        public event System.Action<UIBasePanel, bool> IsFocusedChanged = (a, b) => { };

        protected virtual void Awake()
        {
            m_Animations = GetComponent<UIAnimations>();
        }

        protected virtual void Start()
        {
            Hide(true);
            // A panel not yet shown skips Hide, so its unfocused, hidden state is applied here,
            // without raising the changed events.
            if (m_CanvasGroup != null)
            {
                m_CanvasGroup.blocksRaycasts = false;
                m_CanvasGroup.interactable = false;
            }
            // Passing true snaps both animation states to hidden and unfocused instead of
            // transitioning at startup.
            SyncFocusedAnim(true);
            SyncShownAnim(true);
            // Registration comes after the hidden state is applied, so a panel is registered
            // already hidden.
            UIScreenManager.Instance.Ref()?.RegisterPanel(this);
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
            UIScreenManager.Instance.Ref()?.UnregisterPanel(this);
        }

        protected virtual void Update()
        {
            // Automatically track the last selected element within this panel.
            // This allows us to focus it automatically when the panel becomes shown
            UpdateLastSelected();
        }

        public void Show(bool immediate = false, bool force = false)
        {
            if (!m_IsShown || force)
            {
                Log("Shown");

                m_IsShown = true;
                SyncShownAnim(immediate);
                OnShown();

                IsShownChanged(this, m_IsShown);
            }

            // Focus runs even when the panel was already shown, but without force, so it acts only
            // if the panel is unfocused.
            Focus(immediate);
        }

        public void Hide(bool immediate = false, bool force = false)
        {
            // Unfocusing first means the focus hook and event fire before the hidden ones.
            Unfocus(immediate);

            if (m_IsShown || force)
            {
                Log("Hidden");

                m_IsShown = false;
                SyncShownAnim(immediate);
                OnHidden();

                IsShownChanged(this, m_IsShown);
            }
        }

        public void Focus(bool immediate = false, bool force = false)
        {
            if (!m_IsFocused || force)
            {
                Log("Focused");

                m_IsFocused = true;
                if (m_CanvasGroup != null)
                {
                    m_CanvasGroup.blocksRaycasts = true;
                    m_CanvasGroup.interactable = true;
                }
                SyncFocusedAnim(immediate);
                OnFocused();

                IsFocusedChanged(this, m_IsFocused);
            }
        }

        public void Unfocus(bool immediate = false, bool force = false)
        {
            if (m_IsFocused || force)
            {
                Log("Unfocused");

                m_IsFocused = false;
                if (m_CanvasGroup != null)
                {
                    m_CanvasGroup.blocksRaycasts = false;
                    m_CanvasGroup.interactable = false;
                }
                SyncFocusedAnim(immediate);
                OnUnfocused();

                IsFocusedChanged(this, m_IsFocused);
            }
        }

        public void EnsureSelected()
        {
            // The fallback order is the last object selected inside this panel, then the
            // configured first selection, then the first UISelectable under the CanvasGroup, or
            // under the panel if there is none, that is selectable in its hierarchy. If none is
            // found, the current selection is left as it is.
            var selected = m_LastSelected.Ref() ?? m_FirstSelected.Ref();

            if (selected == null)
            {
                selected = (m_CanvasGroup != null ? m_CanvasGroup.gameObject : gameObject)
                    .GetComponentsInChildren<UISelectable>()
                    .FirstOrDefault(c => c.IsSelectableInHierarchy)
                    .Ref()
                    ?.gameObject;
            }

            if (selected != null)
            {
                SelectionHelper.SetSelected(selected);
            }
        }

        private void UpdateLastSelected()
        {
            var current = SelectionHelper.GetSelected();

            // IsChildOf is also true for this panel's own transform. The stored object is kept
            // after the selection moves elsewhere.
            if (current != null && current.transform.IsChildOf(transform))
            {
                m_LastSelected = current;
            }
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHidden()
        {
        }

        protected virtual void OnFocused()
        {
        }

        protected virtual void OnUnfocused()
        {
        }

        private void SyncShownAnim(bool immediate)
        {
            m_IsTransitioning = true;
            m_Animations.Ref()?.SetState(m_ShownAnimID, m_IsShown, immediate, () =>
            {
                m_IsTransitioning = false;
            });
        }

        private void SyncFocusedAnim(bool immediate)
        {
            m_Animations.Ref()?.SetState(m_FocusedAnimID, m_IsFocused, immediate);
        }

        [Conditional("LOGGING")]
        private void Log(string text)
        {
            UnityEngine.Debug.Log($"[UIPanel:{name}] {text}");
        }
    }
}
