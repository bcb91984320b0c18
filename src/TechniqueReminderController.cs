/*
 * While enabled, this registers the technique reminder action map and sets showTechniqueReminders
 * to true whenever the Show action is performed. Disabling it removes the handler, unregisters the
 * map and resets the flag to false.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TechniqueReminderController : MonoBehaviour
{
    [SerializeField] private BoolVar showTechniqueReminders;

    private GameplayInputActions m_inputActions;

    private void Awake()
    {
        OnValidate();

        // The actions are cached in Awake so that OnEnable and OnDisable subscribe to and
        // unsubscribe from the same actions object.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(m_inputActions.TechniqueReminder.Get());
        
        m_inputActions.TechniqueReminder.Show.performed += OnShowPerformed;
    }
    
    private void OnShowPerformed(InputAction.CallbackContext obj)
    {
        if (showTechniqueReminders == null) return;
        
        showTechniqueReminders.value = true;
    }
    
    private void OnDisable()
    {
        m_inputActions.TechniqueReminder.Show.performed -= OnShowPerformed;

        InputManager.Instance.UnregisterActionMap(m_inputActions.TechniqueReminder.Get());
        
        if (showTechniqueReminders == null) return;
        
        showTechniqueReminders.value = false;
    }
    

    private void OnValidate()
    {
    }
}
