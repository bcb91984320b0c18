/*
 * Points the serialized UI input module at InputManager's misc action asset in Awake, and keeps
 * the UI action map registered only while this component is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem.UI;

public class UIInputModuleHelper : MonoBehaviour
{
    [SerializeField] private InputSystemUIInputModule module;

    private void Awake()
    {
        module.actionsAsset = InputManager.Instance.MiscInputActions.asset;
    }

    private void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.UI);
    }

    private void OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.UI);
    }
}
