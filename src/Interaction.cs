/*
 * Tracks one player interaction as two sets of InteractionType flags: type holds what an
 * activation asks for and state holds what input has achieved. The interaction deactivates itself
 * as soon as the two share any flag. Pointer callbacks, the per-frame Update and gamepad button
 * handlers all feed the same press, drag and release routines, which set flags and then call
 * DeactivateIfRequired. Rhythm activations add a timer that opens well-timed and perfect windows
 * and times the interaction out at its end. An optional InteractionUI is told of activation, state
 * changes, drag position and timer progress.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class Interaction : MonoBehaviour, IGameEventListener
{
    [SerializeField] private InteractionSettings m_settings;

    public InteractionUI ui;

    [Space]
    [SerializeField] private Collider2D interactionCollider;
    public Collider2D InteractionCollider => interactionCollider;

    [Header("Gamepad Input Settings")]
    [SerializeField] private bool m_controllerIgnoreButtons;
    [SerializeField] private bool m_controllerIgnoreStick;
    [SerializeField] private InputUIManager.Buttons m_desiredButton;

    [Header("OLD IMPLEMENTATION - Ignore")]
    [SerializeField] [Range(-1, 3)]
    private int designatedButton;

    public delegate void OnDeactivation(Interaction interaction);
    public event OnDeactivation onDeactivation;

    public float WellTimedWindow => m_settings.m_wellTimedWindow;
    public float PerfectTimeWindow => m_settings.m_perfectTimeWindow;

    /// <summary>
    /// Requested flags. Activate ORs into this rather than replacing it, so flags added just before
    /// Activate (MissedRhythm, previews) survive. Only Deactivate clears it back to None.
    /// </summary>
    private InteractionType type;
    /// <summary>
    /// Achieved flags, cleared by each Activate and by FlushState and written only through
    /// SetState.
    /// </summary>
    private InteractionType state;
    private bool m_wellTimed;
    private bool m_perfectTimed;

    private Vector3 originalScreenMousePosition;
    private Vector3 originalWorldMousePosition;

    private bool m_isInactive;

    /// <summary>
    /// Per-direction drag limits counted in multiples of the scaled swipe threshold; OnPointerDrag
    /// clamps positionDelta to them.
    /// </summary>
    private int leftConstraint;
    private int rightConstraint;
    private int upConstraint;
    private int downConstraint;

    /// <summary>
    /// positionDelta as it stood at the last release; scrolled interactions add it to the next drag
    /// so movement continues from where it stopped.
    /// </summary>
    private Vector3 oldDelta;
    private Vector3 positionDelta;

    private bool m_updateTimer;
    /// <summary>
    /// Frame of the last timer evaluation, so UpdateTimer does its work at most once per frame even
    /// though the getters below also call it.
    /// </summary>
    private int m_lastTimerUpdateFrame;
    private float m_timerStart;
    private float m_timerEnd;
    private float m_timerWindowStart;
    private float m_timerPerfectStart;

    /// <summary>
    /// True when any one requested flag has been achieved, not all of them; for example, type
    /// SwipedLeft|SwipedRight is satisfied by a swipe either way.
    /// </summary>
    public bool hasInteractionBeenSatisfied => (state & type) > 0;

    public bool hasMissedRhythm => hasTimedOut || hasInteractedEarly;

    public bool hasTimedOut
    {
        get
        {
            // Evaluating the timer here lets a caller see a timeout in the same frame even if this
            // object's Update has not run yet.
            UpdateTimer();
            return (state & InteractionType.TimedOut) > 0;
        }
        private set => SetState(InteractionType.TimedOut, value);
    }

    public bool hasInteractedEarly
    {
        get
        {
            UpdateTimer();
            return (state & InteractionType.InteractedEarly) > 0;
        }
        private set => SetState(InteractionType.InteractedEarly, value);
    }

    public bool hasPressed
    {
        get => Has(InteractionType.Pressed);
        private set => SetState(InteractionType.Pressed, value);
    }

    public bool hasReleased
    {
        get => Has(InteractionType.Released);
        private set => SetState(InteractionType.Released, value);
    }

    public bool hasTouched
    {
        get => Has(InteractionType.Touched);
        private set => SetState(InteractionType.Touched, value);
    }

    public bool hasExited
    {
        get => Has(InteractionType.Exited);
        private set => SetState(InteractionType.Exited, value);
    }

    public bool hasSwipedLeft
    {
        get => Has(InteractionType.SwipedLeft);
        private set => SetState(InteractionType.SwipedLeft, value);
    }

    public bool hasSwipedRight
    {
        get => Has(InteractionType.SwipedRight);
        private set => SetState(InteractionType.SwipedRight, value);
    }

    public bool hasSwipedUp
    {
        get => Has(InteractionType.SwipedUp);
        private set => SetState(InteractionType.SwipedUp, value);
    }

    public bool hasSwipedDown
    {
        get => Has(InteractionType.SwipedDown);
        private set => SetState(InteractionType.SwipedDown, value);
    }

    public bool hasReleasedAfterHavingBeenPressed
    {
        get => Has(InteractionType.ReleasedAfterHavingBeenPressed);
        private set => SetState(InteractionType.ReleasedAfterHavingBeenPressed, value);
    }

    public bool isActive => !isInactive;

    /// <summary>
    /// Setting this toggles the collider so inactive interactions stop answering overlap queries.
    /// It also halts the rhythm timer and stops every coroutine running on this component.
    /// </summary>
    private bool isInactive
    {
        get => m_isInactive;
        set
        {
            m_isInactive = value;

            if (interactionCollider != null)
                interactionCollider.enabled = !value;

            m_updateTimer = false;
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Drag offset in units of the scaled swipe threshold. With threshold 2 and lossyScale.x 1.5
    /// the unit is 3, so a world delta of 1.5 reads as x = 0.5.
    /// </summary>
    public float x => positionDelta.x / scaledDistanceX;
    public float y => positionDelta.y / scaledDistanceY;

    private float scaledDistanceX => m_settings.m_swipeThreshold * transform.lossyScale.x;
    private float scaledDistanceY => m_settings.m_swipeThreshold * transform.lossyScale.y;

    public Vector2 InputPosition => m_inputPosition;

    public InputUIManager.Buttons DesiredButton => m_desiredButton;

    public bool WellTimed
    {
        get => m_wellTimed;
        set => m_wellTimed = value;
    }

    public bool PerfectTimed
    {
        get => m_perfectTimed;
        set => m_perfectTimed = value;
    }

    /// <summary>
    /// Lets callers run setup before Unity's own Awake; hasAwoken makes the later call a no-op.
    /// </summary>
    public void Init()
    {
        Awake();
    }

    /// <summary>
    /// Editor sync from the integer designatedButton to m_desiredButton. Indices 0 and 1 keep
    /// Submit or Cancel if one is already chosen, since HandleButton treats each of those as the
    /// same index as South or East.
    /// </summary>
    private void OnValidate()
    {
        switch (designatedButton)
        {
            case -1:
                m_desiredButton = InputUIManager.Buttons.None;
                break;
            case 0:
                if (m_desiredButton != InputUIManager.Buttons.South && m_desiredButton != InputUIManager.Buttons.Submit)
                    m_desiredButton = InputUIManager.Buttons.South;
                break;
            case 1:
                if (m_desiredButton != InputUIManager.Buttons.East && m_desiredButton != InputUIManager.Buttons.Cancel)
                    m_desiredButton = InputUIManager.Buttons.East;
                break;
            case 2:
                m_desiredButton = InputUIManager.Buttons.West;
                break;
            case 3:
                m_desiredButton = InputUIManager.Buttons.North;
                break;
        }
    }

    private bool hasAwoken;

    private void Awake()
    {
        // Deactivating first puts the interaction into its idle state (collider off, type None)
        // before any input arrives. OnEnable uses the m_inputActions cached here, and Unity runs
        // Awake before OnEnable.
        if (!hasAwoken)
        {
            Deactivate();

            m_inputActions = InputManager.Instance.GameplayInputActions;

            hasAwoken = true;
        }
    }

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    private void OnPointerPressed(InputAction.CallbackContext ctx)
    {
        OnPointerPress();
    }

    private void OnPointerReleased(InputAction.CallbackContext ctx)
    {
        OnPointerRelease();
    }

    private void OnButtonZero(InputAction.CallbackContext ctx)
    {
        HandleButton(0, ctx.ReadValueAsButton());
    }

    private void OnButtonOne(InputAction.CallbackContext ctx)
    {
        HandleButton(1, ctx.ReadValueAsButton());
    }

    private void OnButtonTwo(InputAction.CallbackContext ctx)
    {
        HandleButton(2, ctx.ReadValueAsButton());
    }

    private void OnButtonThree(InputAction.CallbackContext ctx)
    {
        HandleButton(3, ctx.ReadValueAsButton());
    }

    private void OnButtonSubmit(InputAction.CallbackContext ctx)
    {
        HandleButton(0, ctx.ReadValueAsButton());
    }

    private void OnButtonCancel(InputAction.CallbackContext ctx)
    {
        HandleButton(1, ctx.ReadValueAsButton());
    }

    private GameplayInputActions m_inputActions;

    private void OnEnable()
    {
        // Snapshot of the scheme at enable time; OnEventRaised keeps it current afterwards.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme is InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterListener(this);

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.Interaction.Get());

        m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
        m_inputActions.Pointer.PointerPress.started += OnPointerPressed;
        m_inputActions.Pointer.PointerPress.canceled += OnPointerReleased;

        // With button input ignored, only the pointer callbacks are attached, and the early return
        // in OnDisable mirrors this.
        if (m_controllerIgnoreButtons)
            return;

        // Only the handler for the desired button is attached, and OnDisable detaches by the same
        // switch. If m_desiredButton changes while the component is enabled, the old handler stays
        // attached. None attaches nothing.
        switch (m_desiredButton)
        {
            case InputUIManager.Buttons.South:
                m_inputActions.Interaction.Zero.performed += OnButtonZero;
                break;
            case InputUIManager.Buttons.East:
                m_inputActions.Interaction.One.performed += OnButtonOne;
                break;
            case InputUIManager.Buttons.West:
                m_inputActions.Interaction.Two.performed += OnButtonTwo;
                break;
            case InputUIManager.Buttons.North:
                m_inputActions.Interaction.Three.performed += OnButtonThree;
                break;
            case InputUIManager.Buttons.Submit:
                m_inputActions.Interaction.Submit.performed += OnButtonSubmit;
                break;
            case InputUIManager.Buttons.Cancel:
                m_inputActions.Interaction.Cancel.performed += OnButtonCancel;
                break;
        }
    }

    private void OnDisable()
    {
        m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
        m_inputActions.Pointer.PointerPress.started -= OnPointerPressed;
        m_inputActions.Pointer.PointerPress.canceled -= OnPointerReleased;

        InputManager.Instance.UnregisterListener(this);

        if (m_controllerIgnoreButtons)
        {
            InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
            InputManager.Instance.UnregisterActionMap(m_inputActions.Interaction.Get());
            return;
        }

        switch (m_desiredButton)
        {
            case InputUIManager.Buttons.South:
                m_inputActions.Interaction.Zero.performed -= OnButtonZero;
                break;
            case InputUIManager.Buttons.East:
                m_inputActions.Interaction.One.performed -= OnButtonOne;
                break;
            case InputUIManager.Buttons.West:
                m_inputActions.Interaction.Two.performed -= OnButtonTwo;
                break;
            case InputUIManager.Buttons.North:
                m_inputActions.Interaction.Three.performed -= OnButtonThree;
                break;
            case InputUIManager.Buttons.Submit:
                m_inputActions.Interaction.Submit.performed -= OnButtonSubmit;
                break;
            case InputUIManager.Buttons.Cancel:
                m_inputActions.Interaction.Cancel.performed -= OnButtonCancel;
                break;
        }
        
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.Interaction.Get());
    }

    private void Update()
    {
        if (isInactive)
            return;

        // Pointer path: runs only while the pointer is held and the gamepad is not the active
        // scheme.
        if (m_inputPressed && !m_controllerInputDevice)
        {
            Vector2 mousePos = Camera.main.ScreenToWorldPoint(m_inputPosition);
            // With no collider, the whole screen counts as inside.
            bool inCollider = interactionCollider == null || interactionCollider.OverlapPoint(mousePos);

            // Enter fires once per activation and exit only after an enter; drag runs on the
            // remaining frames. A frame that enters or exits does not also drag.
            if (!hasTouched && inCollider)
                OnPointerEnter();
            else if (hasTouched && !hasExited && !inCollider)
                OnPointerExit();
            else if (hasPressed)
                OnPointerDrag();
        }

        // Stick path: the pointer value is read as a deflection. Above 0.1 it acts as a press on
        // its first frame and a drag after that, and at or below 0.1 it acts as a release.
        if (m_controllerInputDevice && !m_controllerIgnoreStick)
        {
            if (Mathf.Abs(m_inputPosition.magnitude) > 0.1f)
            {
                if (!m_inputPressed)
                    OnPointerPress();
                else if (m_inputPressed)
                    OnPointerDrag();
            }
            else if (Mathf.Abs(m_inputPosition.magnitude) <= 0.1f)
            {
                OnPointerRelease();
            }
        }

        // Running after input handling means an input that satisfied the interaction this frame
        // has already stopped the timer, so it cannot also time out.
        UpdateTimer();
    }

    private void UpdateTimer()
    {
        if(!m_updateTimer)
            return;

        if (m_lastTimerUpdateFrame == Time.frameCount)
            return;

        m_lastTimerUpdateFrame = Time.frameCount;

        // At the end of the window the timing flags are cleared so the miss is not graded as well
        // timed. TimedOut is then recorded and the interaction deactivates.
        if (Time.time >= m_timerEnd)
        {
            m_wellTimed = false;
            m_perfectTimed = false;
            hasTimedOut = true;
            Deactivate();
            m_updateTimer = false;
            return;
        }

        // These flags only switch on. With start 10, signal 2, window 0.5 and perfect margin 0.1,
        // well-timed begins at 11, perfect at 11.8, and timeout comes at 12.
        if(!m_wellTimed && Time.time >= m_timerWindowStart)
            m_wellTimed = true;

        if (!m_perfectTimed && Time.time >= m_timerPerfectStart)
            m_perfectTimed = true;

        if (ui != null)
        {
            // Normalised progress for the UI, from 0 at activation to 1 at timeout.
            var lerpValue = Mathf.InverseLerp(m_timerStart, m_timerEnd, Time.time);
            ui.TimerUpdate(lerpValue);
        }
    }

    /// <summary>
    /// In rhythm mode every flag read through this reports false until the well-timed window opens.
    /// Early input therefore does not look achieved to callers, even though state records it.
    /// </summary>
    private bool Has(InteractionType _type)
    {
        if (TypeHas(InteractionType.MissedRhythm) && !m_wellTimed)
            return false;

        return (state & _type) > 0;
    }

    public bool TypeHas(InteractionType _type)
    {
        return (type & _type) > 0;
    }

    /// <summary>
    /// The UI hears only real changes, so setting a flag that is already set sends nothing.
    /// </summary>
    private void SetState(InteractionType _type, bool value)
    {
        var oldState = state;

        if (value)
            state |= _type;
        else
            state &= ~_type;

        if (ui != null && state != oldState)
            ui.StateChanged();
    }

    /// <summary>
    /// Begins an untimed interaction. The three booleans decide how a pointer already held at
    /// activation is treated. _contDrag counts it as a press without the over-UI check, and
    /// _contClick replays a normal press only if the pointer is held. Otherwise a held pointer just
    /// becomes the anchor for later drag and swipe deltas.
    /// </summary>
    public void Activate(InteractionType _type, bool _includeOuterPulse = false, bool _contClick = false, bool _contDrag = false)
    {
        if (!isInactive)
            Debug.LogError("Activating already active interaction!", gameObject);

        if ((_type & InteractionType.TimedOut) > 0)
            Debug.LogError("Activating interaction with TimedOut type. Instead, use ActivateTimed so a duration can be supplied (no need to pass TimedOut as part of the type).", gameObject);

        if ((_type & InteractionType.Scrolled) > 0)
            Debug.LogError("Activating interaction with Scrolled type. Instead, use ActivateScrolled so bounds can be supplied.", gameObject);

        isInactive = false;

        type |= _type;
        // Achieved flags from a previous activation are dropped; the requested flags are not.
        state = InteractionType.None;

        m_wellTimed = false;
        m_perfectTimed = false;
        m_updateTimer = false;
        m_lastTimerUpdateFrame = -1;

        if (ui != null)
            ui.Activated(this, _includeOuterPulse);

        positionDelta = Vector3.zero;
        oldDelta = Vector3.zero;
        // A swipe interaction may move one threshold unit toward each requested direction and none
        // elsewhere. With only SwipedRight, x is clamped to 0..scaledDistanceX and y to 0.
        leftConstraint = TypeHas(InteractionType.SwipedLeft) ? 1 : 0;
        rightConstraint = TypeHas(InteractionType.SwipedRight) ? 1 : 0;
        upConstraint = TypeHas(InteractionType.SwipedUp) ? 1 : 0;
        downConstraint = TypeHas(InteractionType.SwipedDown) ? 1 : 0;

        if (_contDrag)
        {
            OnPointerHackyPress();
        }
        else if (_contClick)
        {
            if(m_inputPressed)
                OnPointerPress();
        }
        else
        {
            if (m_inputPressed)
            {
                originalScreenMousePosition = m_inputPosition;
                originalWorldMousePosition = Camera.main.ScreenToWorldPoint(m_inputPosition);
            }
        }
    }

    public void ProvideCollider(Collider2D _collider)
    {
        if (ui != null && ui.GetComponent<InteractionArrowPressUI>())
            ui.GetComponent<InteractionArrowPressUI>().Collider = _collider;
    }

    /// <summary>
    /// Shows the UI for the given flags with the rhythm flag set, without activating input or the
    /// timer. ui must be assigned, since PreviewUI uses it without a check.
    /// </summary>
    public void PreviewRhythmUI(InteractionType _type)
    {
        type |= InteractionType.MissedRhythm;
        PreviewUI(_type);
    }

    public void PreviewUI(InteractionType _type)
    {
        type |= _type;
        ui.Activated(this);
    }

    public void ActivateRhythm(InteractionType _type, float signal)
    {
        ActivateRhythm(_type, signal, m_settings.m_wellTimedWindow, m_settings.m_perfectTimeWindow);
    }

    public void ActivateRhythm(InteractionType _type, float signal, float window, float perfectMargin)
    {
        // MissedRhythm is ORed in before Activate, which keeps it because Activate only adds to
        // type.
        type |= InteractionType.MissedRhythm;
        Activate(_type);

        m_updateTimer = true;

        // Both windows are measured back from the end as fractions of signal. Calling UpdateTimer
        // right away applies an already open window or a zero-length signal in the activation
        // frame.
        m_timerStart = Time.time;
        m_timerEnd = m_timerStart + signal;
        m_timerWindowStart = m_timerEnd - signal * window;
        m_timerPerfectStart = m_timerEnd - signal * perfectMargin;

        UpdateTimer();
    }

    /// <summary>
    /// Sets up a grid drag whose limits are counted in threshold units. Activate is called first
    /// with None so it does not log the Scrolled error, and the limits are written afterwards
    /// because Activate overwrites them. Without incNegative and with zero bases, width 3 and
    /// height 1 allow x in 0..2 units and no vertical movement.
    /// </summary>
    public void ActivateScrolled(int width = 0, int height = 0, int baseX = 0, int baseY = 0, bool incNegative = false, bool contPress = false)
    {
        Activate(InteractionType.None, _contDrag: contPress);
        type |= InteractionType.Scrolled;

        if (incNegative)
        {
            leftConstraint = -baseX - 1;
            rightConstraint = width + baseX;
            upConstraint = height + baseY;
            downConstraint = -baseY - 1;
        }
        else
        {
            leftConstraint = -baseX;
            rightConstraint = (width - baseX) - 1;
            upConstraint = (height - baseY) - 1;
            downConstraint = -baseY;
        }
    }

    /// <summary>
    /// Listeners and the UI are notified while isActive still reads true and the achieved state is
    /// intact. Type is cleared only afterwards, so the next activation starts with no requests.
    /// </summary>
    public void Deactivate()
    {
        if (ui != null)
            ui.Deactivated();

        onDeactivation?.Invoke(this);

        isInactive = true;
        type = InteractionType.None;
    }

    /// <summary>
    /// In rhythm mode, input that satisfies the interaction before the well-timed window still
    /// deactivates it, but it is recorded as InteractedEarly, so hasMissedRhythm becomes true.
    /// </summary>
    private void DeactivateIfRequired()
    {
        if (isInactive)
            return;

        if (hasInteractionBeenSatisfied)
        {
            if (TypeHas(InteractionType.MissedRhythm))
            {
                hasInteractedEarly = m_wellTimed == false;
                m_updateTimer = false;
            }
            Deactivate();
        }
    }

    /// <summary>
    /// Press used by Activate's _contDrag. Unlike OnPointerPress, it skips the check for the
    /// pointer being over UI.
    /// </summary>
    public void OnPointerHackyPress()
    {
        m_inputPressed = true;

        if (isInactive)
            return;

        m_inputPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();

        if (!m_controllerInputDevice)
        {
            if (interactionCollider != null)
            {
                Vector2 pos = Camera.main.ScreenToWorldPoint(m_inputPosition);
                if (!interactionCollider.OverlapPoint(pos))
                    return;
            }
        }

        hasPressed = true;

        originalScreenMousePosition = m_inputPosition;
        originalWorldMousePosition = Camera.main.ScreenToWorldPoint(m_inputPosition);

        DeactivateIfRequired();
    }
    
    public void OnPointerPress()
    {
        // Recording the hold before the inactive check lets a later Activate see a pointer that
        // went down while idle.
        m_inputPressed = true;

        if (isInactive)
            return;

        m_inputPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
        
        if (!m_controllerInputDevice)
        {
            // Presses that land on UI elements or outside the collider are ignored, though the
            // hold is still recorded above.
            if (EventSystem.current.IsPointerOverGameObject())
                return;

            if (interactionCollider != null)
            {
                Vector2 pos = Camera.main.ScreenToWorldPoint(m_inputPosition);
                if (!interactionCollider.OverlapPoint(pos))
                    return;
            }
        }

        hasPressed = true;

        // Screen and world anchors for the later swipe and drag deltas.
        originalScreenMousePosition = m_inputPosition;
        originalWorldMousePosition = Camera.main.ScreenToWorldPoint(m_inputPosition);
        
        DeactivateIfRequired();
    }

    private void OnPointerDrag()
    {
        if (isInactive)
            return;

        // The delta is measured in world space from the press anchor; scrolled interactions add
        // the offset kept from the last release.
        var deltaVector2 = (Vector2)(Camera.main.ScreenToWorldPoint(m_inputPosition) - originalWorldMousePosition);

        positionDelta = (Vector3)(TypeHas(InteractionType.Scrolled) ? deltaVector2 + oldDelta.AsVector2() : deltaVector2);
        positionDelta.x = Mathf.Clamp(positionDelta.x, -leftConstraint * scaledDistanceX, rightConstraint * scaledDistanceX);
        positionDelta.y = Mathf.Clamp(positionDelta.y, -downConstraint * scaledDistanceY, upConstraint * scaledDistanceY);

        if (ui != null)
            ui.PositionUpdate(positionDelta);

        // Unless swipes wait for release, a swipe registers mid-drag once the screen-space move
        // passes 15 in a direction. From (100,100) to (80,104), the left dot product is 20, so
        // SwipedLeft is set, while up (4) is not. A diagonal move can set two directions.
        if (!m_settings.m_releaseToSwipe)
        {
            var screenPoint = new Vector2(originalScreenMousePosition.x, originalScreenMousePosition.y);
            var swipeDelta = m_inputPosition - screenPoint;

            if (Vector2.Dot(swipeDelta, Vector2.left) > 15)
                hasSwipedLeft = true;

            if (Vector2.Dot(swipeDelta, Vector2.right) > 15)
                hasSwipedRight = true;

            if (Vector2.Dot(swipeDelta, Vector2.up) > 15)
                hasSwipedUp = true;

            if (Vector2.Dot(swipeDelta, Vector2.down) > 15)
                hasSwipedDown = true;
        }

        DeactivateIfRequired();
    }

    public void OnPointerRelease()
    {
        m_inputPressed = false;

        if (isInactive)
            return;

        m_inputPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();

        // Kept so scrolled interactions can resume from here.
        oldDelta = positionDelta;

        var screenPoint = new Vector2(originalScreenMousePosition.x, originalScreenMousePosition.y);
        var swipeDelta = m_inputPosition - screenPoint;

        // Release uses a lower threshold of 5, so short flicks that never crossed 15 during the
        // drag still count.
        if (Vector2.Dot(swipeDelta, Vector2.left) > 5)
            hasSwipedLeft = true;

        if (Vector2.Dot(swipeDelta, Vector2.right) > 5)
            hasSwipedRight = true;

        if (Vector2.Dot(swipeDelta, Vector2.up) > 5)
            hasSwipedUp = true;

        if (Vector2.Dot(swipeDelta, Vector2.down) > 5)
            hasSwipedDown = true;
        
        // Records whether this release ended a press made during this activation; a release with
        // no prior press sets only Released.
        hasReleasedAfterHavingBeenPressed = hasPressed;

        hasReleased = true;

        DeactivateIfRequired();
    }

    public void OnPointerEnter()
    {
        if (isInactive)
            return;

        if(!m_inputPressed)
            return;

        hasTouched = true;
        DeactivateIfRequired();
    }

    public void OnPointerExit()
    {
        if (isInactive)
            return;

        // Exit also counts while legacy touch input reports a finger down, even if the pointer
        // action has already released.
        if(!m_inputPressed && Input.touchCount <= 0)
            return;

        hasExited = true;
        DeactivateIfRequired();
    }

    private void HandleButton(int button, bool isPressed)
    {
        if (isInactive)
            return;

        // Indices 0 and 1 are shared by South/Submit and East/Cancel; any other index passes
        // through unchecked.
        switch (button)
        {
            case 0:
                if (m_desiredButton != InputUIManager.Buttons.South && m_desiredButton != InputUIManager.Buttons.Submit)
                    return;
                break;
            case 1:
                if (m_desiredButton != InputUIManager.Buttons.East && m_desiredButton != InputUIManager.Buttons.Cancel)
                    return;
                break;
            case 2:
                if (m_desiredButton != InputUIManager.Buttons.West)
                    return;
                break;
            case 3:
                if (m_desiredButton != InputUIManager.Buttons.North)
                    return;
                break;
        }

        // One press then one release per activation: a repeated press while pressed, or a release
        // without a press, changes nothing.
        if (hasPressed && !isPressed)
        {
            hasReleasedAfterHavingBeenPressed = true;
            hasReleased = true;
            DeactivateIfRequired();
        } else if (!hasPressed && isPressed)
        {
            hasPressed = true;
            DeactivateIfRequired();
        }
    }

    /// <summary>
    /// Unlike Update, this requires a collider to be assigned.
    /// </summary>
    public bool Overlaps(Vector3 point)
    {
        return interactionCollider.OverlapPoint(point);
    }

    public void SwitchUI<T>() where T : InteractionUI
    {
        // GetComponent looks only on this GameObject; on failure ui becomes null and the
        // interaction runs without a UI.
        ui = GetComponent<T>();
        
        if(ui == null)
            Debug.LogError("Interaction " + gameObject.name + " failed to switch to UI type T as component not on same game object.");
    }

    public void SwitchUI(InteractionUI newUI)
    {
        ui = newUI;
    }

    public void Reset()
    {
        Deactivate();
        ui.Ref()?.ResetUI();
    }

    /// <summary>
    /// Clears achieved flags only; the requests, the active state and the timer are unchanged.
    /// </summary>
    public void FlushState()
    {
        state = InteractionType.None;
    }

    private bool m_inputPressed;
    private bool m_controllerInputDevice;

    private Vector2 m_inputPosition;

    public void OnEventRaised(GameEvent raisedEvent)
    {
        // Re-reads the scheme when the input manager raises an event, so Update switches between
        // pointer and stick handling mid-interaction.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        if (ui != null)
            ui.InteractionSchemeUpdate();
    }
}
