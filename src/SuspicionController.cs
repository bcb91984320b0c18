/*
 * Hosts a SuspicionSystem asset in the scene: Awake hands this component to the system, which runs
 * its coroutines on it, and OnDestroy releases it. While the component is enabled, the suspicion
 * input map is registered and its increase and decrease actions call the system's debug steps.
 */
using UnityEngine;
using UnityEngine.InputSystem;


/// <summary>
/// Controls DL's suspicion level.
/// Will increase over time, unless interrupted,
///  and increases/decreases based on actions or mistakes.
/// </summary>
public class SuspicionController : MonoBehaviour
{
  [SerializeField] private SuspicionSystem system;

  // Input actions
  MiscInputActions m_inputActions;

  private void Awake()
  {
    system.Init( this );

    m_inputActions = InputManager.Instance.MiscInputActions;
  }

  private void OnDestroy()
  {
    system.Cleanup( this );
  }

  private void OnEnable()
  {
    // OnDisable undoes this registration and these handler subscriptions in the same pairs, so
    // toggling the component does not stack handlers.
    InputManager.Instance.RegisterActionMap(
        InputManager.Instance.MiscInputActions.Suspicion.Get() );

    m_inputActions.Suspicion.Increase.performed += OnIncrease;
    m_inputActions.Suspicion.Decrease.performed += OnDecrease;
  }

  private void OnDisable()
  {
    InputManager.Instance.UnregisterActionMap(
        InputManager.Instance.MiscInputActions.Suspicion.Get() );

    m_inputActions.Suspicion.Increase.performed -= OnIncrease;
    m_inputActions.Suspicion.Decrease.performed -= OnDecrease;
  }

  private void OnIncrease( InputAction.CallbackContext obj )
  {
    system.DebugIncrease();
  }

  private void OnDecrease( InputAction.CallbackContext obj )
  {
    system.DebugDecrease();
  }
}
