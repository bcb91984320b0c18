using UnityEngine;

namespace UI
{
    /// <summary>
    /// Back button for UI that handles cancel press to go back
    /// </summary>
    [RequireComponent(typeof(UIButton))]
    public class UIBackButton : MonoBehaviour
    {
        // Button
        private UIButton m_Button;

        // Tries to allow OnClick to refer to back button
        private bool m_InitialisedThisFrame;

        /// <summary>
        /// Subscriptions are made on enable and undone on disable so a hidden back button never
        /// answers cancel.
        /// </summary>
        protected void OnEnable()
        {
            // Tries to allow OnClick to refer to back button
            m_InitialisedThisFrame = true;

            m_Button = GetComponent<UIButton>();
            m_Button.Ref()?.Clickable.Ref()?.Clicked.AddListener(Clickable_Clicked);
            // Assumes InputManager.Instance exists whenever this is enabled; there is no null
            // guard here.
            InputManager.Instance.MiscInputActions.UI.Cancel.performed +=
                InputManager_Cancel;
            // Syncs immediately so the button is not shown as interactable for one frame when
            // going back is impossible.
            Sync();
        }

        protected void OnDisable()
        {
            // Must mirror OnEnable exactly, otherwise the listener would stack and GoBack would
            // run more than once per click.
            m_Button.Ref()?.Clickable.Ref()?.Clicked.RemoveListener(Clickable_Clicked);
            InputManager.Instance.MiscInputActions.UI.Cancel.performed -=
                InputManager_Cancel;
        }

        protected void Update()
        {
            // Polled every frame because the screen manager raises no event when CanGoBack
            // changes.
            Sync();
        }

        protected void LateUpdate()
        {
            // Tries to allow OnClick to refer to back button
            m_InitialisedThisFrame = false;
        }

        /// <summary>Triggered when button is clicked</summary>
        private void Clickable_Clicked()
        {
            UIScreenManager.Instance.Ref()?.GoBack();
        }

        /// <summary>Triggered when cancel is performed</summary>
        private void InputManager_Cancel(
            UnityEngine.InputSystem.InputAction.CallbackContext obj)
        {
            // Tries to allow OnClick to refer to back button
            // Ignore cancel, which may occur at the same time as clicking this
            // button. When so, ignore it, since performing the click performs
            // a back
            if (m_InitialisedThisFrame)
            {
                // A cancel arriving in the same frame the button was enabled is dropped, so one
                // press cannot both open a screen and go back from it.
                return;
            }

            // If the selection has got cancellable, don't trigger back - perform
            // cancellable behaviour instead
            UICancellable cancellable = SelectionHelper.GetSelected().Ref()?
                .GetComponent<UICancellable>();
            // An inactive UICancellable does not block back; only one active in the hierarchy
            // takes over the cancel.
            if (cancellable != null && cancellable.gameObject.activeInHierarchy)
            {
                return;
            }

            // Go back by default
            UIScreenManager.Instance.Ref()?.GoBack();
        }

        /// <summary>Synchronizes the button state to the screen manager state</summary>
        private void Sync()
        {
            var interactable = m_Button.Ref()?.Interactable;
            // With no screen manager the button is made non-interactable rather than left
            // clickable.
            bool canGoBack = UIScreenManager.Instance.Ref()?.CanGoBack ?? false;
            interactable.Ref()?.SetInteractable(canGoBack);
        }

        [System.Diagnostics.Conditional("VERBOSE")]
        private static void Log(string text)
        {
            Debug.Log($"[UIBackButton] {text}");
        }

        private static void LogError(string text)
        {
            Debug.LogError($"[UIBackButton] {text}");
        }
    }
}
