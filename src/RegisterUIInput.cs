/*
 * Keeps the UI action map registered with InputManager only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

public class RegisterUIInput : MonoBehaviour
{
    private void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.UI.Get());
    }

    private void OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.UI.Get());
    }
}
