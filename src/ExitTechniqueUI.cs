/*
 * Lets the player leave a technique through an input action or an on-screen button, and both raise
 * exitEvent. Awake caches the gameplay actions, which OnEnable then uses to register the exit
 * action map and subscribe the handler. OnDisable undoes both. The icon is chosen once per enable
 * from the active control scheme.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ExitTechniqueUI : MonoBehaviour
{
    [SerializeField]
    private GameEvent exitEvent;

    [Space]

    [SerializeField]
    private Image iconRenderer;

    [SerializeField]
    private Sprite exitIcon;

    private GameplayInputActions m_inputActions;

    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(m_inputActions.ExitTechnique.Get());
        m_inputActions.ExitTechnique.Exit.performed += OnExitPerformed;

        // NOTE Because this is only enabled/disabled and not destroyed it won't be refreshed if you swap between keyboard and gamepad
        bool usingGamepad = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        // With a gamepad the icon is the east button sprite; otherwise it is exitIcon.
        iconRenderer.sprite = usingGamepad ? InputUIManager.EastButton : exitIcon;
    }

    private void OnDisable()
    {
        // Removing the handler stops a disabled panel from raising exitEvent when the action
        // fires.
        m_inputActions.ExitTechnique.Exit.performed -= OnExitPerformed;
        InputManager.Instance.UnregisterActionMap(m_inputActions.ExitTechnique.Get());
    }

    private void OnExitPerformed(InputAction.CallbackContext obj)
    {
        exitEvent.Raise();
    }

    /// <summary>
    /// Unlike the input action handler, this path checks IsBlockingGameplayInput and logs an error
    /// instead of raising the event while input is blocked.
    /// </summary>
    public void OnExitButtonPressed() {
        if (InputManager.Instance.IsBlockingGameplayInput) {
            Debug.LogError(
                $"Exit Technique button pressed while gameplay input " +
                $"should be blocked. Exiting the technique now should not be " +
                $"possible so the button should NOT be visible. Either prevent " +
                $"exiting by toggling Allow Exit Technique or hide the button " +
                $"behind other UI (e.g. behind the dialogue box).");

            return;
        }

        exitEvent.Raise();
    }
}
