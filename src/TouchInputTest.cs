/*
 * Debug overlay that draws, with immediate-mode GUI, the primary touch position, a configurable
 * input action's value, and every current touchscreen touch. The action is enabled and disabled
 * with the component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TouchInputTest : MonoBehaviour
{
    [SerializeField] private InputAction position;

    private void OnEnable()
    {
        position.Enable();
    }

    private void OnDisable()
    {
        position.Disable();
    }

    private void OnGUI() {
        GUILayout.BeginArea(new Rect(Vector2.zero, 1000* Vector2.one));

        // With no touchscreen the null-conditional chain leaves the value blank instead of
        // throwing.
        GUILayout.Label($"Touch position: {Touchscreen.current?.primaryTouch?.position.ReadValue()}");
        GUILayout.Label($"Input Action position: {position.ReadValue<Vector2>()}");

        if (Touchscreen.current != null) {
            for (var i = 0; i < Touchscreen.current.touches.Count; i++) {
                var touch = Touchscreen.current.touches[i];
                GUILayout.Label($"Touch {i} position: {touch.position.ReadValue()}");
            }
        }

        GUILayout.EndArea();
    }
}
