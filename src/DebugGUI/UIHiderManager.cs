/*
 * Keeps a static hidden flag for UI, flips it when the ToggleUI input action is performed, and
 * reports each flip through the static Changed event that UIHider components listen to. The action
 * map is registered and the handler attached only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace DebugGUI
{
    public class UIHiderManager : MonoBehaviour
    {
        #region State

        /// <summary>
        /// Static, so every manager instance shares one flag; only Toggle changes it.
        /// </summary>
        private static bool ms_IsHidden = false;

        #endregion

        #region Unity Lifecycle

        protected void OnEnable()
        {
            var inputManager = InputManager.Instance;
            var input = inputManager.MiscInputActions.DebugGUI;

            inputManager.RegisterActionMap(input.Get());
            input.ToggleUI.performed += ToggleUI_Performed;
        }

        protected void OnDisable()
        {
            var inputManager = InputManager.Instance;
            var input = inputManager.MiscInputActions.DebugGUI;

            inputManager.UnregisterActionMap(input.Get());
            input.ToggleUI.performed -= ToggleUI_Performed;
        }

        #endregion

        #region Events

        /// <summary>
        /// The empty default handler lets Toggle invoke Changed without a null check.
        /// </summary>
        public static event System.Action Changed = () => { };

        #endregion

        #region Visibility

        public static bool IsVisible => !ms_IsHidden;

        public static bool IsHidden => ms_IsHidden;

        private void Toggle()
        {
            ms_IsHidden = !ms_IsHidden;
            Changed();
        }

        #endregion

        #region Hander

        private void ToggleUI_Performed(InputAction.CallbackContext context)
        {
            Toggle();
        }

        #endregion
    }
}
