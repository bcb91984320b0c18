/*
 * Runs a two-stage gesture minigame on a Spine fan: the player first opens the fan to one of four
 * positions, which selects a suit, then fans it a number of times, which sets a count; the result
 * is compared with a target suit and count. Run resets the UI and animation and starts either the
 * scripted TutorialSequence or the chain SuitIndicator → ValueSignal → ExitSequence, each
 * coroutine starting the next when it finishes. Gamepad input arrives through InputSystem
 * callbacks that only write flags and values into fields, which the coroutines poll once per
 * frame. Pointer input is read from m_interaction instead. The gamepad-or-pointer choice is made
 * once in _OnEnable and decides both which path the coroutines take and whether the callbacks are
 * subscribed.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using Spine;
using Spine.Unity;
using static Cards;
using UnityEngine.Serialization;
using Fentafen.Audio;
using UnityEngine.InputSystem;
using static InputManager;

/// <summary>
/// Describe action when fan technique is activated.
/// </summary>
public class FanAct : Technique
{
    /// <summary>
    /// Holds the animation names, sound references, suit and count variables and hint icons; the
    /// inspector button calls DebugRun.
    /// </summary>
    [InspectorButton("DebugRun")]
    [SerializeField]
    private FanSettings m_settings;

    [Header("Skeletons")]
    [SerializeField]
    SkeletonAnimation m_fanSkeleton;

    [Header("Interactions")]
    [SerializeField]
    private Interaction m_interaction;
    [SerializeField]
    private FanGestureIndicator m_gestureIndicatorUI;

    [Space]
    [SerializeField]
    private GameObject m_correctFeedback;
    [SerializeField]
    private GameObject m_incorrectSuitFeedback;
    [SerializeField]
    private GameObject m_incorrectNumberFeedback;
    [SerializeField]
    private GameObject m_incorrectSuitAndNumberFeedback;
    [SerializeField]
    private BoolVar m_preventRightButtonVar;

    [Header("Hint UIs")]
    [SerializeField]
    private UnityEngine.UI.Image hintUISuit;
    [SerializeField]
    private TMPro.TMP_Text hintUICount;

    [Header("Explanation Settings")]
    [SerializeField]
    private bool m_tutorialMode;
    [SerializeField]
    private bool m_explanationIndicators;

    /// <summary>
    /// Upper bound of the scroll range for suit selection; the position bands used in SuitIndicator
    /// (1 to 4 and above) fit inside 0 to 5.
    /// </summary>
    private const int SWIPE_CAP = 5;
    /// <summary>
    /// Highest suit index the gamepad up input can reach.
    /// </summary>
    private const int SignalPoses = 3;

    public override string TechniqueName => "The Fan";

    /// <summary>
    /// Captured once in _OnEnable; _OnDisable reuses it so the callback removals mirror exactly the
    /// additions made at enable time.
    /// </summary>
    private bool m_controllerDeviceInput;
    /// <summary>
    /// Set by the validate button once a position is selected; it makes SuitIndicator leave its
    /// loop.
    /// </summary>
    private bool m_suitIndicator;
    /// <summary>
    /// Fan position: -1 closed, 0 to 3 open. Writing the property also updates the suit variable,
    /// while writing the field directly (Run, ExitSequence) leaves the suit untouched.
    /// </summary>
    private int m_signalIndex;
    /// <summary>
    /// Pose axis rounded to a whole number, so small deflections read as 0 and count as released.
    /// </summary>
    private float m_poseDirection;

    private GameplayInputActions m_inputActions;
    private Vector2 m_inputPosition;
    /// <summary>
    /// True while validate is held; SuitIndicator clears it after confirming so the same press
    /// cannot also end ValueSignal.
    /// </summary>
    private bool m_validateButton;

    /// <summary>
    /// Maps the position to the suit stored in settings: 0 clubs, 1 hearts, 2 spades, 3 diamonds;
    /// any other value, such as -1 for a closed fan, gives Suit.None.
    /// </summary>
    private int signalIndex
    {
        set
        {
            m_signalIndex = value;
            switch (m_signalIndex)
            {
                case 0:
                    m_settings.m_suit.value = Suit.Clubs;
                    break;
                case 1:
                    m_settings.m_suit.value = Suit.Hearts;
                    break;
                case 2:
                    m_settings.m_suit.value = Suit.Spades;
                    break;
                case 3:
                    m_settings.m_suit.value = Suit.Diamonds;
                    break;
                default:
                    m_settings.m_suit.value = Suit.None;
                    break;
            }
        }
        get
        {
            return m_signalIndex;
        }
    }

    /// <summary>
    /// Read by Run and the coroutines, so set it before calling Run.
    /// </summary>
    public bool TutorialMode
    {
        set
        {
            m_tutorialMode = value;
        }
    }

    public bool ShowIndicators
    {
        set
        {
            m_explanationIndicators = value;
        }
    }

    private Spine.AnimationState m_fanAnimState => m_fanSkeleton.AnimationState;

    /// <summary>
    /// Voice handles returned by the sound player, or 0 when the sound reference is missing.
    /// </summary>
    private int m_openVoice;
    private int m_fanningVoice;
    private int m_closeVoice;

    /// <summary>
    /// Each D-pad flag is true from performed to canceled and is polled by the coroutines.
    /// </summary>
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;
    #region Input
    private void OnPosePerformed(InputAction.CallbackContext ctx)
    {
        // Stored as a float but holding whole numbers only; SuitIndicator and ValueSignal test
        // only its sign or zero.
        m_poseDirection = Mathf.RoundToInt(ctx.ReadValue<float>());
    }

    private void OnValidateButtonStarted(InputAction.CallbackContext ctx)
    {
        m_validateButton = true;
    }

    private void OnValidateButtonCanceled(InputAction.CallbackContext ctx)
    {
        m_validateButton = false;
    }

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        // Only the y component is used, as the scrub amount in ValueSignal on the gamepad path.
        m_inputPosition = ctx.ReadValue<Vector2>();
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
    #endregion

    private void Awake()
    {
        // Cached here because _OnEnable and _OnDisable both need the same action wrappers to add
        // and remove handlers.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    protected override void _OnEnable()
    {
        base._OnEnable();

        m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        // The maps are registered for both schemes, but handlers are attached only for gamepad;
        // the pointer path goes through m_interaction.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.TableWipingAdvanced.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateButtonStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateButtonCanceled;
            m_inputActions.TableWipingAdvanced.Pose.performed += OnPosePerformed;

            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }

        // Button prompts are hidden for pointer input and in tutorial mode.
        preventRightButtonDisplayVar.value = !m_controllerDeviceInput || m_tutorialMode;
        m_preventRightButtonVar.value = false;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.TableWipingAdvanced.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        // Guarded by the flag from enable time, so a scheme change while enabled cannot remove
        // handlers that were never added.
        if (m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started -= OnValidateButtonStarted;
            m_inputActions.Pointer.ValidateBinding.canceled -= OnValidateButtonCanceled;
            m_inputActions.TableWipingAdvanced.Pose.performed -= OnPosePerformed;

            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
    }

    /// <summary>
    /// Debug activation via shortcut button in inspector.
    /// </summary>
    public void DebugRun()
    {
        // Sets a fixed target of clubs and three strokes before running, so the outcome can be
        // checked from the inspector.
        m_settings.m_suitToSignal.value = Suit.Clubs;
        m_settings.m_countToSignal.value = 3;

        this.Run(Suit.All, 3);
    }

    /// <summary>
    /// Run technique.
    /// </summary>
    public void Run(Suit winningSuits, int winningCount)
    {
        // Turns the component on; ExitSequence and TutorialSequence turn it off again when they
        // finish.
        enabled = true;

        // Stopping every coroutine first lets Run restart cleanly even if a previous sequence is
        // still playing.
        StopAllCoroutines();
        m_interaction.Deactivate();
        m_fanAnimState.SetAnimation(0, m_settings.m_closeIdleAnim, true);
        // Written through the field, so the suit variable keeps its old value until SuitIndicator
        // sets the position to -1 through the property.
        m_signalIndex = 0;
        m_suitIndicator = false;
        m_gestureIndicatorUI.DisableIndicators(true);
        m_gestureIndicatorUI.IndicatorSetup();

        m_correctFeedback.SetActive(false);
        m_incorrectSuitFeedback.SetActive(false);
        m_incorrectNumberFeedback.SetActive(false);
        m_incorrectSuitAndNumberFeedback.SetActive(false);


        // The target count is shown with an x prefix, for example 3 becomes "x3".
        hintUICount.text = $"x{winningCount}";

        // No default case: if the returned suit is none of the four, the sprite from the previous
        // run stays.
        switch (GetSingleSuitFrom(winningSuits))
        {
            case Suit.Hearts:
                hintUISuit.sprite = m_settings.hintUIHeartsIcon;
                break;

            case Suit.Spades:
                hintUISuit.sprite = m_settings.hintUISpadesIcon;
                break;

            case Suit.Diamonds:
                hintUISuit.sprite = m_settings.hintUIDiamondsIcon;
                break;

            case Suit.Clubs:
                hintUISuit.sprite = m_settings.hintUIClubsIcon;
                break;
        }

        preventRightButtonDisplayVar.value = !m_controllerDeviceInput || m_tutorialMode;

        // Tutorial mode plays a scripted demonstration; otherwise the player drives the fan
        // starting with suit selection.
        if (m_tutorialMode)
        {
            StartCoroutine(TutorialSequence());
        }
        else
        {
            StartCoroutine(SuitIndicator());
        }
    }

    /// <summary>
    /// Technique sub-action: signal suit.
    /// </summary>
    System.Collections.IEnumerator SuitIndicator()
    {
        // Pointer path starts a fresh scroll interaction whose y value picks the fan position.
        if (!m_controllerDeviceInput)
        {
            m_interaction.Deactivate();
            m_interaction.ActivateScrolled(0, SWIPE_CAP, 0, 0, false, false); ;
        }
        // The timing started here is stopped in ValueSignal once the count is confirmed, so it
        // spans both stages.
        suspicionSystem.StartTiming();

        if (m_explanationIndicators)
        {
            m_settings._objectiveText.value = "up";
        }

        float yMove = 0f;
        bool change = false;
        bool changeUp = false;

        m_suitIndicator = false;

        // lastSuitIndex is the position last applied to the animation; a pointer band only
        // triggers a change when it differs from it.
        int suitIndex = -1;
        int lastSuitIndex = -1;
        signalIndex = suitIndex;

        // Latches so that one held D-pad press or one held stick deflection moves exactly one
        // step; each is released when its input returns to neutral.
        bool controllerPressed = false;
        bool joystickControllerPressed = false;

        while (true)
        {
            if (!m_controllerDeviceInput)
            {
                yMove = m_interaction.y;
            }

            // A closed fan (index -1) cannot be confirmed.
            if (m_controllerDeviceInput && m_validateButton && suitIndex >= 0)
            {
                m_suitIndicator = true;
            }

            // Pointer confirmation needs a full press-and-release while the fan is open.
            if ((m_controllerDeviceInput && m_suitIndicator) || (!m_controllerDeviceInput && m_interaction.hasReleasedAfterHavingBeenPressed && suitIndex >= 0))
            {
                if (m_controllerDeviceInput)
                {
                    preventRightButtonDisplayVar.value = true;
                }

                m_interaction.Deactivate();

                m_validateButton = false;
                TrackEntry track;
                // Plays the start animation for the confirmed position and jumps out of the while
                // loop; an out-of-range index exits without animation.
                switch (m_signalIndex)
                {
                    case 0:
                        track = m_fanAnimState.SetAnimation(0, m_settings.m_startFan_01, false);
                        yield return new WaitForSpineAnimationComplete(track);
                        goto exitLoop;

                    case 1:
                        track = m_fanAnimState.SetAnimation(0, m_settings.m_startFan_02, false);
                        yield return new WaitForSpineAnimationComplete(track);
                        goto exitLoop;

                    case 2:
                        track = m_fanAnimState.SetAnimation(0, m_settings.m_startFan_03, false);
                        yield return new WaitForSpineAnimationComplete(track);
                        goto exitLoop;

                    case 3:
                        track = m_fanAnimState.SetAnimation(0, m_settings.m_startFan_04, false);
                        yield return new WaitForSpineAnimationComplete(track);
                        goto exitLoop;

                    default:
                        goto exitLoop;
                }
            }

            if (controllerPressed && !(m_dpadNorthButtonPress || m_dpadSouthButtonPress))
            {
                controllerPressed = false;
            }

            if (joystickControllerPressed && m_poseDirection == 0)
            {
                joystickControllerPressed = false;
            }

            // && binds tighter than ||: the step fires on an unlatched positive stick or an
            // unlatched D-pad north press.
            if (m_controllerDeviceInput && m_poseDirection > 0 && !joystickControllerPressed || m_controllerDeviceInput && m_dpadNorthButtonPress && !controllerPressed)
            {
                // At the top position the input is ignored; yielding and continuing skips the
                // latch, so a held input keeps being ignored rather than queued.
                if (suitIndex >= SignalPoses)
                {
                    yield return null;
                    continue;
                }
                controllerPressed = true;
                joystickControllerPressed = true;
                // changeUp false selects the opening (forward) animations; changeUp true selects
                // the closing (reversed) ones.
                change = true;
                changeUp = false;
                suitIndex += 1;
            }

            else if (m_controllerDeviceInput && m_poseDirection < 0 && !joystickControllerPressed || m_controllerDeviceInput && m_dpadSouthButtonPress && !controllerPressed)
            {
                // The gamepad cannot go below position 0, so once open it cannot close the fan
                // again.
                if (suitIndex <= 0)
                {
                    yield return null;
                    continue;
                }
                controllerPressed = true;
                joystickControllerPressed = true;
                suitIndex -= 1;
                change = true;
                changeUp = true;
            }

            else if (!m_controllerDeviceInput && m_interaction.isActive)
            {
                // Scroll bands: y in [1,2) gives 0, [2,3) gives 1, [3,4) gives 2, 4 and above
                // gives 3, below 1 closes. For example, moving from y 1.5 to 2.5 goes from 0 to 1
                // with changeUp false (0 > 1 is false), so the fan opens one step.
                if (yMove >= 1 && yMove < 2 && lastSuitIndex != 0)
                {
                    suitIndex = 0;
                    change = true;
                    // A jump over several bands, such as -1 to 2, plays only the single animation
                    // for the new position.
                    changeUp = (lastSuitIndex > suitIndex);
                }
                else if (yMove >= 2 && yMove < 3 && lastSuitIndex != 1)
                {
                    suitIndex = 1;
                    change = true;
                    changeUp = (lastSuitIndex > suitIndex);
                }
                else if (yMove >= 3 && yMove < 4 && lastSuitIndex != 2)
                {
                    suitIndex = 2;
                    change = true;
                    changeUp = (lastSuitIndex > suitIndex);
                }
                else if (yMove >= 4 && lastSuitIndex != 3)
                {
                    suitIndex = 3;
                    change = true;
                    changeUp = (lastSuitIndex > suitIndex);
                }
                else if (yMove < 1 && lastSuitIndex != -1)
                {
                    suitIndex = -1;
                    change = true;
                    changeUp = true;
                }
            }

            // Releasing the pointer with the fan closed restarts the interaction so the player can
            // try again.
            if (!m_controllerDeviceInput && m_interaction.hasReleased && suitIndex < 0)
            {
                m_interaction.Deactivate();
                m_interaction.ActivateScrolled(0, SWIPE_CAP, 0, 0, false, false);
            }

            // The change is applied here: clear the hint text, play the sound, update the icon,
            // and wait for the animation before any further input is read.
            if (change)
            {
                m_settings._objectiveText.value = "";
                change = false;
                if (changeUp)
                {
                    // Closing reverses the opening clip of the step above and settles on the idle
                    // of the new position; for example, going back to 0 reverses openFan_02 and
                    // loops idleFan_01.
                    switch (suitIndex)
                    {
                        case -1:
                            PlayFanCloseSfx();
                            m_gestureIndicatorUI.SetIconIndex(0);
                            yield return StartCoroutine(PlayBackwardAnim(m_settings.m_openFan_01, m_settings.m_closeIdleAnim));

                            break;

                        case 0:
                            PlayFanCloseSfx();
                            m_gestureIndicatorUI.SetIconIndex(1);
                            yield return StartCoroutine(PlayBackwardAnim(m_settings.m_openFan_02, m_settings.m_idleFan_01));

                            break;

                        case 1:
                            PlayFanCloseSfx();
                            m_gestureIndicatorUI.SetIconIndex(2);
                            yield return StartCoroutine(PlayBackwardAnim(m_settings.m_openFan_03, m_settings.m_idleFan_02));

                            break;

                        case 2:
                            PlayFanCloseSfx();
                            m_gestureIndicatorUI.SetIconIndex(3);
                            yield return StartCoroutine(PlayBackwardAnim(m_settings.m_openFan_04, m_settings.m_idleFan_03));

                            break;

                        case 3:
                            PlayFanCloseSfx();
                            m_gestureIndicatorUI.SetIconIndex(4);
                            yield return StartCoroutine(PlayBackwardAnim(m_settings.m_openFan_04, m_settings.m_idleFan_03));

                            break;
                    }
                }
                else
                {
                    // Opening has no -1 case because a forward change always moves to a higher
                    // index.
                    switch (suitIndex)
                    {
                        case 0:
                            PlayFanOpenSfx();
                            m_gestureIndicatorUI.SetIconIndex(1);
                            yield return StartCoroutine(PlayForwardAnim(m_settings.m_openFan_01, m_settings.m_idleFan_01));
                            break;

                        case 1:
                            PlayFanOpenSfx();
                            m_gestureIndicatorUI.SetIconIndex(2);
                            yield return StartCoroutine(PlayForwardAnim(m_settings.m_openFan_02, m_settings.m_idleFan_02));
                            break;

                        case 2:
                            PlayFanOpenSfx();
                            m_gestureIndicatorUI.SetIconIndex(3);
                            yield return StartCoroutine(PlayForwardAnim(m_settings.m_openFan_03, m_settings.m_idleFan_03));
                            break;

                        case 3:
                            PlayFanOpenSfx();
                            m_gestureIndicatorUI.SetIconIndex(4);
                            yield return StartCoroutine(PlayForwardAnim(m_settings.m_openFan_04, m_settings.m_idleFan_04));
                            break;
                    }
                }
                lastSuitIndex = suitIndex;
                // The position is committed only after the animation, through the property, which
                // also updates the suit variable.
                signalIndex = suitIndex;

                // Prompts are shown again on gamepad now that the fan is idle and ready for input.
                if (m_controllerDeviceInput && !m_tutorialMode)
                {
                    preventRightButtonDisplayVar.value = false;
                }
            }

            yield return null;
        }

    exitLoop:;

        // Started only after the loop exits, so the count stage begins once the start animation
        // has finished.
        StartCoroutine(ValueSignal());
    }

    /// <summary>
    /// Technique sub-action: signal value.
    /// </summary>
    System.Collections.IEnumerator ValueSignal()
    {
        // The fanning clip depends on the confirmed position; it stays empty if the index is
        // outside 0 to 3.
        string trackName = "";
        if (m_explanationIndicators)
        {
            m_settings._objectiveText.value = "side";
        }

        if (m_controllerDeviceInput && !m_tutorialMode)
        {
            preventRightButtonDisplayVar.value = false;
        }

        switch (m_signalIndex)
        {
            case 0:
                trackName = m_settings.m_fanning_01;
                break;

            case 1:
                trackName = m_settings.m_fanning_02;
                break;

            case 2:
                trackName = m_settings.m_fanning_03;
                break;

            case 3:
                trackName = m_settings.m_fanning_04;
                break;
        }
        if (!m_controllerDeviceInput)
        {
            // Pointer path gets a new interaction, with its own range, for measuring fanning
            // strokes.
            m_interaction.ActivateScrolled(0, 6, 0, -6, true, false);
        }
        var track = m_fanAnimState.SetAnimation(0, trackName, false);
        // The clip is frozen and its time set by hand each frame, so the animation follows the
        // input instead of playing.
        track.TimeScale = 0f;
        float animTime = track.AnimationEnd;

        // Scales input so that reaching the trigger threshold shows the clip's end; for example, a
        // clip of 1.2 s with threshold 3 gives 0.4 s per unit, so |y| = 1.5 shows time 0.6.
        float stepProgress = animTime / Mathf.Abs(m_settings.m_fanTriggerThreshold);

        int index = 0;

        // Hysteresis flag: a stroke counts once when |y| passes the trigger threshold and cannot
        // count again until |y| drops below the reset threshold.
        bool toReset = false;

        while (true)
        {
            if (!m_controllerDeviceInput)
            {
                // The stage ends on press-and-release after at least one counted stroke; a release
                // with no stroke restarts the interaction instead.
                if (m_interaction.hasPressed && m_interaction.hasReleased && index >= 1)
                    break;

                else if (m_interaction.hasReleased && index == 0)
                {
                    m_interaction.Deactivate();
                    m_interaction.ActivateScrolled(0, 6, 0, -6, true, false);
                }

                if (m_interaction.hasPressed)
                {
                    m_settings._objectiveText.value = "";
                    var exit = m_interaction.y;

                    track.TrackTime = Mathf.Abs(exit) * stepProgress;

                    if (Mathf.Abs(exit) > m_settings.m_fanTriggerThreshold && !toReset)
                    {
                        PlayFanningSfx();
                        toReset = true;
                        // The count is clamped to 7 at most.
                        index = Mathf.Clamp(index+1, 0, 7);
                    }

                    if (Mathf.Abs(exit) < m_settings.m_fanResetTriggerThreshold && toReset)
                    {
                        toReset = false;
                    }
                }
            }

            else
            {
                // Validate ends the stage even with no strokes; the fallback to 1 below handles
                // that case.
                if (m_validateButton)
                    break;


                // D-pad south counts as a full -1; otherwise the stick y is used. Negating it
                // makes a downward push scrub forward: y = -0.5 with a 1.2 s clip shows 0.6 s, and
                // the time is clamped to the clip.
                var input = m_dpadSouthButtonPress ? -1 : m_inputPosition.y;
                track.TrackTime = Mathf.Clamp(animTime * -input, 0, track.AnimationEnd);

                // A gamepad stroke counts on a negative pose or D-pad south; it is re-armed only
                // when the pose is back to 0 and D-pad south is released.
                if (m_poseDirection < 0 || m_dpadSouthButtonPress)
                {
                    if (!toReset)
                    {
                        m_settings._objectiveText.value = "";
                        toReset = true;
                        index = Mathf.Clamp(index + 1, 0, 7);
                    }
                }

                if (m_poseDirection == 0 && toReset && !m_dpadSouthButtonPress)
                {
                    toReset = false;
                }
            }

            if (index >= 1 && !m_tutorialMode)
            {
                // The indicator is updated every frame with the running count once at least one
                // stroke has been counted.
                m_gestureIndicatorUI.IncrementCounter(index);
            }

            yield return null;
        }

        // Confirming with zero strokes is recorded as a count of 1.
        if (index == 0)
            index = 1;

        suspicionSystem.StopTiming();
        m_settings.m_count.value = index;

        if (m_controllerDeviceInput && !m_tutorialMode)
        {
            preventRightButtonDisplayVar.value = true;
        }

        m_gestureIndicatorUI.DisableIndicators(true);

        // Suit flags are matched by bitwise AND, so Suit.None (0) never matches. Feedback
        // priority: both wrong, then wrong suit, then wrong number, otherwise correct.
        var incorrectSuitAndNumber = ((m_settings.m_suit.value & m_settings.m_suitToSignal.value) == 0 && m_settings.m_count.value != m_settings.m_countToSignal.value);
        var incorrectSuit = (m_settings.m_suit.value & m_settings.m_suitToSignal.value) == 0;
        var incorrectNumber = m_settings.m_count.value != m_settings.m_countToSignal.value;
        var correct = !(incorrectSuit || incorrectNumber);

        if (incorrectSuitAndNumber)
            m_incorrectSuitAndNumberFeedback.SetActive(true);
        else if (incorrectSuit)
            m_incorrectSuitFeedback.SetActive(true);
        else if (incorrectNumber)
            m_incorrectNumberFeedback.SetActive(true);
        else
            m_correctFeedback.SetActive(true);

        // ExitSequence plays the end and close animations and reports failure.
        StartCoroutine(ExitSequence());
    }

    /// <summary>
    /// Plays the clip once, waits for it to complete, then loops the idle clip.
    /// </summary>
    System.Collections.IEnumerator PlayForwardAnim(string animName, string idle)
    {
        var track = m_fanAnimState.SetAnimation(0, animName, false);
        yield return new WaitForSpineAnimationComplete(track);
        m_fanAnimState.SetAnimation(0, idle, true);
    }

    /// <summary>
    /// Freezes the clip at its end and counts its time down by frame time, so it plays in reverse
    /// at real-time speed before the idle clip loops.
    /// </summary>
    System.Collections.IEnumerator PlayBackwardAnim(string animName, string idle)
    {
        var track = m_fanAnimState.SetAnimation(0, animName, false);
        track.TimeScale = 0f;
        track.TrackTime = track.AnimationEnd;

        while (track.TrackTime > 0.0f)
        {
            track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0.0f);
            yield return null;
        }
        m_fanAnimState.SetAnimation(0, idle, true);
    }

    /// <summary>
    /// Reverse playback like PlayBackwardAnim, with the close sound first; it is used step by step
    /// by ExitSequence.
    /// </summary>
    System.Collections.IEnumerator FanCloseSequence(string animName, string idle)
    {
        PlayFanCloseSfx();

        var track = m_fanAnimState.SetAnimation(0, animName, false);
        track.TimeScale = 1.5f;
        track.TimeScale = 0f;
        track.TrackTime = track.AnimationEnd;
        while (track.TrackTime > 0f)
        {
            track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
            yield return null;
        }
        m_fanAnimState.SetAnimation(0, idle, true);
    }


    System.Collections.IEnumerator ExitSequence()
    {
        // Prompts are hidden for the whole exit.
        ButtonPromptUIManager.Hide();

        string trackName = "";
        switch (m_signalIndex)
        {
            case 0:
                trackName = m_settings.m_endFan_01;
                break;

            case 1:
                trackName = m_settings.m_endFan_02;
                break;

            case 2:
                trackName = m_settings.m_endFan_03;
                break;

            case 3:
                trackName = m_settings.m_endFan_04;
                break;
        }

        var track = m_fanAnimState.GetCurrent(0);
        // Sets the speed of the whole animation state to normal before the end clip.
        m_fanAnimState.TimeScale = 1.0f;
        track = m_fanAnimState.SetAnimation(0, trackName, false);
        yield return new WaitForSpineAnimationComplete(track);


        // After the end clip, the index is lowered by one and the loop reverses each opening clip
        // from there down to 0. For example, position 3 reverses openFan_03, openFan_02 and then
        // openFan_01, ending on closeIdleAnim; position 0 stays 0 and needs only one step.
        if (m_signalIndex > 0)
        {
            m_signalIndex--;
        }

        for (int i = m_signalIndex; i >= 0; i--)
        {
            switch (i)
            {
                case 0:
                    // Yielding the enumerator itself runs it as a nested step, so each close
                    // finishes before the next starts.
                    yield return FanCloseSequence(m_settings.m_openFan_01, m_settings.m_closeIdleAnim);
                    break;

                case 1:
                    yield return FanCloseSequence(m_settings.m_openFan_02, m_settings.m_idleFan_01);
                    break;

                case 2:
                    yield return FanCloseSequence(m_settings.m_openFan_03, m_settings.m_idleFan_02);
                    break;

                case 3:
                    yield return FanCloseSequence(m_settings.m_openFan_04, m_settings.m_idleFan_03);
                    break;
            }
        }

        if (!m_tutorialMode)
        {
            // This check uses the same AND on the suit as the feedback, so when the target holds
            // several flags any one matching suit counts as correct.
            if ((m_settings.m_suit.value & m_settings.m_suitToSignal.value) == 0 || m_settings.m_count.value != m_settings.m_countToSignal.value)
            {
                // Only sets the flag if it exists and is not already set; a correct result leaves
                // it as it was.
                if (failedTechniqueVar != null && !failedTechniqueVar.value)
                {
                    failedTechniqueVar.value = true;
                }
            }
        }
        // Switching off ends the technique; the next Run switches it on again.
        enabled = false;
    }

    /// <summary>
    /// Scripted demonstration: each phase completion opens the fan one more step, then after the
    /// last phases it plays the start clip and three automatic strokes.
    /// </summary>
    System.Collections.IEnumerator TutorialSequence()
    {
        yield return m_settings.techPhaseController.CompletedPhase("run");

        m_gestureIndicatorUI.IndicatorSetup();
        var track = m_fanAnimState.SetAnimation(0, m_settings.m_openFan_01, false);
        m_gestureIndicatorUI.SetIconIndex(1);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("clubs");

        track = m_fanAnimState.SetAnimation(0, m_settings.m_openFan_02, false);
        m_gestureIndicatorUI.SetIconIndex(2);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("hearts");

        track = m_fanAnimState.SetAnimation(0, m_settings.m_openFan_03, false);
        m_gestureIndicatorUI.SetIconIndex(3);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("spades");

        track = m_fanAnimState.SetAnimation(0, m_settings.m_openFan_04, false);
        m_gestureIndicatorUI.SetIconIndex(4);
        yield return new WaitForSpineAnimationComplete(track);

        yield return m_settings.techPhaseController.CompletedPhase("diamonds");

        yield return m_settings.techPhaseController.CompletedPhase("next");

        var track02 = m_fanAnimState.SetAnimation(0, m_settings.m_startFan_04, false);
        yield return new WaitForSpineAnimationComplete(track02);

        int counter = 0;

        do
        {
            // Each scripted stroke plays the fanning clip forward, then freezes it and counts its
            // time back to 0 by frame time.
            track02 = m_fanAnimState.SetAnimation(0, m_settings.m_fanning_04, false);
            yield return new WaitForSpineAnimationComplete(track02);

            track02.TimeScale = 0f;

            var t = track02.AnimationEnd;

            do
            {
                t -= Time.deltaTime;
                // Clamping to exactly 0 lets the loop condition t != 0 end the reverse playback.
                if (t <= 0)
                    t = 0;

                track02.TrackTime = t;
                yield return null;

            } while (t != 0);

            // The counter goes 1, 2, 3 and the outer loop stops at 3.
            m_gestureIndicatorUI.IncrementCounter(++counter);

        } while (counter != 3);

        yield return m_settings.techPhaseController.CompletedPhase("complete");

        // The tutorial ends without setting any feedback, count or failure flag.
        enabled = false;
    }

    void PlayFanOpenSfx()
    {
        // The null-conditional call skips playback when the sound reference is empty, leaving the
        // voice handle at 0.
        m_openVoice = m_settings.m_openSfx.Ref()?.Play() ?? 0;
    }

    void PlayFanCloseSfx()
    {
        m_closeVoice = m_settings.m_closeSfx.Ref()?.Play() ?? 0;
    }

    void PlayFanningSfx()
    {
        m_fanningVoice = m_settings.m_fanningSfx.Ref()?.Play() ?? 0;
    }
}
