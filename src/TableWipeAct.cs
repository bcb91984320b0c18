/*
 * Runs a table-wiping minigame in which the player moves a Spine-animated hand around a table to
 * signal a card suit, optionally a repeat count, and in Advanced mode a card value chosen first
 * through a lifting pose. A Run method resets scores, hint UI, skins and animations, then starts
 * InteractionUpdate. Each frame, InteractionUpdate passes gamepad directions to Wipe or the
 * pointer position to OnDragUpdate. Both move a target hand position and call HitGesturePoint when
 * one of four edge points (Top, Right, Bottom, Left) is reached, and the direction of travel
 * between points builds per-suit scores in the shared settings variables. Input callbacks only set
 * flags and vectors, which the coroutines read every frame. EndTechnique turns the scores into a
 * suit, count and value, compares them with the requested signal, shows a feedback label and plays
 * the exit, after which the component disables itself.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fentafen.Audio;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.Serialization;
using Spine.Unity;
using Spine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// The component is switched on by the Run methods and switched off again by EndExiting or
/// FinishAdvanced once the exit animations have finished.
/// </summary>
public class TableWipeAct : Technique, IGameEventListener
{
    [InspectorButton("RunBasicHearts", typeof(TableWipeAct))]
    [InspectorButton("RunIntermediate3xHearts", typeof(TableWipeAct))]
    [InspectorButton("RunAdvancedHeartsKing", typeof(TableWipeAct))]
    [SerializeField] private TableWipeSettings m_settings;
	/// <summary>
	/// FirstSection is shown during the lift-pose stage and swapped for SecondSection when a lift
	/// completes in LiftPosing; InteractionUpdate restores FirstSection at the start of every run.
	/// </summary>
	[Space] [SerializeField] private GameObject FirstSection;
	[SerializeField] private GameObject SecondSection;
    [Space] private Suit m_suitToSignal;
    /// <summary>
    /// Setting the pose index also publishes a gestured card value: -1 gives None, 0 Ace, 1 King, 2
    /// Queen and 3 Jack. Any other index leaves the published value as it was. EndTechnique later
    /// copies this value into cardValue.
    /// </summary>
    private int m_liftPose
    {
        get => _liftPose;
        set
        {
            _liftPose = value;
            switch (_liftPose)
            {
                case -1:
                    m_settings.m_gesturedCardValue.value = CardValue.None;
                    break;
                case 0:
                    m_settings.m_gesturedCardValue.value = CardValue.Ace;
                    break;
                case 1:
                    m_settings.m_gesturedCardValue.value = CardValue.King;
                    break;
                case 2:
                    m_settings.m_gesturedCardValue.value = CardValue.Queen;
                    break;
                case 3:
                    m_settings.m_gesturedCardValue.value = CardValue.Jack;
                    break;
            }
        }
    }
    
    private CardValue m_cardValueToSignal;
    /// <summary>
    /// m_targetCount is -1 in Basic and Advanced, which caps every suit score at 1 in
    /// HitGesturePoint. Intermediate stores the requested count here, which raises the cap to 5 and
    /// is compared with the floored score in EndTechnique.
    /// </summary>
    private int m_targetCount;
    
    [SerializeField] Interaction poseInteraction;
    [SerializeField] private SkeletonAnimation handSkeletonAnimation;
    /// <summary>
    /// handAnimState drives the wiping hand, whose skin UpdateHandSkin swaps by movement direction.
    /// frontHandAnimState drives the hand that shows lift poses in Advanced mode.
    /// </summary>
    Spine.AnimationState handAnimState => handSkeletonAnimation.AnimationState;
    [SerializeField] private SkeletonAnimation bodySkeletonAnimation;
    Spine.AnimationState bodyAnimState => bodySkeletonAnimation.AnimationState;
    [SerializeField] private SkeletonAnimation frontHandSkeletonAnimation;
    Spine.AnimationState frontHandAnimState => frontHandSkeletonAnimation.AnimationState;
    /// <summary>
    /// Backing field for m_liftPose; assign through the property so that the gestured card value
    /// stays in step.
    /// </summary>
    private int _liftPose;
    /// <summary>
    /// Four is both the number of lift poses (indices 0 to 3) and the number of edge points used by
    /// Wipe and by the modular arithmetic in HitGesturePoint.
    /// </summary>
    const int LiftPoses = 4;

    /// <summary>
    /// grabOffset is added to the pointer's world position in OnDragUpdate. OnBeginDrag resets it
    /// to zero, so the hand centre follows the pointer directly.
    /// </summary>
    private Vector3 grabOffset;
    /// <summary>
    /// targetHandPosition is where the hand is heading. Update moves the hand transform toward it,
    /// and Wipe and OnDragUpdate measure their movement deltas from it for hand-skin direction and
    /// sound.
    /// </summary>
    private Vector3 targetHandPosition;
    
    [SerializeField] private Transform hand, handStartPosition;
    [SerializeField] private Collider2D handCollider;
    [SerializeField] private Transform boundaryCenter;
    [Space] [SerializeField] Transform[] lineBoundaries;
    /// <summary>
    /// The order of interactions matters: OnBeginDrag places index 0 above the hand, 1 to the
    /// right, 2 below and 3 to the left, and HitGesturePoint relies on that clockwise order for its
    /// neighbour arithmetic.
    /// </summary>
    [SerializeField, Tooltip("Top, Right, Bottom, Left")] Interaction[] interactions;
    /// <summary>
    /// lastHitIndex is the edge point scored most recently. A point equal to it is skipped, so
    /// resting on one edge scores only once. It starts at 0 as an int default.
    /// </summary>
    private int lastHitIndex;
    /// <summary>
    /// skinLastUpdated is the time up to which hand-skin updates are accounted for. UpdateHandSkin
    /// advances it in whole frames of skinUpdateFPS, so leftover time carries over to the next
    /// call.
    /// </summary>
    private float skinLastUpdated = 0f;
    [SerializeField] private SoundEffect sfxWipingLoop;
    [SerializeField] private TableWipeGestureIndicator m_gestureIndicatorUI;

    [Header("Hint UIs")]
    [SerializeField] private GameObject hintUIAdvancedContainer;
    [SerializeField] private SimpleCardUI hintUIAdvanced;
    [Space]
    [SerializeField] private GameObject hintUIBasicAndIntermediateContainer;
    [SerializeField] private UnityEngine.UI.Image hintUISuit;
    [SerializeField] private TMP_Text hintUICount;

    [Header("Feedback Labels")]
    [SerializeField] private GameObject signalCorrect;
    [SerializeField] private GameObject suitCorrect;
    [SerializeField] private GameObject suitIncorrect;
    [SerializeField] private GameObject countIncorrect;
    [SerializeField] private GameObject valueIncorrect;
    [SerializeField] private GameObject suitAndCountIncorrect;
    [SerializeField] private GameObject suitAndValueIncorrect;

    [Header("Input Instructions")]
    [SerializeField] private InputInstructionUI inputInstructionWipe;
    [SerializeField] private GameObject m_controllerHoldInstruction;
	[SerializeField] BoolVar m_controllerButtonHideVar;

    [Header("Debug")]
    [SerializeField] private bool m_preview;

    public override string TechniqueName => "Table Wiping";
    /// <summary>
    /// When set, the Run methods play a scripted demonstration (PreviewRoutine or
    /// AdvancedPreviewRoutine) instead of waiting for player input.
    /// </summary>
    public bool Preview { set => m_preview = value; }

    private GameplayInputActions m_inputActions;

    private bool hasDragged = false;
    private bool m_liftingSequence = false;

    private Skin m_bodySkin;
    private Skin m_armSkin;
    private Skin m_handSkin;

    private void Awake()
    {
        // The action wrapper is cached here because _OnEnable subscribes to its actions and relies
        // on it already being set.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }
    
    private void OnPosePerformed(InputAction.CallbackContext ctx)
    {
        // The axis value is rounded to a whole number, so 0.7 becomes 1 and -0.3 becomes 0.
        // LiftPosing only checks whether the result is positive, negative or zero.
        m_poseDirection = Mathf.RoundToInt(ctx.ReadValue<float>());
    }

    private bool m_controllerInputDevice;
    private void OnLiftPerformed(InputAction.CallbackContext ctx)
    {
        // LiftPosing consumes this flag. It clears the flag while no pose is selected, so a lift
        // press only counts once a pose has been chosen.
        m_hasLifted = true;
    }

    private void OnWipePerformed(InputAction.CallbackContext ctx)
    {
        // In gamepad mode m_movementVector holds the stick direction. OnDragUpdatePerformed writes
        // a screen position into the same field for mouse mode.
        m_movementVector = ctx.ReadValue<Vector2>();
    }

    private bool m_hasLifted;

    private int m_poseDirection;
    
    private bool m_hasHandStartedEntering;
    private bool m_hasHandFinishedEntering;

    private bool m_isWipingInput;
    
    private void OnActivePerformed(InputAction.CallbackContext ctx)
    {
        // Acts only once per press and not after EndTechnique has set m_ignoreInput, which stops
        // late presses from restarting or re-ending the technique.
        if (!m_activePress && !m_ignoreInput)
        {
            m_activePress = true;
            SetWipingActivity(ctx.ReadValueAsButton());
        }
    }

    private void OnActiveCancelled(InputAction.CallbackContext ctx)
    {
        // The release path does not check m_ignoreInput, so a release after the technique ended
        // still clears m_activePress for the next press.
        if (m_activePress)
        {
            m_activePress = false;
            SetWipingActivity(ctx.ReadValueAsButton());
        }
    }
    
    private bool m_hasBegunDragging;
    private bool m_hasFinishedDragging;

    private void OnDragUpdatePerformed(InputAction.CallbackContext ctx)
    {
        m_movementVector = ctx.ReadValue<Vector2>();
    }

    private void OnDragPerformed(InputAction.CallbackContext ctx)
    {
        // Drag.started works as a toggle. The first start begins a drag at the pointer position
        // read from DragUpdate; another start while a drag is already flagged ends it through
        // OnEndDrag.
        if (!m_dragStart && !m_ignoreInput)
        {
            m_dragStart = true;
            var inputPosition = m_inputActions.TableWiping.DragUpdate.ReadValue<Vector2>();
            OnBeginDrag(inputPosition);
        }
        else if(!m_ignoreInput)
        {
            OnEndDrag();
        }
        
    }

    private void OnDragCancelled(InputAction.CallbackContext ctx)
    {
        // m_dragStart is cleared before OnEndDrag, so the next Drag.started is treated as a fresh
        // begin.
        if (m_dragStart)
        {
            m_dragStart = false;
            OnEndDrag();
        }
    }

    /// <summary>
    /// Maps the wipe button onto the start and end of the technique. In hold mode, pressing starts
    /// the wiping animation, and releasing after the hand has finished entering ends the technique.
    /// In tap mode (controllerTapInteraction), the first press starts it and a later press after
    /// entering ends it. Presses in between only update m_isWipingInput, which
    /// OnBeginWipingComplete checks. In Advanced mode the button is ignored until the lift sequence
    /// is over.
    /// </summary>
    private void SetWipingActivity(bool active)
    {
        if (m_mode == TableWipingMode.Advanced && m_liftingSequence)
            return;
        
        m_isWipingInput = active;

        // Any press or release hides the hold instruction; EndBackEntering and LiftPosing may show
        // it again.
        m_controllerHoldInstruction.SetActive(false);
        if (!m_settings.controllerTapInteraction)
        {
            if (active && !m_hasHandStartedEntering)
            {
                BeginWiping();
            }
            else if (!active && m_hasHandFinishedEntering)
            {
                EndTechnique();
            }
        }
        else
        {
            if (active && !m_hasHandStartedEntering)
            {
                BeginWiping();
            }
            else if (active && m_hasHandFinishedEntering)
            {
                EndTechnique();
            }
        }
    }
    
    /// <summary>
    /// m_mode chooses the scoring rules and the exit path in EndTechnique, and whether
    /// SetWipingActivity is blocked during lifting.
    /// </summary>
    private TableWipingMode m_mode;

    #region preview
    #endregion
    
    /// <summary>
    /// D-pad flags are read each frame: all four by InteractionUpdate for wiping, and north and
    /// south by LiftPosing for stepping between poses.
    /// </summary>
    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;
    
    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;

    #region Mode Setup
    #region Unity Events
    protected override void _OnEnable()
    {
        // The device scheme is read only here, so switching devices during a run takes effect only
        // at the next enable.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        m_dragStart = false;
        m_activePress = false;
        m_activeWipe = false;
        
        m_ignoreInput = false;
        
        // Clears the feedback label left over from a previous run before a new one starts.
        HideLabels();

        m_inputActions.TableWipingAdvanced.Lift.performed += OnLiftPerformed;
        m_inputActions.TableWipingAdvanced.PosePassthrough.performed += OnPosePerformed;

        m_inputActions.TableWiping.Wipe.performed += OnWipePerformed;
        m_inputActions.TableWiping.Active.started += OnActivePerformed;
        m_inputActions.TableWiping.Active.canceled += OnActiveCancelled;
        
        m_inputActions.TableWiping.DragUpdate.performed += OnDragUpdatePerformed;
        m_inputActions.TableWiping.Drag.started += OnDragPerformed;
        m_inputActions.TableWiping.Drag.canceled += OnDragCancelled;
        
        m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
        m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
        m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
        m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
        
        m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
        m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
        m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
        m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;

        // The three action maps are registered with InputManager after the handlers are attached,
        // so the first callbacks reach subscribed methods.
        InputManager.Instance.RegisterActionMap(m_inputActions.TableWipingAdvanced.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.TableWiping.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // Clears the gestured value so that a pose left over from a previous Advanced run cannot
        // reach EndTechnique.
        m_settings.m_gesturedCardValue.value = CardValue.None;
        
        // Both prompt flags start as true. A real (non-preview) Run sets
        // preventRightButtonDisplayVar to false, and EndTechnique sets it back to true.
        preventRightButtonDisplayVar.value = true;
		m_controllerButtonHideVar.value = true;
	}
    
    protected override void _OnDisable()
    {
        InputManager.Instance.UnregisterMouseVisibility(this);
        
        // Stops the wiping loop and every coroutine, including InteractionUpdate, LiftPosing and
        // SfxController, so nothing keeps running on a disabled component.
        AudioManager.Sfx?.Stop(sfxWipingLoopVoiceID);
        
        // Stop any running coroutines
        StopAllCoroutines();

        // Stop suspicion
        suspicionSystem.StopTiming();

        // Just in case, deactivate all interactions to kill hover UIs on a re-run
        foreach (var interaction in interactions)
        {
            interaction.Deactivate();
        }
        
        // Hide UIs
        m_gestureIndicatorUI.gameObject.SetActive(false);
        
        
        // Every handler added in _OnEnable is removed here. Keep the two lists in step, because a
        // handler added twice is called twice on the next run.
        InputManager.Instance.UnregisterActionMap(m_inputActions.TableWipingAdvanced.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.TableWiping.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        
        m_inputActions.TableWipingAdvanced.Lift.performed -= OnLiftPerformed;
        m_inputActions.TableWipingAdvanced.PosePassthrough.performed -= OnPosePerformed;

        m_inputActions.TableWiping.Wipe.performed -= OnWipePerformed;
        m_inputActions.TableWiping.Active.started -= OnActivePerformed;
        m_inputActions.TableWiping.Active.canceled -= OnActiveCancelled;
        
        m_inputActions.TableWiping.DragUpdate.performed -= OnDragUpdatePerformed;
        m_inputActions.TableWiping.Drag.started -= OnDragPerformed;
        m_inputActions.TableWiping.Drag.canceled -= OnDragCancelled;
        
        m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
        m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
        m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
        m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
        
        m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
        m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
        m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
        m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
    }
    
    private void RunBasicHearts()
    {
        // Fixed test scenarios: Basic with hearts, Intermediate with three repeats of hearts, and
        // Advanced with the king of hearts. They are named by the InspectorButton attributes on
        // m_settings.
        RunBasic(Suit.Hearts);
    }
    
    private void RunIntermediate3xHearts()
    {
        RunIntermediate(Suit.Hearts, 3);
    }
    
    private void RunAdvancedHeartsKing()
    {
        RunAdvanced(Suit.Hearts, CardValue.King);
    }
    #endregion
    
    /// <summary>
    /// m_ignoreInput is set by EndTechnique and cleared by _OnEnable and the Basic and Intermediate
    /// Run methods. It blocks the start of a new press or drag, not releases.
    /// </summary>
    private bool m_ignoreInput;

    public void RunBasic(Suit _winningSuits)
    {
        m_mode = TableWipingMode.Basic;
        m_ignoreInput = false;

        if (m_preview)
        {
            RunPreview(false);
            return;
        }
        
        // A target count of -1 caps every suit score at one full gesture, and a count check never
        // matches it; Basic scores only the suit.
        RunWithoutValueSignalling(_winningSuits, -1);
    }

    public void RunIntermediate(Suit _winningSuits, int targetCount)
    {
        m_mode = TableWipingMode.Intermediate;
        m_ignoreInput = false;

        if (m_preview)
        {
            RunPreview(true);
            return;
        }

        // targetCount is later compared with the floor of the winning suit score, so with a target
        // of 3 the player must complete three full laps or three double crossings of the same
        // suit.
        RunWithoutValueSignalling(_winningSuits, targetCount);
    }

    /// <summary>
    /// Shared setup for Basic and Intermediate. It resets scores and UI, places the hand, builds
    /// the skins, then starts the enter animation, whose completion calls EndBackEntering.
    /// StopAllCoroutines must come before StartCoroutine(InteractionUpdate); otherwise loops from
    /// an earlier run, such as SfxController or PreviewRoutine, would keep running alongside the
    /// new one.
    /// </summary>
    private void RunWithoutValueSignalling(Suit _winningSuits, int targetCount)
    {
        // Enable the technique component
        enabled = true;
        m_ignoreInput = false;

        // Clear the result vars
        ResetGestureScores();

        // Reset wiping timer if hasn't been completed yet
        if (m_settings.wipeTimeVar.value < 5)
            m_settings.wipeTimeVar.value = 0f;

        // Save the suit that we intend to show...
        m_suitToSignal = _winningSuits;
        // ... and the target count
        m_targetCount = targetCount;
        // m_lastPosition is reset for the idle-movement checks in Wipe and OnDragUpdate.
        m_lastPosition = Vector2.zero;

        // Show the UI
        m_gestureIndicatorUI.DisplayMode = TableWipeGestureIndicator.Mode.Suit;
        // The count icon and the "x" label appear only when more than one repetition is asked for.
        // A target of 1 or -1 shows neither.
        m_gestureIndicatorUI.ShowCountIcon = m_targetCount > 1;
        m_gestureIndicatorUI.gameObject.SetActive(true);
        
        preventRightButtonDisplayVar.value = false;
        
        // Move the hand to the starting position.
        hand.position = handStartPosition.position;
        targetHandPosition = hand.position;
        // Disable the collider
        handCollider.enabled = false;
        // Basic and Intermediate do not use the front hand, so it stays hidden for the whole run.
        frontHandSkeletonAnimation.gameObject.SetActive(false);
        
        m_controllerHoldInstruction.SetActive(false);

		m_controllerButtonHideVar.value = true;

        // Load Hint UIs if mode is not advanced
        hintUIAdvancedContainer.SetActive(false);
        hintUIBasicAndIntermediateContainer.SetActive(true);

        hintUICount.gameObject.SetActive(m_targetCount > 1);
        // The text is set even when hidden; a target of 3 gives "x3".
        hintUICount.text = $"x{targetCount}";

        // The requested suit may combine several suits, since EndTechnique tests it with a bitwise
        // AND. The hint shows the single suit that GetSingleSuitFrom returns, and any value not
        // listed below keeps the previous sprite.
        switch (Cards.GetSingleSuitFrom(_winningSuits))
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

        // Reset flags
        m_hasBegunDragging = false;
        m_hasFinishedDragging = false;
        m_hasHandStartedEntering = false;
        m_hasHandFinishedEntering = false;

        // Load in skins
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", frontHandSkeletonAnimation.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", bodySkeletonAnimation.Skeleton);
        m_armSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", handSkeletonAnimation.Skeleton);
        handSkeletonAnimation.Skeleton.SetSkin(new Skin("displaySkin"));
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(m_armSkin);
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(handSkeletonAnimation.Skeleton.Data.FindSkin("0"));
        bodySkeletonAnimation.Skeleton.SetSkin(m_bodySkin);
        frontHandSkeletonAnimation.Skeleton.SetSkin(m_handSkin);

        // Set the skeleton slots to setup pose
        handSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        bodySkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        frontHandSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        
        // Apply the first frame, so the pose appears while we wait for the other skins to load
        handAnimState.Apply(handSkeletonAnimation.Skeleton);
        bodyAnimState.Apply(bodySkeletonAnimation.Skeleton);
        frontHandAnimState.Apply(frontHandSkeletonAnimation.Skeleton);

        // Start animations
        handAnimState.SetAnimation(0, m_settings.enterAnim, false).Complete += EndBackEntering;
        bodyAnimState.SetAnimation(0, m_settings.bodyEnterAnim, false);
        bodyAnimState.AddAnimation(0, m_settings.bodyIdleAnim, true, 0f);

        // Tick the skeletons forward (so they appear in the correct state when pre-empting
        bodySkeletonAnimation.Update(0);
        handSkeletonAnimation.Update(0);

        // Set the timeScale to 1
        bodySkeletonAnimation.timeScale = 1f;
        // Restores normal playback, since RunAdvanced freezes the wiping hand with a time scale of
        // 0.
        handSkeletonAnimation.timeScale = 1f;

        // Stop any running coroutines
        StopAllCoroutines();

        // Start Interaction update
        StartCoroutine(InteractionUpdate());
    }

    /// <summary>
    /// Advanced mode brings in the front hand first. Its enter completion calls EndFrontEntering,
    /// which starts LiftPosing. Wiping input stays blocked through m_liftingSequence until a lift
    /// has been committed.
    /// </summary>
    public void RunAdvanced(Suit _winningSuits, CardValue _winningCardValue)
    {
        if (m_preview)
        {
            RunAdvancedPreview();
            return;
        }
        
        m_mode = TableWipingMode.Advanced;

        // Enable the technique component
        enabled = true;
        
        // Reset the wiping time variable if it's bellow the specified amount for a reset-wipe to have happened
        if (m_settings.wipeTimeVar.value < 5)
            m_settings.wipeTimeVar.value = 0f;

        // -1 keeps each suit score capped at 1; Advanced scores the suit and the card value, not a
        // count.
        m_targetCount = -1;
        
        // m_liftingSequence blocks SetWipingActivity, OnBeginDrag, Wipe, OnDragUpdate, OnEndDrag
        // and the InteractionUpdate loop until LiftPosing clears it.
        m_liftingSequence = true;
        m_hasLifted = false;
        m_liftPose = -1;
        
        m_controllerHoldInstruction.SetActive(false);

		m_controllerButtonHideVar.value = true;

		// Load in Hint UI
		hintUIBasicAndIntermediateContainer.SetActive(false);
        hintUIAdvancedContainer.SetActive(true);

        var markedSuit = Cards.GetSingleSuitFrom(_winningSuits);
        // The hint card shows the requested value together with the single suit chosen from the
        // requested suits.
        hintUIAdvanced.ShowHint(new CardConstraint(_winningCardValue, markedSuit));

        m_lastPosition = Vector2.zero;

        // Reset flags
        m_hasBegunDragging = false;
        m_hasFinishedDragging = false;
        m_hasHandStartedEntering = false;
        m_hasHandFinishedEntering = false;

        // Save the suit and card value signals
        m_suitToSignal = _winningSuits;
        m_cardValueToSignal = _winningCardValue;
        
        m_gestureIndicatorUI.ShowCountIcon = false;
        // The indicator shows Value during the lift stage; LiftPosing switches it to SuitAndValue
        // once the lift is committed.
        m_gestureIndicatorUI.DisplayMode = TableWipeGestureIndicator.Mode.Value;
        m_gestureIndicatorUI.gameObject.SetActive(true);
        
        preventRightButtonDisplayVar.value = false;

        // Move the hand to the starting position.
        hand.position = handStartPosition.position;
        targetHandPosition = hand.position;

        // Load in skins
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", frontHandSkeletonAnimation.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", bodySkeletonAnimation.Skeleton);
        m_armSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", handSkeletonAnimation.Skeleton);
        handSkeletonAnimation.Skeleton.SetSkin(new Skin("displaySkin"));
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(m_armSkin);
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(handSkeletonAnimation.Skeleton.Data.FindSkin("0"));
        bodySkeletonAnimation.Skeleton.SetSkin(m_bodySkin);
        frontHandSkeletonAnimation.Skeleton.SetSkin(m_handSkin);

        // Set the skeleton slots to setup pose
        handSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        bodySkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        frontHandSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        
        // Apply the first frame, so the pose appears while we wait for the other skins to load
        handAnimState.Apply(handSkeletonAnimation.Skeleton);
        bodyAnimState.Apply(bodySkeletonAnimation.Skeleton);
        frontHandAnimState.Apply(frontHandSkeletonAnimation.Skeleton);

        // Start animations
        frontHandSkeletonAnimation.gameObject.SetActive(true);
        frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterAnim, false).Complete += EndFrontEntering;
        bodyAnimState.SetAnimation(0, m_settings.bodyEnterAnim, false);
        bodyAnimState.AddAnimation(0, m_settings.bodyIdleAnim, true, 0f);
        handAnimState.SetAnimation(0, m_settings.enterAnim, false);

        // Tick the skeletons forward (so they appear in the correct state when pre-empting
        bodySkeletonAnimation.Update(0);
        handSkeletonAnimation.Update(0);
        frontHandSkeletonAnimation.Update(0);

        // Set the timeScale to 1
        bodySkeletonAnimation.timeScale = 1f;
        // The wiping hand is frozen on its enter animation (time scale 0) until LiftPosing plays a
        // lift animation and sets its time scale to 1.
        handSkeletonAnimation.timeScale = 0f;
        frontHandSkeletonAnimation.timeScale = 1f;

        ResetGestureScores();
        // Stop any running coroutines
        StopAllCoroutines();

        // Start Interaction update
        StartCoroutine(InteractionUpdate());
    }
    #endregion

    /// <summary>
    /// Demonstration setup for Basic and Intermediate. It takes no input and scores nothing, and
    /// only publishes previewGestureScore for the indicator.
    /// </summary>
    void RunPreview(bool displayCount)
    {
        m_gestureIndicatorUI.DisplayMode = TableWipeGestureIndicator.Mode.Suit;
        m_gestureIndicatorUI.ShowCountIcon = displayCount;
        m_gestureIndicatorUI.gameObject.SetActive(true);
        
        // Prompts stay hidden during the preview, unlike a real run.
        preventRightButtonDisplayVar.value = true;
		m_controllerButtonHideVar.value = true;

		frontHandSkeletonAnimation.gameObject.SetActive(false);
        handSkeletonAnimation.Initialize(false);
        bodySkeletonAnimation.Initialize(false);

        // Load skins and animations
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", frontHandSkeletonAnimation.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", bodySkeletonAnimation.Skeleton);
        m_armSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", handSkeletonAnimation.Skeleton);
        handSkeletonAnimation.Skeleton.SetSkin(new Skin("displaySkin"));
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(m_armSkin);
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(handSkeletonAnimation.Skeleton.Data.FindSkin("0"));
        bodySkeletonAnimation.Skeleton.SetSkin(m_bodySkin);
        frontHandSkeletonAnimation.Skeleton.SetSkin(m_handSkin);
        handSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        bodySkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        frontHandSkeletonAnimation.Skeleton.SetSlotsToSetupPose();

        // Tick the skeletons forward (so they appear in the correct state when pre-empting)
        handAnimState.Apply(handSkeletonAnimation.Skeleton);
        bodyAnimState.Apply(bodySkeletonAnimation.Skeleton);
        frontHandAnimState.Apply(frontHandSkeletonAnimation.Skeleton);

        // Set the timeScale to 1
        handSkeletonAnimation.timeScale = 1f;
        bodySkeletonAnimation.timeScale = 1f;
        frontHandSkeletonAnimation.timeScale = 1f;
        
        hand.position = handStartPosition.position;

        StopAllCoroutines();
        StartCoroutine(PreviewRoutine());
    }

    /// <summary>
    /// Plays enter, then start-wipe, then loops the wiping animation while the target moves along a
    /// fixed path. The loop has no exit and ends only when StopAllCoroutines runs.
    /// </summary>
    IEnumerator PreviewRoutine()
    {
        TrackEntry track = handAnimState.SetAnimation(0, m_settings.enterAnim, false); // enter
        bodyAnimState.SetAnimation(0, m_settings.bodyEnterAnim, false);
        yield return new WaitForSpineAnimationComplete(track);

        track = handAnimState.SetAnimation(0, m_settings.startWipeAnim, false); // start wiping
        yield return new WaitForSpineAnimationComplete(track);

        handAnimState.SetAnimation(0, m_settings.wipeAnim, true); // wipe
        bodyAnimState.SetAnimation(0, m_settings.bodyIdleAnim, true); // update body

        float startTime = Time.time;
        skinLastUpdated = startTime;
        while (true)
        {
            float totalTime = Time.time - startTime;
            // The target follows cosine on x and sine on y, scaled by previewRange. With both
            // coefficients equal to π, it traces a circle of radius previewRange every 2 seconds;
            // unequal coefficients trace a Lissajous figure.
            targetHandPosition = handStartPosition.position + m_settings.previewRange * (Vector3.right * Mathf.Cos(m_settings.previewHorCoeff * totalTime) + Vector3.up * Mathf.Sin(m_settings.previewVerCoeff * totalTime));
            
            
            var max = Mathf.Max(m_settings.previewHorCoeff, m_settings.previewVerCoeff);
            // With coefficient π at t = 3 s: π·3/(2π) = 1.5, 1.5 % 5 = 1.5, snapped to 1.5. At t =
            // 11 s: 5.5 % 5 = 0.5.
            m_settings.previewGestureScore.value = Util.Snap(max * totalTime / (Mathf.PI * 2f) % 5f, 0.25f); // Need to divide by 2pi for units to be radians per second - 5f to ensure it wraps around to 1x spades
            
            var _curHandPosition = hand.position;
            // Only the damped step toward the target is applied; the same step sets the hand
            // skin's direction.
            var snappedHandDelta = (Vector2)(Util.DampenTo(_curHandPosition, targetHandPosition, m_settings.handSmoothingRate) - _curHandPosition);
            _curHandPosition += new Vector3(snappedHandDelta.x, snappedHandDelta.y);
            hand.position = _curHandPosition;

            UpdateHandSkin(snappedHandDelta);
            
            yield return null;
        }
    }

    /// <summary>
    /// Advanced demonstration: only the body and front-hand skins are set, and the wiping hand is
    /// frozen on its enter animation (time scale 0) while the front hand cycles through poses.
    /// </summary>
    private void RunAdvancedPreview()
    {
        m_gestureIndicatorUI.DisplayMode = TableWipeGestureIndicator.Mode.Value;
        m_gestureIndicatorUI.ShowCountIcon = false;
        m_gestureIndicatorUI.gameObject.SetActive(true);
        
		m_controllerButtonHideVar.value = true;
        preventRightButtonDisplayVar.value = true;
        
        frontHandSkeletonAnimation.gameObject.SetActive(true);
        
        frontHandSkeletonAnimation.Initialize(false);
        handSkeletonAnimation.Initialize(false);
        bodySkeletonAnimation.Initialize(false);

        // Load skins and animations
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", frontHandSkeletonAnimation.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", bodySkeletonAnimation.Skeleton);
        m_armSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", handSkeletonAnimation.Skeleton);
        
        bodySkeletonAnimation.Skeleton.SetSkin(m_bodySkin);
        frontHandSkeletonAnimation.Skeleton.SetSkin(m_handSkin);
        
        bodySkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        frontHandSkeletonAnimation.Skeleton.SetSlotsToSetupPose();

        // Tick the skeletons forward (so they appear in the correct state when pre-empting)
        bodyAnimState.Apply(bodySkeletonAnimation.Skeleton);
        frontHandAnimState.Apply(frontHandSkeletonAnimation.Skeleton);

        // Set the timeScale to 1
        bodySkeletonAnimation.timeScale = 1f;
        frontHandSkeletonAnimation.timeScale = 1f;

        handAnimState.SetAnimation(0, m_settings.enterAnim, false);
        handSkeletonAnimation.timeScale = 0f;

        StopAllCoroutines();
        StartCoroutine(AdvancedPreviewRoutine());
    }

    private IEnumerator AdvancedPreviewRoutine()
    {
        // Starting at -1 publishes None until the front hand reaches its first pose.
        m_liftPose = -1;
        TrackEntry track = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterAnim, false);
        bodyAnimState.SetAnimation(0, m_settings.bodyEnterAnim, false);
        bodyAnimState.AddAnimation(0, m_settings.bodyIdleAnim, true, 0f);
        yield return new WaitForSpineAnimationComplete(track);

        track = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
        yield return new WaitForSpineAnimationComplete(track);

        m_liftPose = 0;
        var pause = new WaitForSeconds(0.5f);
        yield return pause;

        int steps = 0;
        while (true)
        {
            // steps / 3 alternates even and odd every three steps, giving clip indices 0,1,2
            // forward and then 2,1,0 backward, repeating.
            bool increasing = Util.IsEven(steps / 3);
            
            int index = (increasing ? (steps % 3) : 2 - (steps % 3));
            
            var t = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[index], false);
            if (increasing)
            {
                yield return new WaitForSpineAnimationComplete(t);
            }
            else
            {
                // Backward steps play the same transition clip in reverse. The clip is frozen at
                // its end and its track time is lowered by deltaTime each frame until it reaches
                // 0.
                t.TrackTime = t.AnimationEnd;
                t.TimeScale = 0;
                while (t.TrackTime > 0f)
                {
                    t.TrackTime = Mathf.Max(t.TrackTime - Time.deltaTime, 0f);
                    yield return null;
                }
            }

            // Across one cycle the pose goes 0→1→2→3→2→1→0, and each assignment publishes Ace,
            // King, Queen, Jack and back through the property.
            m_liftPose = increasing ? (m_liftPose + 1) : (m_liftPose - 1);

            yield return pause;
            steps++;
        }
    }

    #region Animation Events
    #region Startup
    /// <summary>
    /// Both animations are queued with AddAnimation, so the start-wipe clip follows whatever the
    /// hand is still playing, such as the enter animation, and the wiping loop follows it.
    /// </summary>
    private void BeginWiping()
    {
        m_hasHandStartedEntering = true;
        TrackEntry track = handAnimState.AddAnimation(0, m_settings.startWipeAnim, false, 0f);
        handAnimState.AddAnimation(0, m_settings.wipeAnim, true, 0f);
        track.Complete += OnBeginWipingComplete;
    }

    private void OnBeginWipingComplete(TrackEntry trackEntry)
    {
        // The handler is removed first so that a reused track entry cannot call it twice.
        trackEntry.Complete -= OnBeginWipingComplete;

        // If we are holding a controller and we've finished wiping after specifically not holding it down, resolve the technique as having been unsuccessful
        if (m_controllerInputDevice && !m_isWipingInput && !m_settings.controllerTapInteraction)
        {
            EndTechnique();
            return;
        }

        // From here Wipe and the gamepad branch of InteractionUpdate accept input, and a release
        // or second tap can end the technique.
        m_hasHandFinishedEntering = true;

        // Set up variables for body sway here
        skinLastUpdated = Time.time; // Forces a sway prediction prior to frame 1

        // Start SFx
        StartCoroutine(SfxController());

        // Enable the hand-collider for touch gestures
        handCollider.enabled = true;
    }

    private void EndBackEntering(TrackEntry track)
    {
        track.Complete -= EndBackEntering;

        // On gamepad, the hold instruction asks for the press that SetWipingActivity turns into
        // BeginWiping.
        if (m_controllerInputDevice)
        {
            m_controllerHoldInstruction.SetActive(true);
        }
        
        suspicionSystem.StartTiming();
        // The collider must be enabled for OnBeginDrag's overlap test to pass, so a pointer drag
        // can only start after this.
        handCollider.enabled = true;
    }
    #endregion
    #region Exit
    /// <summary>
    /// Ends an attempt: blocks input, hides prompts, stops sound, coroutines and suspicion timing,
    /// then scores. Because StopAllCoroutines runs here, the exit coroutine must be started after
    /// it, as FinishAdvanced is.
    /// </summary>
    private void EndTechnique()
    {
        m_ignoreInput = true;

        m_controllerHoldInstruction.SetActive(false);
        preventRightButtonDisplayVar.value = true;
		m_controllerButtonHideVar.value = true;

		InputManager.Instance.UnregisterMouseVisibility(this);

        AudioManager.Sfx?.Stop(sfxWipingLoopVoiceID);
        StopAllCoroutines();
        suspicionSystem.StopTiming();

        // The first suit whose score reached 1, checked in Hearts, Spades, Diamonds, Clubs order,
        // wins. Scores of [1.0, 0, 0, 0] give Hearts; [0.75, 0, 0, 0] gives None with a count of
        // 0.
        var highestScore = -1;
        for(int i = 0; i < 4; i++)
            if (m_settings.suitScores[i].value >= 1f)
            {
                highestScore = i;
                break;
            }
        switch (highestScore)
        {
            case 0:
                m_settings.suit.value = Suit.Hearts;
                break;
            case 1:
                m_settings.suit.value = Suit.Spades;
                break;
            case 2:
                m_settings.suit.value = Suit.Diamonds;
                break;
            case 3:
                m_settings.suit.value = Suit.Clubs;
                break;
            default:
                m_settings.suit.value = Suit.None;
                break;
        }
        // Count is the floored winning score; an Intermediate Hearts score of 2.75 gives 2.
        m_settings.count.value = m_settings.suit.value == Suit.None ? 0 : Mathf.FloorToInt(m_settings.suitScores[highestScore].value);

        m_settings.cardValue.value = m_settings.m_gesturedCardValue.value;

        // The requested suit may combine several suits, and any overlap with the signalled suit
        // counts as correct. None never overlaps a requested suit.
        bool correctSuit = (m_settings.suit.value & m_suitToSignal) > 0;
        // The count must match the target exactly. Basic and Advanced use -1, which never matches,
        // but only Intermediate reads correctCount.
        bool correctCount = highestScore >= 0 && m_settings.count.value == m_targetCount;
        // Outside Advanced the value always passes. In Advanced, every bit of the gestured value
        // must also be set in the requested value.
        bool correctValue = m_mode != TableWipingMode.Advanced ||
            (m_cardValueToSignal & m_settings.cardValue.value) == m_settings.cardValue.value;

        // Hide the gesture indicator UI
        m_gestureIndicatorUI.gameObject.SetActive(false);

        GameObject feedbackUI = null;
        switch (m_mode)
        {
            case TableWipingMode.Basic:
                m_settings.tableWipeResult.value = correctSuit;
                feedbackUI = correctSuit ? suitCorrect : suitIncorrect;
                if (failedTechniqueVar != null && !failedTechniqueVar.value && !correctSuit)
                    failedTechniqueVar.value = true;
                break;
            case TableWipingMode.Intermediate:
                m_settings.tableWipeResult.value = correctSuit && correctCount;
                // When both checks fail, the combined label is shown; otherwise the label names
                // the single failed part, or signalCorrect when both pass.
                feedbackUI = !correctSuit && !correctCount ? suitAndCountIncorrect :
                    !correctSuit ? suitIncorrect :
                    !correctCount ? countIncorrect : signalCorrect;
                if (failedTechniqueVar != null && !failedTechniqueVar.value)
                    if (!correctCount || !correctSuit)
                        m_settings.failedTechniqueIntermediate.value = true;
                break;
            case TableWipingMode.Advanced:
                m_settings.tableWipeResult.value = correctSuit && correctValue;
                feedbackUI = !correctSuit && !correctValue ? suitAndValueIncorrect :
                    !correctSuit ? suitIncorrect :
                    !correctValue ? valueIncorrect : signalCorrect;
                // Advanced records a failure only for a wrong value, not for a wrong suit.
                if (failedTechniqueVar != null && !failedTechniqueVar.value && !correctValue)
                    m_settings.failedTechniqueAdvanced.value = true;
                break;
        }
        feedbackUI.Ref()?.SetActive(true);

        // Advanced mode exits through the FinishAdvanced coroutine. The other modes play the exit
        // animations, and EndExiting disables the component when the hand's exit completes.
        if (m_mode == TableWipingMode.Advanced)
        {
            // Wait a few frames before removing the pose
            StartCoroutine(FinishAdvanced());
            return;
        }

        bodyAnimState.SetAnimation(0, m_settings.bodyExitAnim, false);
        var track = handAnimState.SetAnimation(0, m_settings.exitAnim, false);
        track.Complete += EndExiting;
    }
    #endregion

    #endregion

    #region Routines
    private void EndFrontEntering(TrackEntry trackEntry)
    {
        // The handler is removed before suspicion timing starts and the lift stage begins.
        trackEntry.Complete -= EndFrontEntering;
        suspicionSystem.StartTiming();
        StartCoroutine(LiftPosing());
    }

    /// <summary>
    /// Runs the lift stage frame by frame until a lift is committed, then ends with yield break. A
    /// pointer selects a pose by dragging the pose interaction downward, with the front-hand clip
    /// scrubbed to match. A gamepad steps between poses with the stick or D-pad, and each step
    /// plays a transition clip.
    /// </summary>
    private IEnumerator LiftPosing()
    {
        m_settings.isLiftPosing.value = true;

        // Switch off the interactions for all gestures
        foreach (var interaction in interactions)
        {
            interaction.Deactivate();
        }
        
        // Lift pose interaction
        if (!m_controllerInputDevice)
        {
            // The pose interaction is deactivated before activation so that each lift stage starts
            // from a fresh scroll state.
            poseInteraction.Deactivate();
            poseInteraction.ActivateScrolled(0, m_settings.m_interactionSwipeAmount + 1, 0, -(m_settings.m_interactionSwipeAmount + 1), true, false);
        }
        
        TrackEntry animationTrack = null;
        WaitForSpineAnimationComplete waitAnimationTrack;

        float yMove = 0;
        bool change = false;
        bool changeUp = false;
        bool animationChange = false;
        bool animationChangeUp = false;
        int liftIndex = -1;
        int lastLiftIndex = -1;
        int animationIndex = -1;
        int animationLastIndex = -1;
        m_liftPose = liftIndex;

        var controllerReset = true;
        var controllerTimer = 0f;
        
        // Five pose bands span the swipe amount; a swipe amount of 5 gives a step of 1 unit per
        // band.
        float mouseInteractionStep = m_settings.m_interactionSwipeAmount/5f;

        if (!m_controllerInputDevice)
        {
            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
        }

        var controllerPressed = false;
        var joystickControllerPressed = false;
        
        while (true)
        {
            // Update the state based on the keypress..
            if (!m_controllerInputDevice)
            {
                // Dragging down makes yMove more negative, which selects higher pose indices.
                yMove = poseInteraction.y;
            }
            // A lift pressed before any pose is chosen is discarded.
            if (m_controllerInputDevice && m_hasLifted && liftIndex < 0)
            {
                m_hasLifted = false;
            }

            // Returning the stick to neutral re-arms an immediate step. Holding it counts time and
            // allows a repeat step every m_controllerResetTime; with 0.3, holding down from pose 0
            // steps once at once and again after 0.3 s.
            if (m_controllerInputDevice && m_poseDirection == 0 && !controllerReset)
            {
                controllerReset = true;
                controllerTimer = 0;
            }
            else if (m_controllerInputDevice && m_poseDirection != 0 && !controllerReset)
            {
                controllerTimer += Time.deltaTime;
            }

            if (liftIndex >= 0)
            {
                // A pointer commits only after a release that followed a press. A gamepad commits
                // with the lift action. Both need a selected pose (index 0 or higher).
                if ((m_controllerInputDevice && m_hasLifted) ||
                    (!m_controllerInputDevice && poseInteraction.hasReleasedAfterHavingBeenPressed && poseInteraction.hasPressed))
                {
                    // Swap to second section when holding
                    if (!m_controllerInputDevice)
                    {
                        poseInteraction.Deactivate();
                    }
                    else
                    {
						m_controllerButtonHideVar.value = true;
                    }
                    handCollider.enabled = true;

                    // The lift clip for the chosen pose plays and the frozen wiping hand is
                    // released. After the clip finishes, the lift flags are cleared, which
                    // unblocks wiping input, and the UI moves to the second section.
                    animationTrack = frontHandAnimState.SetAnimation(0, m_settings.liftAnimations[liftIndex], false);
                    handSkeletonAnimation.timeScale = 1f;

                    waitAnimationTrack = new WaitForSpineAnimationComplete(animationTrack);
                    yield return waitAnimationTrack;

                    m_settings.isLiftPosing.value = false;
                    m_liftingSequence = false;
                    FirstSection.Ref()?.SetActive(false);
                    SecondSection.Ref()?.SetActive(true);
                    m_gestureIndicatorUI.DisplayMode = TableWipeGestureIndicator.Mode.SuitAndValue;
                    
                    if (m_controllerInputDevice)
                    {
                        m_controllerHoldInstruction.SetActive(true);
                    }

                    yield break;
                }
            }

            if (controllerPressed && !m_dpadNorthButtonPress && !m_dpadSouthButtonPress)
            {
                controllerPressed = false;
            }

            if (joystickControllerPressed && m_poseDirection == 0)
            {
                joystickControllerPressed = false;
            }

            // Up moves toward pose 0 and down toward pose 3. At either end the frame is skipped
            // with continue, so the gamepad cannot return to -1 once a pose is chosen.
            if ((m_controllerInputDevice && (m_poseDirection > 0) && !joystickControllerPressed) || (m_controllerInputDevice && m_dpadNorthButtonPress && !controllerPressed))
            {
                if (liftIndex <= 0)
                {
                    yield return null;
                    continue;
                }

                if (controllerReset || controllerTimer >= m_settings.m_controllerResetTime)
                {
                    controllerTimer = 0;
                    controllerReset = false;
                    liftIndex -= 1;
                    change = true;
                    changeUp = true;
                }
			} 
            else if ((m_controllerInputDevice && (m_poseDirection < 0) && !joystickControllerPressed) || (m_controllerInputDevice && m_dpadSouthButtonPress && !controllerPressed))
            {
                if (liftIndex >= 3)
                {
                    yield return null;
                    continue;
                }
                
                if (controllerReset || controllerTimer >= m_settings.m_controllerResetTime)
                {
                    controllerTimer = 0;
                    controllerReset = false;
                    change = true;
                    changeUp = false;
                    liftIndex += 1;
                }

            } else if(!m_controllerInputDevice && poseInteraction.isActive)
            {
                // Pose bands are offset by half a step. With a step of 1: yMove -0.3 gives -1,
                // -1.2 gives 0, and -2.7 gives 2. Each band applies only if it differs from the
                // last pose and no change is pending.
                if (yMove > -mouseInteractionStep * 0.5f && lastLiftIndex != -1 && !change)
                {
                    liftIndex = -1;
                    change = true;
                    changeUp = true;
                }
                else if (yMove <= -mouseInteractionStep * 0.5f && yMove > -(mouseInteractionStep * 1.5f) && lastLiftIndex != 0 && !change)
                {
                    liftIndex = 0;
                    change = true;
                }
                else if (yMove <= -(mouseInteractionStep * 1.5f) && yMove > -(mouseInteractionStep * 2.5f) && lastLiftIndex != 1 && !change)
                {
                    liftIndex = 1;
                    change = true;
                }
                else if (yMove <= -(mouseInteractionStep * 2.5f) && yMove > -(mouseInteractionStep * 3.5f) && lastLiftIndex != 2 && !change)
                {
                    liftIndex = 2;
                    change = true;
                } 
                else if (yMove <= -(mouseInteractionStep * 3.5f) && lastLiftIndex != 3 && !change)
                {
                    liftIndex = 3;
                    change = true;
                }

                // Clip bands use whole steps. With a step of 1, yMove -1.2 selects clip 0 (pose 0
                // to pose 1). The pose value therefore switches at the midpoint of the transition
                // clip (-1.5), not at its start.
                if (yMove > -mouseInteractionStep && lastLiftIndex != -1 && !animationChange)
                {
                    animationIndex = -1;
                    animationChange = true;
                    animationChangeUp = true;
                }
                else if (yMove <= -mouseInteractionStep && yMove > -(mouseInteractionStep * 2f) && animationIndex != 0 && !animationChange)
                {
                    animationIndex = 0;
                    animationChange = true;
                    animationChangeUp = (animationLastIndex > animationIndex);
                }
                else if (yMove <= -(mouseInteractionStep * 2f) && yMove > -(mouseInteractionStep * 3f) && animationIndex != 1 && !animationChange)
                {
                    animationIndex = 1;
                    animationChange = true;
                    animationChangeUp = (animationLastIndex > animationIndex);
                }
                else if (yMove <= -(mouseInteractionStep * 3f) && yMove > -(mouseInteractionStep * 4f) && animationIndex != 2 && !animationChange)
                {
                    animationIndex = 2;
                    animationChange = true;
                    animationChangeUp = (animationLastIndex > animationIndex);
                }
                else if (yMove <= -(mouseInteractionStep * 4f) && animationIndex != 3 && !animationChange)
                {
                    animationIndex = 3;
                    animationChange = true;
                    animationChangeUp = (animationLastIndex > animationIndex);
                }
            }

            if (!m_controllerInputDevice)
            {
                // A release with no pose selected resets the pose interaction so that the next
                // drag starts from zero.
                if (poseInteraction.hasReleased && liftIndex < 0)
                {
                    poseInteraction.Deactivate();
                    poseInteraction.ActivateScrolled(0, m_settings.m_interactionSwipeAmount + 1, 0, -(m_settings.m_interactionSwipeAmount + 1), true, false);
                }
            }

            // Set the asset state to show the card value/card suit
            if ((m_controllerInputDevice && change) || (!m_controllerInputDevice && animationChange))
            {
                if (m_controllerInputDevice)
                {
                    // Moving up plays the clip into the old pose in reverse. From pose 2 to pose
                    // 1, poseChangeAnimations[1] (pose 1 to pose 2) runs from its end back to 0,
                    // one deltaTime per frame.
                    if (changeUp)
                    {
                        // Update with animations
                        if (liftIndex >= 0)
                        {
                            // Set animation to be the next one
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[liftIndex], false);
                            // Pause the animation at track time at end
                            animationTrack.TrackTime = animationTrack.AnimationEnd;
                            animationTrack.TimeScale = 0f;

                            while (animationTrack.TrackTime > 0f)
                            {
                                animationTrack.TrackTime = Mathf.Max(animationTrack.TrackTime - Time.deltaTime, 0f);
                                yield return null;
                            }
                        }
                        else
                        {
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
                            // Pause the animation at track time at end
                            animationTrack.TrackTime = animationTrack.AnimationEnd;
                            animationTrack.TimeScale = 0f;

                            while (animationTrack.TrackTime > 0f)
                            {
                                animationTrack.TrackTime = Mathf.Max(animationTrack.TrackTime - Time.deltaTime, 0f);
                                yield return null;
                            }
                        }
                    }
                    else
                    {
                        // Moving down plays the clip into the new pose forward: pose 0 uses the
                        // enter-to-pose clip and pose n uses poseChangeAnimations[n-1]. The
                        // coroutine waits for the clip to finish before reading more input.
                        TrackEntry trackEntry = null;
                        switch (liftIndex)
                        {
                            case 0:
                                trackEntry = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
                                trackEntry.TimeScale = 1f;
                                break;
                            case 1:
                                trackEntry = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[liftIndex - 1], false);
                                trackEntry.TimeScale = 1f;
                                break;
                            case 2:
                                trackEntry = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[liftIndex - 1], false);
                                trackEntry.TimeScale = 1f;
                                break;
                            case 3:
                                trackEntry = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[liftIndex - 1], false);
                                trackEntry.TimeScale = 1f;
                                break;
                        }

                        if (m_controllerInputDevice)
                        {
                            yield return new WaitForSpineAnimationComplete(trackEntry);
                        }
                    }
                }


                if (!m_controllerInputDevice)
                {
                    // For a pointer, a new clip is chosen for the new clip band. Moving down to
                    // index 3, or up to index 2 or 3, keeps the current clip.
                    if (!animationChangeUp)
                    {
                        if (animationIndex < 0)
                        {
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
                        }
                        else if (animationIndex <= 2)
                        {
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[animationIndex], false);
                        }
                    }
                    else
                    {
                        if (animationIndex < 0)
                        {
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.frontHandEnterToPoseAnim, false);
                        }
                        else if (animationIndex < 2)
                        {
                            animationTrack = frontHandAnimState.SetAnimation(0, m_settings.poseChangeAnimations[Mathf.Clamp(animationIndex, 0, 3)], false);
                        }
                    }
                }
                
                // Records both indices and publishes the pose through the property, which updates
                // the gestured card value.
                animationLastIndex = animationIndex;
                lastLiftIndex = liftIndex;
                m_liftPose = liftIndex;

                if (m_controllerInputDevice)
                {
                    // After each gamepad step the hide flag is cleared.
                    m_controllerButtonHideVar.value = false;
                }

                if (!m_controllerInputDevice)
                {
                    // The pointer clip is frozen because its track time is set directly from yMove
                    // further down.
                    animationTrack.TimeScale = 0f;
                }
                change = false;
                animationChange = false;
            }

            // Apply any remaining pose change
            if (!m_controllerInputDevice && change)
            {
                lastLiftIndex = liftIndex;
                m_liftPose = liftIndex;
                change = false;
            }

            // Update animations
            if (!m_controllerInputDevice)
            {
                // Update animations - ensure track time is within the range
                animationTrack.TrackTime = (animationTrack.AnimationEnd * Mathf.Clamp01(Mathf.Abs(yMove) - (Mathf.Clamp(animationIndex, 0, 2) + (animationIndex == -1 ? 0 : 1))));    
            }

            yield return null;
        }
    }
    #endregion

    #region TableWipeResult variable

    /// <summary>
    /// Clears the suit and the four scores (Hearts, Spades, Diamonds, Clubs in EndTechnique's
    /// order). Count and card value are left as they are.
    /// </summary>
    void ResetGestureScores()
    {
        m_settings.suit.value = Suit.None;
        
        for (int i = 0; i < 4; i++)
        {
            m_settings.suitScores[i].value = 0;
        }
    }
    #endregion
    
    #region Input Handling
    
    // Only to be used when not lock-spinning, so all bools are 'active' whereas lock-spinning a more passive approach is needed
    private bool m_dragStart, m_activePress, m_activeWipe;
    /// <summary>
    /// A pointer drag starts only away from UI, once per run, after lifting, and only when the
    /// press lands on the hand collider. It then places the four edge points around the hand at
    /// _interactionSpacing and activates them for overlap tests.
    /// </summary>
    private void OnBeginDrag(Vector2 inputPosition)
    {
        // If the user is dragging on a UI object, don't let them wipe the table yet
        if (EventSystem.current.IsPointerOverGameObject())
            return;
        // Prevent restarts
        if (m_hasBegunDragging)
            return;
        // Wait for lifting to finish
        if (m_liftingSequence) return;
        
        Vector3 startCoord = Camera.main.ScreenToWorldPoint(inputPosition);
        if (!handCollider.OverlapPoint(startCoord)) return;

        // Only set to true once there's been an initial click on the hand
        BeginWiping();
        
        m_hasBegunDragging = true;
        // The mouse pointer's visibility is registered for this component; OnEndDrag, EndTechnique
        // and _OnDisable unregister it.
        InputManager.Instance.RegisterMouseVisibility(this, false);
            
        ResetGestureScores();
        // The hand collider is turned off while wiping; it is needed only for the initial press
        // test.
        handCollider.enabled = false;
        
        // Set the interactions based on the hand position.
        var updatedHandPosition = targetHandPosition;
        
        // Calculate the grab offset
        grabOffset = Vector3.zero;
        
        // Update the interactions
        interactions[0].transform.position = updatedHandPosition + m_settings._interactionSpacing * Vector3.up;
        interactions[1].transform.position = updatedHandPosition + m_settings._interactionSpacing * Vector3.right;
        interactions[2].transform.position = updatedHandPosition + m_settings._interactionSpacing * Vector3.down;
        interactions[3].transform.position = updatedHandPosition + m_settings._interactionSpacing * Vector3.left;

        // Activate them to enable the dragging
        foreach (var interaction in interactions)
        {
            interaction.Activate(InteractionType.None, false, true);
        }
        
    }
    
    /// <summary>
    /// The voice ID is -1 when no loop sound effect is assigned.
    /// </summary>
    private int sfxWipingLoopVoiceID;
    /// <summary>
    /// m_idleTimer counts seconds since the last significant movement; Update increases it, and
    /// Wipe and OnDragUpdate reset it.
    /// </summary>
    private float m_idleTimer;
    private Vector2 m_lastPosition;
    /// <summary>
    /// Each call moves the loop volume 40% of the way to full: 0 becomes 0.4, then 0.64, then
    /// 0.784.
    /// </summary>
    void PlayWipingSfx()
    {
        // Since this won't be called if the loop is idle, up the volume of the loop
        hasDragged = true;
        
        var vol = AudioManager.Sfx?.GetVolume(sfxWipingLoopVoiceID) ?? 0;
        vol = Mathf.Lerp(vol, 1f, 0.4f);
        AudioManager.Sfx?.SetVolume(sfxWipingLoopVoiceID, vol);
    }
    /// <summary>
    /// Starts the loop sound at zero volume. Every frame without a loud enough movement fades it by
    /// 15% of its current volume, so 1.0 becomes 0.85 and then 0.7225. hasDragged is a
    /// once-per-frame handshake with PlayWipingSfx.
    /// </summary>
    IEnumerator SfxController()
    {
        sfxWipingLoopVoiceID = sfxWipingLoop.Ref()?.Play(true) ?? -1;
        AudioManager.Sfx?.SetVolume(sfxWipingLoopVoiceID, 0f);

        while (true)
        {
            // Let the update to a sfx drag us upwards so long as it has been dragged since this check was last made
            if (hasDragged)
            {
                hasDragged = false;
            }
            else
            {
                // We haven't dragged since this check, so it must have been a frame without a drag, decrease volume towards 0
                var vol = AudioManager.Sfx?.GetVolume(sfxWipingLoopVoiceID) ?? 0;
                vol = Mathf.Lerp(vol, 0f, 0.15f);
                AudioManager.Sfx?.SetVolume(sfxWipingLoopVoiceID, vol);
            }

            yield return null;
        }
    }
    
    /// <summary>
    /// Gamepad wiping: the stick or D-pad direction, whose components are expected in -1 to 1, is
    /// mapped to a point around boundaryCenter, and reaching an edge scores a gesture point.
    /// </summary>
    void Wipe(Vector2 handPosition)
    {
        if (!m_hasHandFinishedEntering || m_liftingSequence)
        {
            return;
        }

        if (m_settings.wipeTimeVar.value < 5)
        {
            // Wiping time builds up only until 5 seconds, matching the reset test in the Run
            // methods.
            m_settings.wipeTimeVar.value += Time.deltaTime;
            Debug.Log($"Updated TableWipeTime by {Time.deltaTime} seconds on frame {Time.frameCount}");

        }

        Vector3 basisPosition = boundaryCenter.position;
        Vector3 _targetHandPosition = targetHandPosition;
        
        var targetWipingPosition =
            basisPosition + m_settings.tableSoftBoundaryRange * new Vector3(handPosition.x, handPosition.y);
        
        // The idle threshold here is 0.1 in stick units; OnDragUpdate uses 50 pixels.
        if (Vector2.Distance(handPosition, m_lastPosition) > 0.1f)
        {
            m_idleTimer = 0f;
            m_lastPosition = handPosition;
        }
        
        // The delta is measured from the previous target. It sets the hand skin's direction, and a
        // delta over 1 world unit raises the wiping sound.
        Vector3 snappedHandDelta = targetWipingPosition - _targetHandPosition;
        UpdateHandSkin(snappedHandDelta);

        targetHandPosition = targetWipingPosition;

        if (snappedHandDelta.magnitude > 1f)
        {
            PlayWipingSfx();
        }

        // A point registers when the matching component reaches 0.8 or beyond. The point equal to
        // lastHitIndex is skipped, and only the first match is scored before returning. A
        // direction of (0.85, 0.85) with lastHitIndex 2 scores Top.
        for (int grid = 0; grid < LiftPoses; grid++)
        {
            if (grid == lastHitIndex)
                continue;

            switch (grid)
            {
                case 0 when handPosition.y >= 0.8f:
                case 1 when handPosition.x >= 0.8f:
                case 2 when handPosition.y <= -0.8f:
                case 3 when handPosition.x <= -0.8f:
                    HitGesturePoint(grid);
                    return;
            }
        }
	}

    /// <summary>
    /// Scores movement from the last point to this one. Crossing to the opposite point adds 0.5 to
    /// Diamonds (Top and Bottom) or Clubs (Right and Left). A forward step in Top, Right, Bottom,
    /// Left order adds 0.25 to Hearts, and a backward step adds 0.25 to Spades. From lastHitIndex
    /// 0, hits 1, 2, 3, 0 give Hearts 0.25, 0.5, 0.75 and then 1.0.
    /// </summary>
    void HitGesturePoint(int index)
    {
		// isEven is index % 2, which is 0 for Top and Bottom and 1 for Right and Left; it selects
		// Diamonds or Clubs.
		int isEven = index % 2;
		int oppositeIndex = (index + 2) % LiftPoses;
		int antiClockwiseIndex = (index - 1 + LiftPoses) % LiftPoses;
		int clockwiseIndex = (index + 1) % LiftPoses;

		int maxScoreIndex = -1;

		// Two crossings of the same line make 1.0, which EndTechnique needs for a suit.
		if (lastHitIndex == oppositeIndex)
		{
			m_settings.suitScores[2 + isEven].value += 0.5f;

			if(m_settings.suitScores[2 + isEven].value >= 1f)
                maxScoreIndex = 2 + isEven;
		}

		if (lastHitIndex == antiClockwiseIndex)
		{
			m_settings.suitScores[0].value += 0.25f;

			// 3/4 is reached on the third step in one direction; from then on, the other scores
			// are cleared on every hit.
			if (m_settings.suitScores[0].value >= 3f / LiftPoses)
                maxScoreIndex = 0;
		}

		if (lastHitIndex == clockwiseIndex)
		{
			m_settings.suitScores[1].value += 0.25f;

			if (m_settings.suitScores[1].value >= 3f / LiftPoses)
                maxScoreIndex = 1;
		}

		// Once a score reaches its threshold, every other score is cleared, so a mixed gesture
		// cannot also pass EndTechnique's check.
		if(maxScoreIndex >= 0)
		{
            // Zero all of the other scores
			for(int i = 0; i < m_settings.suitScores.Length; i++)
			{
				if (i == maxScoreIndex)
					continue;

				m_settings.suitScores[i].value = 0;
			}
		}
        
        // The cap is 1 in Basic and Advanced and 5 in Intermediate, so at most five laps or
        // crossings can count toward a count.
        float countVarMax = m_targetCount < 0 ? 1f : 5f;
        foreach (var score in m_settings.suitScores)
        {
            score.value = Mathf.Min(score.value, countVarMax);
        }
        
		lastHitIndex = index;
    }

    /// <summary>
    /// Pointer wiping: the pointer's world position relative to boundaryCenter is remapped through
    /// pointerToHandCurve, clamped, and tested against the four edge interactions.
    /// </summary>
    void OnDragUpdate(Vector2 inputPosition)
    {
        if (!m_hasBegunDragging) return;
        if (m_hasFinishedDragging) return;
        if (m_liftingSequence) return;
        
        if (m_settings.wipeTimeVar.value < 5)
        {
            m_settings.wipeTimeVar.value += Time.deltaTime;
        }
        
        // Camera.main converts the screen position to world space; the offset from the centre then
        // has its z removed.
        Vector3 worldCoord = Camera.main.ScreenToWorldPoint(inputPosition) + grabOffset;

        Vector3 basisPosition = boundaryCenter.position;
        Vector3 vectFromCentre = Util.NewZ(worldCoord - basisPosition, 0);

        // The distance is normalised by the soft range. A curve that returns its input leaves the
        // point unchanged, and outputs above 1 put the hand beyond the soft range until the 7-unit
        // clamp below.
        var distanceFromCentreNorm = vectFromCentre.magnitude / m_settings.tableSoftBoundaryRange;
        var effectiveDistanceFromCentreNorm = m_settings.pointerToHandCurve.Evaluate(distanceFromCentreNorm);

        // this new position is the position of the hand centre after clamping to the input boundaries
        Vector3 newTargetHandPosition = basisPosition + m_settings.tableSoftBoundaryRange * effectiveDistanceFromCentreNorm * vectFromCentre.normalized;

        // clamp the hand position to the enclosed rectangle
        if (Vector3.Distance(newTargetHandPosition, basisPosition) > 7f)
        {
            var norm = (newTargetHandPosition - basisPosition).normalized;
            newTargetHandPosition = basisPosition + norm * 7f;
        }

        // The idle threshold is 50 in screen pixels, because inputPosition is a screen position.
        if (Vector2.Distance(inputPosition, m_lastPosition) > 50f)
        {
            m_idleTimer = 0f;
            m_lastPosition = inputPosition;
        }

        Vector2 snappedDelta = newTargetHandPosition - targetHandPosition;
        if (snappedDelta.magnitude > 1f)
        {
            PlayWipingSfx();
        }

        targetHandPosition = newTargetHandPosition;

        // Compare hits
        int hitIndex = -1;
        for (int i = 0; i < interactions.Length; i++)
        {
            if (interactions[i].Overlaps(newTargetHandPosition))
            {
                hitIndex = i;
            }
        }
        // Tick the score if a new grid point is being touched
        if (hitIndex != -1 && hitIndex != lastHitIndex)
        {
            Debug.Log($"Hit Gesture Point {hitIndex}");
            HitGesturePoint(hitIndex);
        }
        
        UpdateHandSkin(snappedDelta);
    }
    
    /// <summary>
    /// Changes the wiping hand's direction skin at skinUpdateFPS. With 10 fps the rate is 0.1 s,
    /// and a gap of 0.27 s advances skinLastUpdated by 0.2 s. The angle is mirrored so that skins
    /// are named by angle: a delta of (1, 0) gives 0 and (0, 1) gives 270.
    /// </summary>
    void UpdateHandSkin(Vector2 handDelta)
    {
        var rate = 1f / m_settings.skinUpdateFPS;
        var dt = Time.time - skinLastUpdated;
        var dtSkin = Mathf.FloorToInt(dt / rate) * rate;

        if (!(dt >  rate))
            return;
        
        skinLastUpdated += dtSkin;
        
        // Vector is (1, 0) for right, so get the angle in degrees, add 360 and modulus 360 to wrap all angles between 0 and 360 (this one for clockwise about (0, 0), anti-clockwise is atan(dir.y/dir.x))
        var angle = (Mathf.Atan2(handDelta.y, handDelta.x) * Mathf.Rad2Deg);
        angle = angle < 0 ? angle + 360 : angle; // Get positive angle for consistency
        angle = 360-angle; // Swap to reflect about y axis so cardinals align with spine

        // The % 360 folds a snapped 360 back to 0, so skin names are multiples of 45 from 0 to
        // 315.
        var skinIndex  = Mathf.RoundToInt(Util.Snap(angle, 45f)) % 360;
        
        // The skin is rebuilt from the arm skin plus the direction skin, then re-applied so the
        // change shows this frame.
        handSkeletonAnimation.Skeleton.Skin.Clear();
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(m_armSkin);
        handSkeletonAnimation.Skeleton.Skin.AddAttachments(handSkeletonAnimation.Skeleton.Data.FindSkin("" + skinIndex));
        handSkeletonAnimation.Skeleton.SetSlotsToSetupPose();
        
        handSkeletonAnimation.AnimationState.Apply(handSkeletonAnimation.Skeleton);
    }

    private void Update()
    {
        // Update the hand position to target position immediately in mouse interaction
        hand.position = m_controllerInputDevice ? Util.DampenTo(hand.position, targetHandPosition, m_settings.handSmoothingRate) : targetHandPosition;
        
        m_idleTimer += Time.deltaTime;
    }
    /// <summary>
    /// Releasing ends the whole attempt, so one press, drag and release is a full pointer gesture.
    /// The release is ignored before a drag has begun or while lifting.
    /// </summary>
    void OnEndDrag()
    {
        if (!m_hasBegunDragging) return;
        if (m_liftingSequence) return;
        InputManager.Instance.UnregisterMouseVisibility(this);

        handCollider.enabled = false;

        // Deactivate the interactions
        foreach (var interaction in interactions)
        {
            interaction.Deactivate();
        }
        
        // End the wiping method
        EndTechnique();
    }
    #endregion

    [SerializeField] private bool debugGUI;
    private bool m_dpadNorthButtonPress, m_dpadSouthButtonPress, m_dpadWestButtonPress, m_dpadEastButtonPress;

    /// <summary>
    /// Holds the stick direction on gamepad or the pointer's screen position otherwise, depending
    /// on which callback wrote it last.
    /// </summary>
    private Vector2 m_movementVector;

    #region Advanced
    /// <summary>
    /// Advanced exit: the back hand and body start their exit clips. The front hand holds its lift
    /// pose by scrubbing the lift clip from its end back to 0, which takes as long as the clip. It
    /// then plays the exit clip for the pose, and the back-hand exit is waited on before the
    /// component disables itself.
    /// </summary>
    private IEnumerator FinishAdvanced()
    {
        m_controllerHoldInstruction.SetActive(false);

		m_controllerButtonHideVar.value = true;
		bodyAnimState.SetAnimation(0, m_settings.bodyExitAnim, false);
        var t = handAnimState.SetAnimation(0, m_settings.exitAnim, false);
        var backWait = new WaitForSpineAnimationComplete(t);
            
        t = frontHandAnimState.SetAnimation(0, m_settings.liftAnimations[m_liftPose], false);
        t.TimeScale = 0f;
        t.TrackTime = t.AnimationEnd;
        
        // Pause for hold length
        while (t.TrackTime > 0f)
        {
            t.TrackTime = Mathf.Max(t.TrackTime - Time.deltaTime, 0f);
            yield return null;
        }

        t = frontHandAnimState.SetAnimation(0, m_settings.frontHandExitAnim[m_liftPose], false);
        yield return new WaitForSpineAnimationComplete(t);
        
        yield return backWait;
        
        // Disable component
        enabled = false;
    }
    #endregion

    #region Hide Labels
    /// <summary>
    /// Hides every feedback label; _OnEnable calls it so that a new run starts without the previous
    /// verdict.
    /// </summary>
    void HideLabels()
    {
        signalCorrect.SetActive(false);
        suitCorrect.SetActive(false);
        suitIncorrect.SetActive(false);
        countIncorrect.SetActive(false);
        valueIncorrect.SetActive(false);
        suitAndCountIncorrect.SetActive(false);
        suitAndValueIncorrect.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Completion handler for the non-Advanced exit clip; the listener is removed before the
    /// component disables itself.
    /// </summary>
    private void EndExiting(TrackEntry trackEntry)
    {
        // Clean up listener
        trackEntry.Complete -= EndExiting;
        // Disable the technique
        enabled = false;
    }

    #region Input Checking

    /// <summary>
    /// Per-frame input router for the whole run. It only gives up control when StopAllCoroutines is
    /// called.
    /// </summary>
    IEnumerator InteractionUpdate()
    {
        // Initialize the UIs
        SecondSection.Ref()?.SetActive(false);
        FirstSection.Ref()?.SetActive(true);
        
        while (true)
        {
            // A pointer is processed only between drag start and finish; a gamepad only after the
            // hand has finished entering. Both wait out the lift stage.
            bool leewayInterval1 = !m_controllerInputDevice && (!m_hasBegunDragging || m_hasFinishedDragging || m_liftingSequence);
            bool leewayInterval2 = m_controllerInputDevice && (!m_hasHandFinishedEntering || m_liftingSequence);
            if (leewayInterval1 || leewayInterval2)
            {
                yield return null;
                continue;
            }

            if (m_controllerInputDevice)
            {
                // East takes priority over West, and North over South, so pressing East and North
                // gives (1, 1). Any D-pad press overrides the stick.
                var controllerDir = new Vector2(m_dpadEastButtonPress ? 1 : (m_dpadWestButtonPress ? -1 : 0),
                    m_dpadNorthButtonPress ? 1 : (m_dpadSouthButtonPress ? -1 : 0));
                
                if (m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                {
                    Wipe(controllerDir);
                }
                else
                {
                    Wipe(m_movementVector);
                }
            }
            else
            {
                OnDragUpdate(m_movementVector);
            }
            
            yield return null;
        }
    }
    #endregion

    /// <summary>
    /// Listener interface implementation with an empty body; raised events are not acted on.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
    }
}
