/*
 * A direction step that waits for the scene-transition Continue input, then hides UI and
 * completes. Start enables the SceneTransition action map and subscribes to Continue; with no UI
 * container set, it stops at once. Stop unsubscribes and releases the map, then hides the
 * UIShowable components found under the container before handing control back through base.Stop.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UI;

namespace DirectorSystem {

    [CreateDirectionMenu("UI/Continue On Input")]
    class ContinueOnInput : Direction {

        [SerializeField]
        GameObjectVar uiContainer = default;

        public override void Start() {
            
            InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
            InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed += InputActions_Continue;
            
            if (uiContainer.value != null) return;
            
            Stop();
        }

        public override void Stop() {
            InputManager.Instance.MiscInputActions.SceneTransition.Continue.performed -= InputActions_Continue;
            InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.SceneTransition);
            
            // Unsubscribing first means another Continue press cannot call Stop again after the
            // step has ended.
            if (uiContainer.value == null) {
                base.Stop();
                return;
            }
            
            var uiShowables = uiContainer.value.GetComponentsInChildren<UIShowable>();
            foreach (var uiShowable in uiShowables) {
                uiShowable.Hide(false);
            }
            base.Stop();
        }
        
        private void InputActions_Continue(InputAction.CallbackContext obj) {
            Stop();
        }
    }

}
