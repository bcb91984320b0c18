/*
 * Clicks a UIClickable when the UI input action matching the configured button is performed. Awake
 * resolves the clickable once. OnEnable subscribes one handler to each of six actions on the
 * shared InputManager's MiscInputActions, and OnDisable removes the same handlers, so only enabled
 * components react. Each handler passes its own fixed button value to Submit, which clicks only
 * when that value equals m_Button.
 */
using UnityEngine;

namespace UI
{
    public class UIGamepadClickable : MonoBehaviour
    {
        /// <summary>
        /// Picks which of the six actions triggers the click; Submit ignores the other five.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        private InputUIManager.Buttons m_Button;

        protected void Awake()
        {
            // Checks this GameObject first and otherwise searches up the hierarchy; the field
            // stays null if neither search finds a UIClickable.
            m_Clickable = TryGetComponent(out UIClickable clickable) ? clickable : GetComponentInParent<UIClickable>();
        }

        protected void OnEnable()
        {
            // These exact method delegates must be removed in OnDisable; otherwise a disabled or
            // destroyed component would still be called on every action.
            InputManager.Instance.MiscInputActions.UI.North.performed += InputManager_NorthPerformed;
            InputManager.Instance.MiscInputActions.UI.South.performed += InputManager_SouthPerformed;
            InputManager.Instance.MiscInputActions.UI.East.performed += InputManager_EastPerformed;
            InputManager.Instance.MiscInputActions.UI.West.performed += InputManager_WestPerformed;
            InputManager.Instance.MiscInputActions.UI.Submit.performed += InputManager_SubmitPerformed;
            InputManager.Instance.MiscInputActions.UI.Cancel.performed += InputManager_CancelPerformed;
        }

        protected void OnDisable()
        {
            InputManager.Instance.MiscInputActions.UI.North.performed -= InputManager_NorthPerformed;
            InputManager.Instance.MiscInputActions.UI.South.performed -= InputManager_SouthPerformed;
            InputManager.Instance.MiscInputActions.UI.East.performed -= InputManager_EastPerformed;
            InputManager.Instance.MiscInputActions.UI.West.performed -= InputManager_WestPerformed;
            InputManager.Instance.MiscInputActions.UI.Submit.performed -= InputManager_SubmitPerformed;
            InputManager.Instance.MiscInputActions.UI.Cancel.performed -= InputManager_CancelPerformed;
        }

        private void Submit(InputUIManager.Buttons button)
        {
            // For example, with m_Button set to South, pressing North reaches this method but does
            // nothing. Click runs only when Ref() returns non-null.
            if (m_Button == button)
                m_Clickable.Ref()?.Click();
        }

        private void InputManager_NorthPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.North);
        }

        private void InputManager_SouthPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.South);
        }

        private void InputManager_EastPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.East);
        }

        private void InputManager_WestPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.West);
        }

        private void InputManager_SubmitPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.Submit);
        }

        private void InputManager_CancelPerformed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            Submit(InputUIManager.Buttons.Cancel);
        }

        /// <summary>
        /// Set only in Awake, so it does not change if the hierarchy is rearranged afterwards.
        /// </summary>
        private UIClickable m_Clickable;
    }
}
