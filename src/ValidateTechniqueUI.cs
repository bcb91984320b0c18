/*
 * Shows a prompt for leaving a technique and raises an exit game event when the matching input is
 * performed or the on-screen button is pressed. While enabled it registers the ExitTechnique
 * action map and listens to Exit for the Cancel or East buttons, and to Validate for any other. On
 * a gamepad the icon is the mapped button sprite and the dark backdrops are hidden; other schemes
 * show the fixed validate icon with them.
 */
using DG.Tweening;
using UnityEngine;

public class ValidateTechniqueUI : MonoBehaviour
{
    [SerializeField] private GameEvent exitEvent;
    [Space]
    [SerializeField] private UnityEngine.UI.Image iconRenderer;
    [SerializeField] private Sprite validateIcon;
    [SerializeField] private InputUIManager.Buttons button;

    [SerializeField] private GameObject blackbgSprite;
    [SerializeField] private GameObject blackShadowSprite;

    [SerializeField] private Fentafen.Audio.SoundEffect sfxPressed;

    private GameplayInputActions m_inputActions;

    private void Awake() {
        // The same action set is used by OnEnable and OnDisable, so the handler is removed from
        // the instance it was added to.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnEnable() {
        InputManager.Instance.RegisterActionMap(m_inputActions.ExitTechnique.Get());
        if (button == InputUIManager.Buttons.Cancel || button == InputUIManager.Buttons.East) {
            m_inputActions.ExitTechnique.Exit.performed += OnExitPerformed;
        } else {
            m_inputActions.ExitTechnique.Validate.performed += OnExitPerformed;
        }

        // The scheme is read only on enable, so icons and backdrops stay as they were if the
        // scheme changes while shown.
        var isGamepad = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        if (blackbgSprite != null) {
            blackbgSprite.SetActive(!isGamepad);
        }
        
        if (blackShadowSprite != null) {
            blackShadowSprite.SetActive(!isGamepad);
        }

        iconRenderer.sprite = isGamepad
            ? InputUIManager.GetButton(button)
            : validateIcon;
    }

    private void OnDisable() {
        // Picks the action by the same test as OnEnable; button must not change while enabled, or
        // the handler stays on the other action.
        if (button == InputUIManager.Buttons.Cancel || button == InputUIManager.Buttons.East) {
            m_inputActions.ExitTechnique.Exit.performed -= OnExitPerformed;
        }
        else {
            m_inputActions.ExitTechnique.Validate.performed -= OnExitPerformed;
        }

        InputManager.Instance.UnregisterActionMap(m_inputActions.ExitTechnique.Get());
    }

    private void OnExitPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
        exitEvent.Raise();
    }

    public void OnExitButtonPressed()
    {
        // Only the on-screen button checks input blocking; the input actions raise the exit event
        // without this check.
        if (InputManager.Instance.IsBlockingGameplayInput)
        {
            Debug.LogError("Exit Technique button pressed while gameplay input should be blocked. Exiting the technique now should not be possible so the button should NOT be visible. Either prevent exiting by toggling Allow Exit Technique or hide the button behind other UI (e.g. behind the dialogue box).");
            return;
        }

        exitEvent.Raise();
    }

}
