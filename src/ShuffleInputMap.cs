/*
 * Turns pointer or gamepad stick input into swipe and tap flags for gameplay code to poll.
 * OnEnable registers the pointer and d-pad action maps with InputManager and subscribes handlers
 * that copy button and position state into private fields, and OnDisable stops polling and undoes
 * all of it. Activate starts a coroutine that reads those fields each frame and writes SwipeLeft,
 * SwipeTop, SwipeRight, SwipeDown and Tap. It holds the flags back while time is paused, a
 * dialogue shows, or a press began over UI, and Deactivate stops it and clears the flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ShuffleInputMap : MonoBehaviour
{
    // Inputs
    [HideInInspector] public bool SwipeLeft;
    [HideInInspector] public bool SwipeTop;
    [HideInInspector] public bool SwipeRight;
    [HideInInspector] public bool SwipeDown;
    [HideInInspector] public bool Tap;

    /// <summary>
    /// Sampled by Activate from the scheme at that moment; a scheme change while the coroutine runs
    /// is not seen until Deactivate and Activate are called again.
    /// </summary>
    private bool m_controller;
    private bool m_pointerPress;
    /// <summary>
    /// Face-button flags follow started and canceled, d-pad flags follow performed and canceled;
    /// they are only exposed through the properties below and the coroutine does not read them.
    /// </summary>
    private bool m_northButtonPress;
    private bool m_southButtonPress;
    private bool m_westButtonPress;
    private bool m_eastButtonPress;
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    /// <summary>
    /// Static, so every instance shares it and it keeps its last value after disable. Both
    /// PointerInteraction and PointerInteractionController write here, so it holds a screen
    /// position for pointer schemes and a stick vector for gamepad.
    /// </summary>
    private static Vector2 m_inputPosition;

    public bool PointerTouch { get { return m_pointerPress; } }
    public bool ControllerPressSouth { get { return m_southButtonPress; } }
    public bool ControllerPressNorth { get { return m_northButtonPress; } }
    public bool ControllerPressEast { get { return m_eastButtonPress; } }
    public bool ControllerPressWest { get { return m_westButtonPress; } }
    public bool ControllerDpadPressSouth { get { return m_dpadSouthButtonPress; } }
    public bool ControllerDpadPressNorth { get { return m_dpadNorthButtonPress; } }
    public bool ControllerDpadPressEast { get { return m_dpadEastButtonPress; } }
    public bool ControllerDpadPressWest { get { return m_dpadWestButtonPress; } }

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    private void OnPointerPress(InputAction.CallbackContext ctx)
    {
        m_pointerPress = ctx.ReadValueAsButton();
    }

    private void OnPointerPressCancelled(InputAction.CallbackContext ctx)
    {
        m_pointerPress = false;
    }

    private void OnNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_northButtonPress = true;
    }
    private void OnSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_southButtonPress = true;
    }
    private void OnWestBindingStarted(InputAction.CallbackContext ctx)
    {
        m_westButtonPress = true;
    }
    private void OnEastBindingStarted(InputAction.CallbackContext ctx)
    {
        m_eastButtonPress = true;
    }

    private void OnNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_northButtonPress = false;
    }
    private void OnSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_southButtonPress = false;
    }
    private void OnWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_westButtonPress = false;
    }
    private void OnEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_eastButtonPress = false;
    }

    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = true;
    }
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = true;
    }
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = true;
    }
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = true;
    }

    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = false;
    }
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = false;
    }
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = false;
    }
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = false;
    }

    private GameplayInputActions m_inputActions;

    /// <summary>
    /// Non-null exactly while the polling coroutine runs; Activate and Deactivate use it as their
    /// guard, and StopCoroutine needs this same enumerator instance.
    /// </summary>
    private IEnumerator m_inputRoutine;

    /// <summary>
    /// NameToLayer gives -1 when no layer named UI exists, and then no raycast hit can match.
    /// </summary>
    private int UILayer;

    private void Awake()
    {
        // Cached once so OnEnable and OnDisable subscribe to and unsubscribe from the same action
        // instances.
        m_inputActions = InputManager.Instance.GameplayInputActions;

        UILayer = LayerMask.NameToLayer("UI");
    }

    private void OnEnable()
    {
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // The controller stick and the pointer position both feed one handler, so whichever action
        // performed last sets m_inputPosition.
        m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;

        m_inputActions.Pointer.QuitBinding.started += OnEastBindingStarted;
        m_inputActions.Pointer.CheatBinding.started += OnNorthBindingStarted;
        m_inputActions.Pointer.ValidateBinding.started += OnSouthBindingStarted;
        m_inputActions.Pointer.SkipBinding.started += OnWestBindingStarted;

        m_inputActions.Pointer.QuitBinding.canceled += OnEastBindingCanceled;
        m_inputActions.Pointer.CheatBinding.canceled += OnNorthBindingCanceled;
        m_inputActions.Pointer.ValidateBinding.canceled += OnSouthBindingCanceled;
        m_inputActions.Pointer.SkipBinding.canceled += OnWestBindingCanceled;

        m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
        m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
        m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
        m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;

        m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
        m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
        m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
        m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;

        m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
        // PointerPress needs both handlers so m_pointerPress falls back to false when the press
        // ends.
        m_inputActions.Pointer.PointerPress.performed += OnPointerPress;
        m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCancelled;
    }

    private void OnDisable()
    {
        Deactivate();

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;

        m_inputActions.Pointer.QuitBinding.started -= OnEastBindingStarted;
        m_inputActions.Pointer.CheatBinding.started -= OnNorthBindingStarted;
        m_inputActions.Pointer.ValidateBinding.started -= OnSouthBindingStarted;
        m_inputActions.Pointer.SkipBinding.started -= OnWestBindingStarted;

        m_inputActions.Pointer.QuitBinding.canceled -= OnEastBindingCanceled;
        m_inputActions.Pointer.CheatBinding.canceled -= OnNorthBindingCanceled;
        m_inputActions.Pointer.ValidateBinding.canceled -= OnSouthBindingCanceled;
        m_inputActions.Pointer.SkipBinding.canceled -= OnWestBindingCanceled;

        m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
        m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
        m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
        m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;

        m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
        m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
        m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
        m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;

        m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
        m_inputActions.Pointer.PointerPress.performed -= OnPointerPress;
        m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCancelled;
    }

    /// <summary>
    /// Calls made while the coroutine is already running do nothing.
    /// </summary>
    public void Activate()
    {
        if (m_inputRoutine == null)
        {
            m_controller = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

            m_inputRoutine = Input();
            StartCoroutine(m_inputRoutine);
        }
    }
    public void Deactivate()
    {
        if (m_inputRoutine != null)
        {
            StopCoroutine(m_inputRoutine);
            m_inputRoutine = null;
        }

        Reset();
    }

    public void Reset()
    {
        SwipeDown = SwipeLeft = SwipeTop = SwipeRight = Tap = false;
    }

    private IEnumerator Input()
    {
        // variables for mobile input
        bool pressed = false;
        Vector2 initPress = Vector2.zero;
        // Swipe threshold in pixels, a fiftieth of the screen height taken when the coroutine
        // starts; e.g. 21.6 on a 1080-pixel-tall screen.
        float pressTrigger = Screen.height / 50f;
        Vector2 diffPos = Vector2.zero;

        // variables to make sure players don't trigger inputs while interacting with the UI
        bool isOverUI = false;
        bool waitForReset = false;

        // A stick already tilted past 0.15 on either axis when polling starts is ignored until it
        // recentres, so earlier input does not fire a swipe at once.
        if (m_controller && (Mathf.Abs(m_inputPosition.x) > 0.15f || Mathf.Abs(m_inputPosition.y) > 0.15f))
        {
            waitForReset = true;
        }

        bool dialogueExisted = false;

        while (true)
        {
            if (!m_controller)
            {
                isOverUI = IsPointerOverUIElement();

                // A press that is down over UI and not yet counted as pressed arms waitForReset;
                // once armed it is cleared only in the waitForReset branch below.
                if (!waitForReset)
                    waitForReset = isOverUI && !pressed && m_pointerPress;
            }

            // Blocks detection while time scale is zero, while a pointer not mid-press hovers UI,
            // or while a dialogue shows. Flags are not touched here, and dialogueExisted is set
            // for every one of these cases so the first unblocked frame clears state.
            if (Time.timeScale == 0 || (!m_controller && !pressed && IsPointerOverUIElement()) ||
                (DialogueController.instance != null && DialogueController.instance.isDialogueShowing))
            {
                dialogueExisted = true;
                yield return null;
            }
            else if (waitForReset) // not over UI anymore, or stick tilted at activation
            {
                // Stays blocked until the pointer is released or the stick recentres, so a press
                // that began on the interface or a carried-over tilt never becomes a swipe.
                waitForReset = m_controller
                    ? (Mathf.Abs(m_inputPosition.x) > 0.15f || Mathf.Abs(m_inputPosition.y) > 0.15f)
                    : m_pointerPress;

                Reset();

                yield return null;
            }
            else if (Time.timeScale != 0 && dialogueExisted) // dialogue just exited
            {
                // First frame after a blocked frame clears flags and the pressed state. If the
                // stick is still off centre by more than 0.1 or the pointer is still down,
                // dialogueExisted stays set, so this branch repeats until input is released.
                Reset();

                pressed = false;

                dialogueExisted = false;

                if ((m_controller && Mathf.Abs(m_inputPosition.magnitude) > 0.1f) || (!m_controller && m_pointerPress))
                {
                    dialogueExisted = true;
                    yield return null;
                }
                else
                    yield return null;
            }
            // no dialogue showing
            else
            {
                // Yields before computing, so the flags written below stay visible to other
                // scripts through the next frame until this loop runs again.
                yield return null;

                if (m_controller)
                {
                    // A direction needs over 0.5 on its axis and under 0.25 on the other; e.g.
                    // (0.1, -0.7) sets only SwipeDown, (0.4, 0.4) sets nothing, and a stick inside
                    // 0.25 on both axes reads as Tap every frame.
                    SwipeDown = m_inputPosition.y < -0.5f &&
                                Mathf.Abs(m_inputPosition.x) < 0.25f;

                    SwipeTop = m_inputPosition.y > 0.5f &&
                               Mathf.Abs(m_inputPosition.x) < 0.25f;

                    SwipeLeft = m_inputPosition.x < -0.5f &&
                                Mathf.Abs(m_inputPosition.y) < 0.25f;

                    SwipeRight = m_inputPosition.x > 0.5f &&
                                 Mathf.Abs(m_inputPosition.y) < 0.25f;

                    Tap = Mathf.Abs(m_inputPosition.x) < 0.25f &&
                          Mathf.Abs(m_inputPosition.y) < 0.25f;
                }
                else
                {
                    // On the frame a press begins, old flags are cleared and the start position is
                    // recorded for later frames to measure against.
                    if (!pressed && m_pointerPress)
                    {
                        Reset();
                        initPress = m_inputPosition;
                    }

                    // On release, pressed goes false and nothing is recomputed, so the flags from
                    // the last held frame stay set until the next press or Reset.
                    pressed = m_pointerPress;

                    if (pressed)
                    {
                        if (m_pointerPress)
                        {
                            // Example: with pressTrigger 21.6, a drift of (10, -5) from the start
                            // still counts as Tap.
                            Tap = Mathf.Abs(m_inputPosition.x - initPress.x) < pressTrigger &&
                                  Mathf.Abs(m_inputPosition.y - initPress.y) < pressTrigger;

                            // diffPos is start minus current, and its larger axis picks vertical
                            // or horizontal; e.g. start (100, 500) to (110, 440) drops 60 > 21.6
                            // with 60 > 10, so SwipeDown is set and Tap is not.
                            diffPos = initPress - m_inputPosition;

                            SwipeDown = initPress.y - m_inputPosition.y > pressTrigger &&
                                        Mathf.Abs(diffPos.y) > Mathf.Abs(diffPos.x);

                            SwipeTop = m_inputPosition.y - initPress.y > pressTrigger &&
                                       Mathf.Abs(diffPos.y) > Mathf.Abs(diffPos.x);

                            SwipeLeft = initPress.x - m_inputPosition.x > pressTrigger &&
                                        Mathf.Abs(diffPos.x) > Mathf.Abs(diffPos.y);

                            SwipeRight = m_inputPosition.x - initPress.x > pressTrigger &&
                                         Mathf.Abs(diffPos.x) > Mathf.Abs(diffPos.y);
                        }
                    }
                }
            }
        }
    }

    public bool IsPointerOverUIElement()
    {
        // Raycasts at the stored m_inputPosition rather than a live read, so it reflects the last
        // position the actions reported.
        return IsPointerOverUIElement(GetEventSystemRaycastResults());
    }
    private bool IsPointerOverUIElement(List<RaycastResult> eventSystemRaysastResults)
    {
        for (int index = 0; index < eventSystemRaysastResults.Count; index++)
        {
            if (eventSystemRaysastResults[index].gameObject.layer == UILayer)
                return true;
        }
        return false;
    }

    private static List<RaycastResult> GetEventSystemRaycastResults()
    {
        var eventData = new PointerEventData(EventSystem.current);
        eventData.position = m_inputPosition;
        var raysastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, raysastResults);
        return raysastResults;
    }
}
