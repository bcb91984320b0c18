using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Small UI component that allows players to reset their technique by pressing a button.
/// Shows a different button icon depending on the input scheme active the moment this component is enabled.
/// </summary>
public class ResetTechniqueUI : MonoBehaviour
{
    [SerializeField] private GameEvent resetEvent;
    
    [Space]
    [SerializeField] private Sprite universalResetSprite;
    [SerializeField] private GameObject blackbgSprite;
    [SerializeField] private GameObject blackShadowSprite;
    [SerializeField] private Image iconRenderer;

    private GameplayInputActions m_inputActions;

    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnEnable()
    {
        // The reset action map is only live while this button is enabled and is released again in
        // OnDisable.
        InputManager.Instance.RegisterActionMap(m_inputActions.TechniqueReset.Get());

        m_inputActions.TechniqueReset.Reset.performed += OnResetPerformed;
        
        // Gamepad shows the left shoulder icon without the dark background; other schemes show the
        // universal icon.
        var gamepadActive = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        if (blackbgSprite != null)
            blackbgSprite.SetActive(!gamepadActive);
        if (blackShadowSprite != null)
            blackShadowSprite.SetActive(!gamepadActive);
        iconRenderer.sprite =
            gamepadActive? InputUIManager.GetButton(InputUIManager.Buttons.LeftShoulder) : universalResetSprite;
    }

    private void OnDisable()
    {
        m_inputActions.TechniqueReset.Reset.performed -= OnResetPerformed;
        
        InputManager.Instance.UnregisterActionMap(m_inputActions.TechniqueReset.Get());
    }

    /// <summary>
    /// Gamepad resets are raised here with no blocking check, unlike the on-screen button.
    /// </summary>
    private void OnResetPerformed(InputAction.CallbackContext obj) {  resetEvent.Raise(); }

    /// <summary>
    /// Callback when the reset button is pressed with the mouse.
    /// </summary>
    public void OnResetButtonPressed()
    {
        // The on-screen button does nothing while gameplay input is blocked.
        if (!InputManager.Instance.IsBlockingGameplayInput)
            resetEvent.Raise();
        else
            Debug.LogError("Reset Technique button pressed while gameplay input should be blocked. Resetting the technique " +
                           "now should not be possible so the button should NOT be visible.");
    }
}
