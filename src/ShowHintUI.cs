/*
 * Raises a shared boolean hint flag from either a gamepad action or a pointer button, and swaps
 * the prompt icon to suit the active control scheme. Awake caches the gameplay action set.
 * OnEnable registers the reminder action map and subscribes the handler, and OnDisable undoes
 * both, so the subscription lasts only while the object is enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ShowHintUI : MonoBehaviour {
    [FormerlySerializedAs("m_isShowingReminder"), FormerlySerializedAs("showReminder")]
    [SerializeField] private BoolVar m_isShowingHint;
    [Space]
    [SerializeField] private Image iconRenderer;
    [SerializeField] private GameObject iconShadow;
    [SerializeField] private GameObject iconBG;
    [FormerlySerializedAs("showReminderIcon")]
    [SerializeField] private Sprite showHintIcon;
    
    private GameplayInputActions m_inputActions;

    private void Awake() {
        // Cached once so that OnEnable and OnDisable add and remove the handler on the same action
        // set instance.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnEnable() {
        InputManager.Instance.RegisterActionMap(m_inputActions.TechniqueReminder.Get());
        m_inputActions.TechniqueReminder.Show.performed += OnShowPerformed;
        
        // This component reads the scheme only on enable, so the icon stays as set if the scheme
        // changes while it is active.
        bool isGamepad = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        iconShadow.SetActive(!isGamepad);
        iconBG.SetActive(!isGamepad);
        iconRenderer.sprite = isGamepad
            ? InputUIManager.RightShoulder
            : showHintIcon;
    }

    private void OnDisable() {
        m_inputActions.TechniqueReminder.Show.performed -= OnShowPerformed;
        InputManager.Instance.UnregisterActionMap(m_inputActions.TechniqueReminder.Get());
    }

    private void OnShowPerformed(UnityEngine.InputSystem.InputAction.CallbackContext obj) {
        m_isShowingHint.value= true;
    }

    public void OnShowHintPressed() {
        // The pointer path checks for blocked gameplay input because the gamepad action cannot
        // fire then; when blocked it logs and leaves the flag unchanged.
        if (InputManager.Instance.IsBlockingGameplayInput) {
            Debug.LogError("Show Hint button triggered with pointer input while gameplay input is blocked." +
                           " Triggering with gamepad would be impossible now, so it should also be impossible for pointer-based inputs.");
            
            return;
        }

        m_isShowingHint.value = true;
    }
}
