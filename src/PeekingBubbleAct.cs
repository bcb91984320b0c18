/*
 * Drives an interactive card peek: the player pushes a stick, a d-pad direction or a pointer drag
 * up or down to tilt the Spine hands and reveal the last or the first card of a Cards deck, marks
 * revealed cards Tracked, and can palm them after a timed slider press. Run resets the UI and
 * skins, then starts one of four coroutine flows: Preview, TutorialExplanation,
 * HaymowHelpExplanation or InteractionDetection. InteractionDetection waits for a first push and
 * hands off to PeekTopBottom, which writes m_state each frame while a parallel PeekChange
 * coroutine reads it to rewind and replay animations and reports back through m_readyStartTimer.
 * Holding a peek long enough leads to PalmTop or PalmBottom, which rearrange the deck and may loop
 * back into InteractionDetection for a second peek. Input callbacks only set fields that these
 * loops poll, and steps are paced through techPhaseController phase names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Manages the card "Peeking" Technique. Used to inform of the scripts on the mechanic.
/// </summary>
public class PeekingBubbleAct : Technique
{
    /// <summary>
    /// Represents the state of the peek.
    /// </summary>
    private enum PeekState
    {
        /// <summary>
        /// Neither end is being peeked; PeekChange rewinds the hands toward frame zero while in
        /// this state.
        /// </summary>
        Idle,
        /// <summary>
        /// Reveals the card at m_deck[Count - 1], the one mirrored by m_topTrackCardUI.
        /// </summary>
        Top,
        /// <summary>
        /// Reveals m_deck[0], mirrored by m_bottomTrackCardUI. The last state reached also picks
        /// the stop animation when the peek ends: Top plays m_peekTopStop, and Idle or Bottom plays
        /// m_peekBottomStop.
        /// </summary>
        Bottom
    }
    
    /// <summary>
    /// Animation names, thresholds, timers, the phase controller and the shared variables read
    /// throughout this class come from this settings asset, so the feel of the peek is tuned there.
    /// </summary>
    [InspectorButton(nameof(DebugRun))]
    [SerializeField] PeekingBubbleSettings m_settings;
    
    [Header("Skeletons")]
    [SerializeField] SkeletonAnimation m_handsSkeleton;
    /// <summary>
    /// When left empty, Run asks SpineSkinSelector for the opponent skin; otherwise the named skin
    /// is looked up in the hands skeleton data and used instead.
    /// </summary>
    [SpineSkin("", "", true, dataField = nameof(m_handsSkeleton))]
    [SerializeField] string m_overrideOpponentSkin = default;

    [Header("Settings / References")]
    [SerializeField] Interaction m_interaction = default;
    /// <summary>
    /// Set to false on enable; this is a separate variable from the inherited
    /// preventRightButtonDisplayVar, which this class toggles during the controller flow.
    /// </summary>
    [SerializeField] BoolVar m_preventButtonDisplayVar = default;
    /// <summary>
    /// Shown after a peek when DisplayIncorrectLabel is on and either end of the deck is not
    /// Tracked; the peek flow then waits until this object is inactive before it moves on.
    /// </summary>
    [SerializeField] GameObject m_incorrectLabel = default;
    
    [Header("Rhythm - Settings")]
    [SerializeField] Slider m_sliderObject = default;
    [SerializeField] Image m_sliderPointer = default;
    /// <summary>
    /// Its horizontal offsets are rewritten on each palm attempt to frame the randomly placed
    /// window in which a press counts as well timed.
    /// </summary>
    [SerializeField] RectTransform m_correctSpaceTransform = default;
    /// <summary>
    /// Press prompt shown during the slider only on controller; mouse and touch use the pointer
    /// press instead.
    /// </summary>
    [SerializeField] GameObject m_controllerPressUI = default;
    
    [Header("Steal Icons Settings")] 
    [SerializeField] GameObject m_topStealIcon = default;
    [SerializeField] Image m_bgLoaderTop = default;
    [SerializeField] Image m_frontLoaderTop = default;
    [SerializeField] TextMeshProUGUI m_topStealText = default;
    /// <summary>
    /// Bottom counterparts, driven the same way while the player holds a bottom peek.
    /// </summary>
    [SerializeField] GameObject m_bottomStealIcon = default;
    [SerializeField] Image m_bgLoaderBottom = default;
    [SerializeField] Image m_frontLoaderBottom = default;
    [SerializeField] TextMeshProUGUI m_bottomStealText = default;

    [Header("UI Representation Settings")] 
    [SerializeField] SpriteRenderer m_topTrackCardUI = default;
    [SerializeField] SpriteRenderer m_bottomTrackCardUI = default;
    
    [Header("Limitation Settings")] 
    [SerializeField] bool m_allowPalmPeeking = default;
    /// <summary>
    /// When set, releasing or validating during a first peek does not end it; the hands rewind and
    /// PeekChange restarts, so leaving requires completing a steal or, during a second peek,
    /// meeting the second-peek exit condition.
    /// </summary>
    [SerializeField] bool m_forceStealCard = default;
    /// <summary>
    /// After a palm finishes, this sends the flow back into InteractionDetection with
    /// m_secondPeeking set instead of disabling the component; Preview also reads it to add a
    /// second peek.
    /// </summary>
    [SerializeField] bool m_peekAfterSteal = default;
    /// <summary>
    /// Checked in Run after PreviewMode and before the haymow mode, so at most one explanation flow
    /// starts; it also adds a "practice" phase before the result phase when a peek ends.
    /// </summary>
    [SerializeField] bool m_tutorialMode = default;
    [SerializeField] bool m_haymowExplanationMode = default;
    /// <summary>
    /// Takes priority over both explanation modes and over the interactive flow in Run.
    /// </summary>
    [SerializeField] bool m_previewMode = default;
    [SerializeField] bool m_showLabel = default;
    /// <summary>
    /// The name of the Technique, "Peeking Palm".
    /// </summary>
    public override string TechniqueName => "Peeking Palm";
    /// <summary>
    /// Bool that unlocks the palm peeking when set to true.
    /// </summary>
    public bool AllowPalmPeeking
    {
        // Write-only from outside; read by the steal branches of PeekTopBottom.
        set => m_allowPalmPeeking = value;
    }
    /// <summary>
    /// Bool that forces the player to steal a card.
    /// </summary>
    public bool ForceStealCard
    {
        // Write-only; on controller it also keeps the right-button variable true, because
        // InteractionDetection clears that variable only when stealing is optional.
        set => m_forceStealCard = value;
    }
    /// <summary>
    /// Bool that sets this technique on tutorial mode.
    /// </summary>
    public bool TutorialMode
    {
        // Read in Run to choose the flow and again when a peek ends, to add the "practice" phase.
        set => m_tutorialMode = value;
    }
    /// <summary>
    /// Bool that sets this technique on haymow help mode.
    /// </summary>
    public bool HaymowExplanationMode
    {
        // Read only in Run when choosing which flow to start.
        set => m_haymowExplanationMode = value;
    }
    /// <summary>
    /// Bool that sets this technique on preview mode.
    /// </summary>
    public bool PreviewMode
    {
        get => m_previewMode;
        set => m_previewMode = value;
    }
    /// <summary>
    /// Bool that makes the player peek again after stealing a card.
    /// Mainly used to require a second peeking on techniques that uses peeking + stealing.
    /// </summary>
    public bool PeekAfterSteal
    {
        // Read by PalmTop, PalmBottom and Preview once the "cut" phase has completed.
        get => m_peekAfterSteal;
        set => m_peekAfterSteal = value;
    }
    /// <summary>
    /// Bool that sets if the label "incorrect" should be displayed or not when a card is not tracked.
    /// </summary>
    public bool DisplayIncorrectLabel
    {
        // When true, an untracked end hides both mini cards, shows m_incorrectLabel and holds the
        // flow until the label is inactive.
        get => m_showLabel;
        set => m_showLabel = value;
    }
    /// <summary>
    /// The Spine's animation state of the hand.
    /// </summary>
    private Spine.AnimationState m_handsAnimState => m_handsSkeleton.AnimationState;
    
    /// <summary>
    /// Slot and attachment names used to fetch the blank card attachment from the composed skin;
    /// each peek swaps this attachment's atlas region to the card being revealed.
    /// </summary>
    private string m_cardSlotName => "Common/cardblank";
    private string m_cardAttachmentName => "cardblank";
    
    /// <summary>
    /// The Cards object, that will be peeked.
    /// </summary>
    private Cards m_deck;
    
    /// <summary>
    /// The card index to cut for.
    /// </summary>
    private int m_cardIndexToCutFor;

    /// <summary>
    /// The peeking current state.
    /// </summary>
    private PeekState m_state;
    
    /// <summary>
    /// If the second peek is actually on.
    /// </summary>
    private bool m_secondPeeking;
    /// <summary>
    /// If the timer can exit the technique.
    /// </summary>
    private bool m_canExit;
    
    /// <summary>
    /// The player's skin manager.
    /// </summary>
    private Skin m_playerSkin;
    
    /// <summary>
    /// The current opponent's skin.
    /// </summary>
    private Skin m_opponentSkin;

    /// <summary>
    /// Input bool that detect input / control type.
    /// </summary>
    private bool m_controllerInputDevice;

    /// <summary>
    /// Inputs reader.
    /// </summary>
    private GameplayInputActions m_inputActions;

    /// <summary>
    /// The position of the input / pointer.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// Validation input bool.
    /// </summary>
    private bool m_validationButtonPress;
    
    /// <summary>
    /// Trigger bool used to make sure the press input is pressed for controller and keyboard inputs.
    /// </summary>
    private bool m_inputPress;

    /// <summary>
    /// Bool that starts the timer on the palm peeking.
    /// </summary>
    private bool m_readyStartTimer;

    /// <summary>
    /// The current change peek routine state.
    /// </summary>
    private IEnumerator m_peekChangeRoutine;

    /// <summary>
    /// Held-state flags for the d-pad: set on performed and cleared on canceled, then polled by the
    /// peek loops alongside the stick value, so either input tilts the hands.
    /// </summary>
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    /// <summary>
    /// Method that gets the input position.
    /// Used to interact with mouse and touch inputs.
    /// </summary>
    /// <param name="ctx">The callback which we will check upon.</param>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        // The same handler is bound to PointerInteraction for mouse and touch and to
        // PointerInteractionController on gamepad, so on controller this holds the stick value
        // that is compared against m_controllerTriggerThreshold.
        m_inputPosition = ctx.ReadValue<Vector2>();
    }
    /// <summary>
    /// Method that detect if the validation button was pressed.
    /// </summary>
    /// <param name="ctx">The callback which we will check upon.</param>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        // Cleared on release, and also by the peek and palm code after use, so a single press is
        // not counted twice.
        m_validationButtonPress = true;
    }
    /// <summary>
    /// Method that detect if the press (select button) was pressed.
    /// </summary>
    /// <param name="ctx">The callback which we will check upon.</param>
    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        // Bound only for mouse and touch; PalmTop and PalmBottom clear it before the slider
        // starts, so a press already held from the drag does not stop the slider at once.
        m_inputPress = true;
    }
    /// <summary>
    /// Method that detect if the validation button is canceled (has be released) .
    /// </summary>
    /// <param name="ctx">The callback which we will check upon.</param>
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validationButtonPress = false;
    }
    /// <summary>
    /// Method that detect if the press (select button) is canceled (has be released) .
    /// </summary>
    /// <param name="ctx">The callback which we will check upon.</param>
    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPress = false;
    }

    /// <summary>
    /// These handlers are subscribed to performed rather than started; their flags are ORed with
    /// the stick checks, so holding a direction counts like pushing the stick past the threshold.
    /// </summary>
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
    /// <summary>
    /// Turns on the methods when the act it's enabled.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        
        // The scheme is sampled once here and stored; _OnDisable branches on the same flag, so it
        // removes exactly the handlers this call added even if the active scheme changes in
        // between.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        
        // Both action maps are registered whatever the device, but handlers are attached only for
        // the device family found above.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        
        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        
        // Resets the inspector variable and raises the inherited right-button variable;
        // InteractionDetection clears the latter on controller when stealing is optional.
        m_preventButtonDisplayVar.value = false;
        preventRightButtonDisplayVar.value = true;
        
        // Initializes the skeleton, then poses the hands at frame zero of the top peek animation.
        m_handsSkeleton.Initialize(false);

        m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        // TimeScale 0 keeps the animation from advancing, and Update(0f) applies the pose without
        // moving time forward.
        m_handsAnimState.TimeScale = 0;

        m_handsSkeleton.Update(0f);
    }

    /// <summary>
    /// Turns off the methods when the act it's disabled.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        
        // Unregisters the same two maps that were registered on enable.
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        // Branches on the stored flag rather than the current scheme, so each -= matches a += from
        // _OnEnable.
        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started -= OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled -= OnValidateBindingCanceled;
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

    private void Awake()
    {
        // The enable hook reads m_inputActions to attach handlers, so this cached reference has to
        // be in place before it runs.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Forces the act to run in debug, for test purposes.
    /// </summary>
    public void DebugRun()
    {
        // Refreshes the test deck and sets the debug opponent talker, then runs with no cut index.
        m_settings.m_testDeck.value.FreshDeck();
        m_settings.m_debugOpponentTalker.value = m_settings.m_debugTalker;
        
        Run(m_settings.m_testDeck, cardIndexToCutFor:-1);
    }

    /// <summary>
    /// Runs the act.
    /// </summary>
    /// <param name="deck">The deck (Cards) that will be peeked.</param>
    /// <param name="cardIndexToCutFor">Card index to cut for. Default is -1 (no card index to cut for).</param>
    public void Run(Cards deck, int cardIndexToCutFor = -1)
    {
        // Each flow ends by disabling the component, so Run turns it back on before starting a new
        // one.
        enabled = true;
        
        // Stops any flow or PeekChange left from an earlier run, so old coroutines do not keep
        // driving the same skeleton and deck.
        StopAllCoroutines();

        // The interaction stays off until InteractionDetection reactivates it for mouse and touch.
        m_interaction.Deactivate();

        // A cardIndexToCutFor of -1 or 0, or one at Count - 1 or above, is ignored later by
        // PalmTop and PalmBottom; only indices from 1 to Count - 2 set a card aside before the
        // shuffle.
        m_deck = deck;
        m_cardIndexToCutFor = cardIndexToCutFor;

        m_canExit = false;
        m_secondPeeking = false;

        m_sliderObject.gameObject.SetActive(false);
        
        // Both mini cards return to the card back at 0.6 alpha, the unknown look; the 0.01 s
        // tweens make the change effectively immediate.
        m_topTrackCardUI.DOFade(0.6f, 0.01f);
        m_bottomTrackCardUI.DOFade(0.6f, 0.01f);
        m_topTrackCardUI.sprite = m_settings.m_miniCards.backCardSprite;
        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.backCardSprite;
        
        m_controllerPressUI.SetActive(false);

        // Hides the right-button prompt until InteractionDetection decides whether validation may
        // be used.
        preventRightButtonDisplayVar.value = true;
        
        // m_state is shared with PeekChange, so it is reset before any coroutine starts.
        m_state = PeekState.Idle;

        // A fresh empty skin named displaySkin is built on each run and filled with the player,
        // opponent and hand skins in that order; the card attachment fetched later belongs to this
        // composed skin.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player",m_handsSkeleton.Skeleton);

        if (string.IsNullOrEmpty(m_overrideOpponentSkin))
        {
            m_opponentSkin = SpineSkinSelector.Instance.GetOpponentSkin(m_handsSkeleton.Skeleton, "");
        }
        else
        {
            m_opponentSkin = m_handsSkeleton.Skeleton.Data.FindSkin(m_overrideOpponentSkin);
        }

        m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));

        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);
        
        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_opponentSkin);

        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_handSkin));

        m_handsSkeleton.Skeleton.SetSlotsToSetupPose();
        // Resetting slots to the setup pose and reapplying the animation state puts the new skin's
        // attachments onto the current pose.
        m_handsAnimState.Apply(m_handsSkeleton.Skeleton);

        ClearIcons();

        // m_palmedCard is optional; when present it is reset here and set true once a palm begins.
        if (m_settings.m_palmedCard != null)
        {
            m_settings.m_palmedCard.value = false;
        }

        m_incorrectLabel.SetActive(false);
        
        // Stays false until InteractionDetection is waiting for the first push.
        m_settings.m_techniqueWantsInput.value = false;
        
        // Poses the hands at frame zero again, because the skin and setup pose changed after the
        // skeleton was last updated.
        m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;
        m_handsAnimState.Update(0);

        // One flow starts: PreviewMode wins, then tutorial, then haymow, otherwise the interactive
        // detection; the tutorial flow chains into InteractionDetection itself when it finishes.
        if (PreviewMode)
        {
            StartCoroutine(Preview());
        }
        else
        {
            if (m_tutorialMode)
            {
                StartCoroutine(TutorialExplanation());
            }
            else if (m_haymowExplanationMode)
            {
                StartCoroutine(HaymowHelpExplanation());
            }
            else
            {
                StartCoroutine(InteractionDetection());
            }
        }
    }

    /// <summary>
    /// Clear the UI representation, to say that the player stolen,peeked a card.
    /// </summary>
    private void ClearIcons()
    {
        // DOComplete finishes any fade or color tween still running on each element, so a
        // half-done fade-in cannot overwrite the near-instant clear that follows.
        m_bgLoaderTop.DOComplete();
        m_bgLoaderTop.DOFade(0, 0.01f);
        m_frontLoaderTop.DOComplete();
        m_frontLoaderTop.DOFade(0, 0.01f);
        m_topStealText.DOComplete();
        // Text is cleared by a direct color set rather than a fade, so it disappears on this
        // frame.
        m_topStealText.color = Color.clear;
        m_bgLoaderBottom.DOComplete();
        m_bgLoaderBottom.DOFade(0, 0.01f);
        m_frontLoaderBottom.DOComplete();
        m_frontLoaderBottom.DOFade(0, 0.01f);
        m_bottomStealText.DOComplete();
        m_bottomStealText.color = Color.clear;
        // PeekTopBottom uses these icons' activeInHierarchy to tell whether a loader is already
        // running, so hiding them makes the next hold restart its loader from zero.
        m_topStealIcon.SetActive(false);
        m_bottomStealIcon.SetActive(false);
        m_incorrectLabel.SetActive(false);
    }

    /// <summary>
    /// Return an enumerator, waits for the player to move the hands to pick a side to steal a Card.
    /// </summary>
    /// <returns>Returns the enumerator.</returns>
    private IEnumerator InteractionDetection()
    {
        // The "start" phase is awaited only on the first peek; a second peek launched after a palm
        // skips it and goes straight to input.
        if (!m_secondPeeking)
        {
            yield return m_settings.techPhaseController.CompletedPhase("start");
        }

        // Freezes the hands at frame zero of the top peek animation as the neutral pose.
        m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;
        m_handsAnimState.Update(0);
        
        // Track Sprite UI
        m_topTrackCardUI.DOFade(m_deck[m_deck.Count - 1].cardState == CardState.Tracked ? 1f:0.60f, 0.01f);
        // Each mini card stays fully opaque if its end card is already Tracked, otherwise it drops
        // to 0.6; on a second peek this keeps the result of the first one visible.
        m_bottomTrackCardUI.DOFade(m_deck[0].cardState == CardState.Tracked ? 1f:0.60f, 0.01f);
        
        // Reset Interaction if mouse
        if (!m_controllerInputDevice)
        {
            // For mouse and touch the interaction is reset and reactivated with bounds derived
            // from m_dragDistance, for example 100 gives 199 and -100; its y is then compared with
            // m_touchTriggerThreshold.
            m_interaction.Deactivate();
            m_interaction.ActivateScrolled(0, m_settings.m_dragDistance * 2 - 1, 0, -m_settings.m_dragDistance);
        }
        
        // Signals that the technique is now waiting for player input.
        m_settings.m_techniqueWantsInput.value = true;

        var peekBubble = false;
        var peekBottom = false;
        
        m_state = PeekState.Idle;

        // On controller the right-button prompt is cleared only when stealing is optional, since
        // validation is what ends an optional peek.
        if (m_controllerInputDevice)
        {
            if (!m_forceStealCard)
            {
                preventRightButtonDisplayVar.value = false;
            }
        }
        
        // Detect movement to play animations
        while (true)
        {
            // Controller: stick y beyond plus or minus m_controllerTriggerThreshold, or a held
            // d-pad direction; pointer: interaction y beyond plus or minus
            // m_touchTriggerThreshold. Up is tested before down, and the loop yields one frame
            // until either fires.
            if (m_controllerInputDevice)
            {
                if (m_inputPosition.y > m_settings.m_controllerTriggerThreshold || m_dpadNorthButtonPress)
                {
                    peekBubble = true;
                    break;
                }
                else if (m_inputPosition.y < -m_settings.m_controllerTriggerThreshold || m_dpadSouthButtonPress)
                {
                    peekBottom = true;
                    break;
                }
            }
            else
            {
                if (m_interaction.y > m_settings.m_touchTriggerThreshold)
                {
                    peekBubble = true;
                    break;
                }
                if (m_interaction.y < -m_settings.m_touchTriggerThreshold)
                {
                    peekBottom = true;
                    break;
                }
                
            }
            yield return null;
        }

        // Both directions start the same PeekTopBottom coroutine, which reads the current input
        // itself to choose the side.
        if (peekBubble)
        {
            StartCoroutine(PeekTopBottom());
        }
        else if (peekBottom)
        {
            StartCoroutine(PeekTopBottom());
        }
    }

    private IEnumerator PeekTopBottom()
    {
        // Starts from the frozen top pose and puts the last card's region on the card attachment,
        // so the first frames show the top card.
        m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;
        m_handsAnimState.Update(0);
        // The attachment region is swapped again by PeekChange whenever the side changes.
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);

        var track = m_handsAnimState.GetCurrent(0);

        // topPeek records the side last entered and keeps its value while the player returns to
        // Idle, so the marking and steal branches refer to the last peeked side.
        var topPeek = true;
        m_readyStartTimer = false;
        // Suspicion timing runs from here until the peek ends or a palm begins.
        suspicionSystem.StartTiming();

        // stealTimer is a 0 to 1 fill fraction shared by both loaders; it is reset whenever a
        // loader icon is first shown.
        var stealTimer = 0f;

        m_state = PeekState.Idle;
        
        // Only one PeekChange may read m_state at a time, so any earlier instance is stopped
        // before a new one starts.
        if (m_peekChangeRoutine != null)
        {
            StopCoroutine(m_peekChangeRoutine);
        }
        
        m_peekChangeRoutine = PeekChange();
        
        StartCoroutine(m_peekChangeRoutine);
        
        // delayTimer counts seconds since the current peek animation started; it grows only while
        // m_readyStartTimer is true, which PeekChange sets once its rewind has finished.
        var delayTimer = 0f;
        
        // Main loop
        while (true)
        {
            // Entering a direction resets delayTimer and sets m_state; while the same direction
            // stays held none of these three branches fires, so delayTimer keeps growing. Up is
            // tested first, so pushing both ways at once picks Top.
            if ((m_controllerInputDevice ? m_dpadNorthButtonPress || m_inputPosition.y > m_settings.m_controllerTriggerThreshold : m_interaction.y > m_settings.m_touchTriggerThreshold) && m_state != PeekState.Top)
            {
                delayTimer = 0f;
                topPeek = true;
                m_state = PeekState.Top;
            }
            else if ((m_controllerInputDevice ? m_dpadSouthButtonPress || m_inputPosition.y < -m_settings.m_controllerTriggerThreshold : m_interaction.y < -m_settings.m_touchTriggerThreshold) && m_state != PeekState.Bottom)
            {
                // Mirrors the top branch for a downward push.
                delayTimer = 0f;
                topPeek = false;
                m_state = PeekState.Bottom;
            }
            else if (Mathf.Abs(m_interaction.y) < m_settings.m_touchTriggerThreshold && !m_controllerInputDevice || 
                     Mathf.Abs(m_inputPosition.y) < m_settings.m_controllerTriggerThreshold && m_controllerInputDevice && !m_dpadNorthButtonPress && !m_dpadSouthButtonPress)
            {
                // Inside the dead zone every frame resets delayTimer and keeps m_state at Idle,
                // and PeekChange rewinds the hands.
                delayTimer = 0f;
                m_state = PeekState.Idle;
            }

            // Example: with m_stealTextDelay at 0.5 s and 60 frames per second, a held peek marks
            // its card Tracked about 30 frames after PeekChange starts the peek animation.
            if (m_readyStartTimer)
            {
                delayTimer += Time.deltaTime;
            }
            // cond is true while the input rests in the dead zone; m_techniqueWantsInput is
            // written only when it differs, so the variable changes just on entering or leaving
            // the neutral position.
            var cond = Mathf.Abs(m_interaction.y) < m_settings.m_touchTriggerThreshold && !m_controllerInputDevice ||
                       Mathf.Abs(m_inputPosition.y) < m_settings.m_controllerTriggerThreshold && m_controllerInputDevice && !m_dpadNorthButtonPress && !m_dpadSouthButtonPress;
            if (m_settings.m_techniqueWantsInput.value != cond)
            {
                m_settings.m_techniqueWantsInput.value = cond;
            }
            
            // Displays Ui to showcase that theh card can be picked and stealed
            if (Mathf.Abs(m_interaction.y) > m_settings.m_touchTriggerThreshold && !m_controllerInputDevice || 
                (Mathf.Abs(m_inputPosition.y) > m_settings.m_controllerTriggerThreshold || m_dpadNorthButtonPress || m_dpadSouthButtonPress) && m_controllerInputDevice)
            {
                // Once the delay passes, the peeked end is marked Tracked and its mini card
                // switches to the face sprite at full alpha; this repeats each held frame and the
                // Tracked state remains after the player lets go.
                if (delayTimer > m_settings.m_stealTextDelay)
                {
                    if (topPeek)
                    {
                        // Mark card as 'Tracked'
                        m_deck[m_deck.Count - 1].SetState(CardState.Tracked);
                        // Apply mini card representation depending on if the card in the topdeck is tracked
                        m_topTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[m_deck.Count - 1], true);
                        // The same pair of steps runs for the bottom end when the last side
                        // entered was Bottom.
                        m_topTrackCardUI.DOFade(1f, 0.01f);
                    }
                    else if (!topPeek)
                    {
                        // Mark card as 'Tracked'
                        m_deck[0].SetState(CardState.Tracked);
                        // Apply mini card representation depending on if the card in the bottom deck is tracked
                        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[0], true);
                        m_bottomTrackCardUI.DOFade(1f, 0.01f);
                    }
                }
            }
            
            // Steal Circle UI feedback
            if (!m_secondPeeking)
            {
                // stealLoading tells the bottom branch and the final clear whether a loader
                // advanced this frame.
                var stealLoading = false;

                // The top loader runs only with palming allowed, on a first peek, while the player
                // keeps pushing up past the delay.
                if (topPeek && m_allowPalmPeeking)
                {
                    if (m_interaction.y > m_settings.m_touchTriggerThreshold && !m_controllerInputDevice || 
                        (m_inputPosition.y > m_settings.m_controllerTriggerThreshold || m_dpadNorthButtonPress) && m_controllerInputDevice)
                    {
                        if (delayTimer > m_settings.m_stealTextDelay)
                        {
                            // An active icon marks a loader in progress; on the first frame every
                            // icon is cleared, stealTimer is reset and the top icon, text and ring
                            // fade in over 0.5 s.
                            if (!m_topStealIcon.activeInHierarchy)
                            {
                                stealTimer = 0f;
                                ClearIcons();
                            
                                m_topStealIcon.SetActive(true);
                                // The text fades to white while the background ring goes to 0.2
                                // alpha and the front ring, emptied first, goes to 0.5.
                                m_topStealText.DOColor(Color.white, 0.5f);
                            
                                m_bgLoaderTop.DOFade(0.2f, 0.5f);
                                m_frontLoaderTop.fillAmount = 0;
                                m_frontLoaderTop.DOFade(0.5f, 0.5f);
                            }

                            // Example: an m_stealLoadTimer of 1.5 s at 60 frames per second adds
                            // about 0.011 per frame, so the ring fills after about 90 held frames;
                            // letting go clears the icons and the next hold starts from zero.
                            stealTimer += Time.deltaTime / m_settings.m_stealLoadTimer;
                        
                            m_frontLoaderTop.fillAmount = stealTimer;

                            // A full ring stops PeekChange, clears icons and the input flag, hides
                            // the right-button prompt on controller and starts PalmTop; yield
                            // break ends this loop so the palm coroutine takes over the hands.
                            if (m_frontLoaderTop.fillAmount >= 1)
                            {
                                if (m_peekChangeRoutine != null)
                                {
                                    StopCoroutine(m_peekChangeRoutine);
                                    m_peekChangeRoutine = null;
                                }
                                
                                ClearIcons();
                            
                                m_settings.m_techniqueWantsInput.value = false;

                                if (m_controllerInputDevice)
                                {
                                    // Hides the right-button prompt while the palm runs on
                                    // controller.
                                    preventRightButtonDisplayVar.value = true;
                                }
                            
                                StartCoroutine(PalmTop());
                                yield break;
                            }

                            stealLoading = true;
                        }
                    }
                }
                // The same loader for the bottom, skipped when the top loader already advanced
                // this frame; a full ring leads to PalmBottom.
                if (!stealLoading && !topPeek && m_allowPalmPeeking)
                {
                    if (m_interaction.y < -m_settings.m_touchTriggerThreshold && !m_controllerInputDevice || 
                        (m_inputPosition.y < -m_settings.m_controllerTriggerThreshold || m_dpadSouthButtonPress) && m_controllerInputDevice)
                    {
                        if (delayTimer > m_settings.m_stealTextDelay)
                        {
                            if (!m_bottomStealIcon.activeInHierarchy)
                            {
                                // Same first-frame setup as the top loader, using the bottom
                                // widgets.
                                stealTimer = 0f;
                                ClearIcons();
                            
                                m_bottomStealIcon.SetActive(true);
                                m_bottomStealText.DOColor(Color.white, 0.5f);

                                m_bgLoaderBottom.DOFade(0.2f, 0.5f);
                                m_frontLoaderBottom.fillAmount = 0;
                                m_frontLoaderBottom.DOFade(0.5f, 0.5f);
                            }
                        
                            stealTimer += Time.deltaTime / m_settings.m_stealLoadTimer;
                        
                            m_frontLoaderBottom.fillAmount = stealTimer;

                            if (m_frontLoaderBottom.fillAmount >= 1)
                            {
                                if (m_peekChangeRoutine != null)
                                {
                                    StopCoroutine(m_peekChangeRoutine);
                                    m_peekChangeRoutine = null;
                                }
                                
                                ClearIcons();
                            
                                m_settings.m_techniqueWantsInput.value = false;

                                if (m_controllerInputDevice)
                                {
                                    preventRightButtonDisplayVar.value = true;
                                }
                            
                                StartCoroutine(PalmBottom());
                                yield break;
                            }

                            stealLoading = true;
                        }
                    }
                }

                // A frame in which no loader advanced clears the icons, so moving off a side loses
                // its progress.
                if (!stealLoading)
                {
                    ClearIcons();
                }
            }
            
            // The peek ends when stealing is optional and the pointer is released or controller
            // validation is pressed, or during a second peek when the pointer is released or, on
            // controller, when both end cards are Tracked.
            if (!m_forceStealCard && ((!m_controllerInputDevice && m_interaction.hasReleased) || (m_controllerInputDevice && m_validationButtonPress)) || (m_secondPeeking && ((!m_controllerInputDevice && m_interaction.hasReleased) || (m_controllerInputDevice && m_deck[m_deck.Count - 1].cardState == CardState.Tracked && m_deck[0].cardState == CardState.Tracked))))
            {
                if (m_peekChangeRoutine != null)
                {
                    StopCoroutine(m_peekChangeRoutine);
                    m_peekChangeRoutine = null;
                }

                // On a controller second peek the current animation plays to completion and holds
                // 0.5 s, so the last revealed card stays in view before the stop animation.
                if (m_controllerInputDevice && m_secondPeeking)
                {
                    track = m_handsAnimState.GetCurrent(0);
                    m_handsAnimState.TimeScale = 1;
                    yield return new WaitForSpineAnimationComplete(track);
                    // Gives the player half a second on the fully revealed card.
                    yield return new WaitForSeconds(0.5f);
                }
                
                ClearIcons();
                m_settings.m_techniqueWantsInput.value = false;
                // Consumed here so the same press is not read again.
                m_validationButtonPress = false;
                
                m_interaction.Deactivate();
                break;
            }
            else if (m_forceStealCard)
            {
                // With a forced steal, releasing or validating does not finish the peek: the hands
                // rewind to frame zero, the interaction is reactivated for mouse and touch and
                // PeekChange restarts, so the player must peek again and complete a steal.
                if ((!m_controllerInputDevice && m_interaction.hasReleased) || (m_controllerInputDevice && m_validationButtonPress))
                {
                    if (m_peekChangeRoutine != null)
                    {
                        StopCoroutine(m_peekChangeRoutine);
                        m_peekChangeRoutine = null;
                    }

                    // Returns to Idle so the next push is treated as a fresh entry into a side.
                    m_state = PeekState.Idle;
                    
                    ClearIcons();

                    if (m_controllerInputDevice)
                    {
                        preventRightButtonDisplayVar.value = true;
                    }
                    
                    m_settings.m_techniqueWantsInput.value = false;
                    m_validationButtonPress = false;
                                        
                    m_interaction.Deactivate();
                    
                    // Rewinds only when the track has advanced past zero.
                    track = m_handsAnimState.GetCurrent(0);
                    if (track.TrackTime > 0)
                    {
                        m_handsAnimState.TimeScale = 0;
                    
                        while (true)
                        {
                            // Each frame subtracts the frame's delta time from TrackTime, clamped
                            // between 0 and AnimationEnd; for example, 0.3 s of played animation
                            // takes about 0.3 s to return to zero.
                            track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);

                            if (track.TrackTime == 0)
                            {
                                break;
                            }

                            yield return null;
                        }
                    }

                    if (!m_controllerInputDevice)
                    {
                        m_interaction.ActivateScrolled(0, m_settings.m_dragDistance * 2 - 1, 0, -m_settings.m_dragDistance);
                    }

                    m_peekChangeRoutine = PeekChange();
                    StartCoroutine(m_peekChangeRoutine);
                }
            }

            yield return null;
        }

        // With DisplayIncorrectLabel on, any untracked end hides both mini cards and shows the
        // incorrect label.
        if (m_showLabel)
        {
            if (m_deck[0].cardState != CardState.Tracked || m_deck[m_deck.Count - 1].cardState != CardState.Tracked)
            {
                // Apply mini card representation depending on if the card in the topdeck is tracked
                m_topTrackCardUI.DOFade(0, 0.01f);
                // Both mini cards are hidden, not just the untracked one.
                m_bottomTrackCardUI.DOFade(0, 0.01f);
                m_incorrectLabel.SetActive(true);
            }
        }

        if (m_peekChangeRoutine != null)
        {
            StopCoroutine(m_peekChangeRoutine);
            m_peekChangeRoutine = null;
        }
        
        if (m_controllerInputDevice)
        {
            preventRightButtonDisplayVar.value = true;
        }

        // Timing stops before the stop animation, so it covers only the interactive part of the
        // peek.
        suspicionSystem.StopTiming();
        
        // The stop animation follows the last state: Top plays m_peekTopStop, Idle or Bottom plays
        // m_peekBottomStop, and it runs at normal speed.
        track = m_handsAnimState.SetAnimation(0, m_state == PeekState.Top ? m_settings.m_peekTopStop : m_settings.m_peekBottomStop, false);
        m_handsAnimState.TimeScale = 1;

        if (m_showLabel)
        {
            // Waits while the label is active; nothing in this loop hides it, so the flow stays
            // here until the label is made inactive.
            while (m_incorrectLabel.activeInHierarchy)
            {
                yield return null;
            }
        }
        
        // Tutorial mode inserts a "practice" phase before the result phase.
        if (m_tutorialMode)
        {
            yield return m_settings.techPhaseController.CompletedPhase("practice");
        }

        // The result phase is "peek-success" when m_deck[0] and m_deck[0, true] are both Tracked,
        // otherwise "peek-fail"; the component then disables itself, ending the technique.
        var fail = m_deck[0].cardState == CardState.Tracked && m_deck[0, true].cardState == CardState.Tracked;
        yield return m_settings.techPhaseController.CompletedPhase(fail ? "peek-success" : "peek-fail");
        // Run Technique (OneShot)
        enabled = false;
    }

    private IEnumerator PeekChange()
    {
        // currentState starts at Idle, so nothing happens until PeekTopBottom sets a side; each
        // change in m_state is handled once.
        var currentState = PeekState.Idle;
        var track = m_handsAnimState.GetCurrent(0);
        
        while (true)
        {
            if (currentState != m_state)
            {
                // Clearing m_readyStartTimer stops delayTimer in PeekTopBottom from growing until
                // the new side's animation starts.
                m_readyStartTimer = false;
                
                // The new state is recorded before handling, so an interruption during the rewind
                // below shows up as a fresh difference on the next check.
                currentState = m_state;

                bool skip;

                switch (m_state)
                {
                    // Idle rewinds the frozen current track toward frame zero by one frame's delta
                    // time per frame, and stops early if the player picks a side.
                    case PeekState.Idle:
                        track = m_handsAnimState.GetCurrent(0);

                        m_handsAnimState.TimeScale = 0;
                    
                        while (true)
                        {
                            // Clamping to 0 lets the equality test below end the rewind exactly at
                            // zero.
                            track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);
                        
                            if (track.TrackTime == 0)
                            {
                                break;
                            }

                            yield return null;

                            if (m_state != PeekState.Idle)
                                break;
                        }
                        
                        break;
                    
                    // Bottom first rewinds any partly played animation to zero; if the state
                    // changes during the rewind, skip is set and continue jumps straight back to
                    // the state check without yielding, so the new state is handled on the same
                    // frame.
                    case PeekState.Bottom:
                        track = m_handsAnimState.GetCurrent(0);
                        
                        m_handsAnimState.TimeScale = 0;
                        skip = false;

                        if (track.TrackTime != 0)
                        {
                            while (true)
                            {
                                track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);
                        
                                if (track.TrackTime == 0)
                                {
                                    break;
                                }

                                yield return null;
                                if (m_state != PeekState.Bottom)
                                {
                                    skip = true;
                                    break;
                                }
                            }
                        }
                        if (skip) continue;

                        // After the rewind the bottom peek plays at normal speed with the first
                        // card's region on the attachment, and m_readyStartTimer lets
                        // PeekTopBottom start counting its delay.
                        m_readyStartTimer = true;
                        
                        m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
                        m_handsAnimState.TimeScale = 1;
                        
                        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[0]]);
                        break;
                    
                    // Top uses the same rewind as Bottom, but an interrupted rewind leaves the
                    // switch through the !skip guard, and the loop then re-checks m_state on its
                    // next pass.
                    case PeekState.Top:
                        track = m_handsAnimState.GetCurrent(0);
                        
                        m_handsAnimState.TimeScale = 0;
                        skip = false;
                        
                        if (track.TrackTime != 0)
                        {
                            while (true)
                            {
                                track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);

                                if (track.TrackTime == 0)
                                {
                                    break;
                                }

                                yield return null;
                                
                                if (m_state != PeekState.Top)
                                {
                                    skip = true;
                                    break;
                                }
                            }
                        }

                        if (!skip)
                        {
                            m_readyStartTimer = true;
                        
                            // Plays the top peek animation at normal speed and shows the last card
                            // on the attachment.
                            m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
                            m_handsAnimState.TimeScale = 1;
                        
                            m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
                        }
                        break;
                }
            }
            else
            {
                // With no change, yields one frame before checking again.
                yield return null;
            }
        }
    }
    private IEnumerator PalmBottom()
    {
        // Before the palm, the hands are rewound to frame zero at real-time speed with TimeScale
        // 0, using the same clamped subtraction as the peek rewinds.
        var track = m_handsAnimState.GetCurrent(0);
        m_handsAnimState.TimeScale = 0;
        
        while (true)
        {
            // Each frame takes delta time off TrackTime, clamped to the range 0 to AnimationEnd.
            track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);
            
            if (track.TrackTime == 0)
            {
                break;
            }

            yield return null;
        }

        // Both mini cards fade out and the shared palmed-card flag is raised while the press
        // slider runs.
        m_topTrackCardUI.DOFade(0, 0.01f);
        m_bottomTrackCardUI.DOFade(0, 0.01f);
        
        suspicionSystem.StartTiming();
        
        if (m_settings.m_palmedCard != null)
        {
            m_settings.m_palmedCard.value = true;
        }

        // The slider must be active before its RectTransform width is read for the window layout.
        m_sliderObject.gameObject.SetActive(true);

        var sliderSizeP = m_sliderObject.gameObject.GetComponent<RectTransform>();
        var width = sliderSizeP.sizeDelta.x;
        
        // get correct range of slider
        var correctRng = UnityEngine.Random.Range(m_settings.m_minCorrectRange, m_settings.m_maxCorrectRange);
        // correctRng is the half-width of the window and correctCenter its center, both drawn from
        // settings ranges. Example: width 400, correctRng 0.1 and correctCenter 0.5 give
        // correctMinPos 160, correctMaxPos 240 and chosenX 160, so the window rect gets offsets
        // 160 and -160, and presses between slider values 0.4 and 0.6 count as well timed.
        var correctCenter = UnityEngine.Random.Range(m_settings.m_minimumRange, m_settings.m_maximumRange);

        // Set the visual based on the calculated ranges
        var correctMinPos = width * (correctCenter - correctRng);
        var correctMaxPos = width * (correctCenter + correctRng);
        var chosenX = width - correctMaxPos;
        
        // Determine prime zone for reference
        var minimalPerfectTime = correctCenter - correctRng;
        var maximumPerfectTime = correctCenter + correctRng;
        
        m_correctSpaceTransform.offsetMin = m_correctSpaceTransform.offsetMin.NewX(correctMinPos);
        m_correctSpaceTransform.offsetMax = m_correctSpaceTransform.offsetMax.NewX(-chosenX);
        // The pointer image is enabled and the slider reset to 0 before timing starts.
        m_sliderPointer.enabled = true;
        
        m_sliderObject.gameObject.SetActive(true);
        m_sliderObject.value = 0;
        
        // Clears both press flags so only a press that starts during the slider stops it; a button
        // already held from the drag does not count.
        m_inputPress = false;
        m_validationButtonPress = false;
        
        suspicionSystem.StopTiming();
        m_interaction.Deactivate();

        if (m_controllerInputDevice)
        {
            m_controllerPressUI.SetActive(true);
        }

        var timer = 0f;
        // timer advances by delta time over m_sliderCompletionTime, so with 2 s it reaches 1 after
        // about 2 s; a press breaks out with the current value, otherwise the loop ends just above
        // 1.
        while (timer <= 1)
        {
            timer += Time.deltaTime / m_settings.m_sliderCompletionTime;

            m_sliderObject.value = timer;
            
            if (m_validationButtonPress || m_inputPress)
            {
                break;
            }
            yield return null;
        }

        m_controllerPressUI.SetActive(false);

        m_sliderObject.gameObject.SetActive(false);

        var clumsy = false;
        TrackEntry handTrack;
        // A timer inside the window plays the clean palm animation and raises the well-timed event
        // if set; anything else is clumsy: it raises the missed event if set, adds
        // m_suspicionPerMistake through the suspicion system and plays the clumsy animation.
        if (timer <= maximumPerfectTime && timer >= minimalPerfectTime)
        {
            // well timed
            if(m_settings.m_qteFeedbackWellTimedEvent != null)
                m_settings.m_qteFeedbackWellTimedEvent.Raise();
            
            // The returned entry is kept so the coroutine can later wait for this animation to
            // complete.
            handTrack = m_handsAnimState.SetAnimation(0, m_settings.m_palmBottomAnim, false);
        }
        else
        {
            // badly timed
            clumsy = true;
            if(m_settings.m_qteFeedbackMissedEvent != null)
                m_settings.m_qteFeedbackMissedEvent.Raise();
            suspicionSystem.Mistake(m_settings.m_suspicionPerMistake);
            handTrack = m_handsAnimState.SetAnimation(0, m_settings.m_palmBottomClumsyAnim, false);
        }
        
        // Get before top card Card (taken out of deck before swap)
        Card beforeTopCard = null;
        // With a cut index from 1 to Count - 2, that card is taken out now and put back after the
        // shuffle; for example, index 10 in a 52-card deck removes the eleventh card.
        var useBefore = m_cardIndexToCutFor > 0 && m_cardIndexToCutFor < m_deck.Count - 1;
        if (useBefore)
        {
            beforeTopCard = m_deck.Take(m_cardIndexToCutFor);
        }
        
        // Check if face card
        if ((m_deck[0].value & CardValue.Face) == 0 && failedTechniqueVar != null && !failedTechniqueVar.value)
            failedTechniqueVar.value = true;
        
        // Get all tracked cards
        var trackedCards = new List<Card>();
        // The check above raises failedTechniqueVar when m_deck[0] lacks the Face flag. This loop
        // takes cards from index 0 while they are Tracked, and its bound is re-evaluated as the
        // deck shrinks. Example: 52 cards with three Tracked at the front: i of 0, 1 and 2 take
        // them (Count 51, 50, 49), and at i of 3 the untracked card stops the loop.
        for (var i = 0; i < m_deck.Count - 1;i++)
        {
            if (m_deck[0].cardState != CardState.Tracked)
            {
                break;
            }
            trackedCards.Add(m_deck.Take(0));
        }

        // If no tracked card is found take 1 card off the deck
        if (trackedCards.Count == 0)
        {
            // With nothing Tracked, the first card is taken, so at least one card is palmed.
            trackedCards.Add(m_deck.Take(0));
        }

        // Swap palmed card with calculated on top
        m_deck.Shuffle();
        // After the shuffle the cut card is added at the end of the deck.
        if (useBefore)
        {
            m_deck.Add(beforeTopCard);
        }

        // Inserting from the last collected card back to the first restores their order: A then B
        // collected are inserted as B at 0, then A at 0, giving A, B again, each re-marked
        // Tracked.
        for (var i = trackedCards.Count - 1; i >= 0; i--)
        {
            m_deck.Insert(0, trackedCards[i]);
            m_deck[0].SetState(CardState.Tracked);
        }

        // Progress Animation
        m_handsAnimState.TimeScale = 1;
        // Plays the palm animation until m_stealEvent fires, then freezes it while the steal phase
        // runs.
        yield return new WaitForSpineEvent(m_handsAnimState, m_settings.m_stealEvent, true);
        // Frozen here; it resumes only after the steal phase completes.
        m_handsAnimState.TimeScale = 0;
        
        // m_contextCard holds the first card, the front palmed card after the reinsertion, during
        // the steal phases.
        m_settings.m_contextCard.value = m_deck[0];

        // Question for lose/win
        yield return m_settings.techPhaseController.CompletedPhase(clumsy ? "clumsy-steal" : "steal");

        // Continue Animation
        m_handsAnimState.TimeScale = 1;
        // Waits for the rest of the palm animation before the "cut" phase.
        yield return new WaitForSpineAnimationComplete(handTrack);

        // Question Cut
        yield return m_settings.techPhaseController.CompletedPhase("cut");

        // With PeekAfterSteal the flow returns to InteractionDetection for a second peek, without
        // the "start" phase and without steal loaders; otherwise the technique ends here.
        if (PeekAfterSteal)
        {
            m_secondPeeking = true;
            StartCoroutine(InteractionDetection());   
        }
        else
        {
            // Run Technique (OneShot)
            enabled = false;
        }
    }
    
    private IEnumerator PalmTop()
    {
        // Mirrors PalmBottom for the last card: the same rewind, slider and timing check, but with
        // the top animations and the deck rearranged at the other end.
        var track = m_handsAnimState.GetCurrent(0);
        m_handsAnimState.TimeScale = 0;
        
        while (true)
        {
            // Same clamped rewind to frame zero as in PalmBottom.
            track.TrackTime = Mathf.Clamp(track.TrackTime - Time.deltaTime, 0, track.AnimationEnd);
            
            if (track.TrackTime == 0)
            {
                break;
            }

            yield return null;
        }
        
        m_topTrackCardUI.DOFade(0, 0.01f);
        m_bottomTrackCardUI.DOFade(0, 0.01f);
        suspicionSystem.StartTiming();
        
        if (m_settings.m_palmedCard != null)
        {
            m_settings.m_palmedCard.value = true;
        }

        m_sliderObject.gameObject.SetActive(true);

        var sliderSizeP = m_sliderObject.gameObject.GetComponent<RectTransform>();
        var width = sliderSizeP.sizeDelta.x;
        
        // get correct range of slider
        var correctRng = UnityEngine.Random.Range(m_settings.m_minCorrectRange, m_settings.m_maxCorrectRange);
        var correctCenter = UnityEngine.Random.Range(m_settings.m_minimumRange, m_settings.m_maximumRange);

        // Set the visual based on the calculated ranges
        var correctMinPos = width * (correctCenter - correctRng);
        var correctMaxPos = width * (correctCenter + correctRng);
        var chosenX = width - correctMaxPos;
        
        // Determine prime zone for reference
        var minimalPerfectTime = correctCenter - correctRng;
        var maximumPerfectTime = correctCenter + correctRng;
        
        m_correctSpaceTransform.offsetMin = m_correctSpaceTransform.offsetMin.NewX(correctMinPos);
        m_correctSpaceTransform.offsetMax = m_correctSpaceTransform.offsetMax.NewX(-chosenX);
        m_sliderPointer.enabled = true;
        
        m_sliderObject.gameObject.SetActive(true);
        m_sliderObject.value = 0;
        
        m_inputPress = false;
        m_validationButtonPress = false;
        
        suspicionSystem.StopTiming();
        m_interaction.Deactivate();

        if (m_controllerInputDevice)
        {
            m_controllerPressUI.SetActive(true);
        }

        var timer = 0f;
        while (timer <= 1)
        {
            timer += Time.deltaTime / m_settings.m_sliderCompletionTime;

            m_sliderObject.value = timer;
            
            if (m_validationButtonPress || m_inputPress)
            {
                break;
            }
            yield return null;
        }

        m_controllerPressUI.SetActive(false);

        m_sliderObject.gameObject.SetActive(false);

        var clumsy = false;
        TrackEntry handTrack;
        // The same window test as PalmBottom, choosing between m_palmTopAnim and
        // m_palmTopClumsyAnim.
        if (timer <= maximumPerfectTime && timer >= minimalPerfectTime)
        {
            // perfect timed
            if(m_settings.m_qteFeedbackWellTimedEvent != null)
                m_settings.m_qteFeedbackWellTimedEvent.Raise();
            
            handTrack = m_handsAnimState.SetAnimation(0, m_settings.m_palmTopAnim, false);
        }
        else
        {
            // badly timed
            clumsy = true;
            if (m_settings.m_qteFeedbackMissedEvent != null)
                m_settings.m_qteFeedbackMissedEvent.Raise();
            suspicionSystem.Mistake(m_settings.m_suspicionPerMistake);
            handTrack = m_handsAnimState.SetAnimation(0, m_settings.m_palmTopClumsyAnim, false);
        }
        
        // Get before top card Card (taken out of deck before swap)
        Card beforeTopCard = null;
        // The cut card is taken the same way as in PalmBottom but reinserted at index 0 after the
        // shuffle.
        var useBefore = m_cardIndexToCutFor > 0 && m_cardIndexToCutFor < m_deck.Count - 1;
        if (useBefore)
        {
            beforeTopCard = m_deck.Take(m_cardIndexToCutFor);
        }
        
        // Check if face card
        if ((m_deck[m_deck.Count - 1].value & CardValue.Face) == 0 && failedTechniqueVar != null && !failedTechniqueVar.value)
            failedTechniqueVar.value = true;

        // Get all tracked cards
        var trackedCards = new List<Card>();
        // The face check above uses the last card. Cards are then taken from the end while the
        // last one is Tracked, and i only bounds the count. Example: with the last two of 52 cards
        // Tracked, trackedCards holds the card from index 51, then the one from index 50, and
        // Count drops to 50.
        for (var i = m_deck.Count - 1; i >= 0;i--)
        {
            if (m_deck[m_deck.Count - 1].cardState != CardState.Tracked)
            {
                break;
            }
            // Each Take removes the current last card, so the next check sees the new last card.
            trackedCards.Add(m_deck.Take(m_deck.Count - 1));
        }

        // If no tracked card is found take 1 card off the deck
        if (trackedCards.Count == 0)
        {
            // With nothing Tracked, the card at index 0 is taken.
            trackedCards.Add(m_deck.Take(0));
        }
        
        // Swap palmed card with calculated on top
        m_deck.Shuffle();
        if (useBefore)
        {
            m_deck.Insert(0, beforeTopCard);   
        }

        // Add bottom to index of card count, no - 1, since unity indexes start at 0 and not 1
        var botIndex = m_deck.Count;
        // botIndex starts at the post-shuffle Count, so each Add lands at botIndex and is
        // re-marked Tracked; adding from the end of the list back restores order, so a list of X
        // then Y is added as Y, then X, and X is last again.
        for (var i = trackedCards.Count - 1; i >= 0; i--)
        {
            m_deck.Add(trackedCards[i]);
            m_deck[botIndex].SetState(CardState.Tracked);
            botIndex += 1;
        }

        // Progress Animation
        m_handsAnimState.TimeScale = 1;
        // Watch for sound and particle queues
        yield return new WaitForSpineEvent(m_handsAnimState, m_settings.m_stealEvent, true);
        m_handsAnimState.TimeScale = 0;
        
        // m_contextCard comes from the two-argument indexer m_deck[0, true] here, rather than from
        // m_deck[0] as in PalmBottom.
        m_settings.m_contextCard.value = m_deck[0, true];
        
        // Question for lose/win
        yield return m_settings.techPhaseController.CompletedPhase(clumsy ? "clumsy-steal" : "steal");

        // Continue Animation
        m_handsAnimState.TimeScale = 1;
        // Waits for the rest of the palm animation before the "cut" phase.
        yield return new WaitForSpineAnimationComplete(handTrack);

        // Question Cut
        yield return m_settings.techPhaseController.CompletedPhase("cut");

        // The same choice between a second peek and ending as in PalmBottom.
        if (PeekAfterSteal)
        {
            m_secondPeeking = true;
            StartCoroutine(InteractionDetection());
        }
        else
        {
            // Ends the technique when no second peek is required.
            enabled = false;
        }
    }

    /// <summary>
    /// Method that exits the technique.
    /// </summary>
    public void ExitTechnique()
    {
        // Clears the icons and the interaction, then disables the component; coroutines started on
        // it are not stopped here.
        ClearIcons();
        
        m_interaction.Deactivate();
        enabled = false;
    }
    
    /// <summary>
    /// Method that runs the tutorial explanation enumerator.
    /// </summary>
    /// <returns>Returns the tutorial explanation enumerator.</returns>
    private IEnumerator TutorialExplanation()
    {
        // Runs a scripted demonstration: peek the top, pause on "topPeek", rewind, peek the
        // bottom, pause on "bottomPeek", rewind, then hand over to the interactive flow.
        yield return m_settings.techPhaseController.CompletedPhase("run");
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
        
        var track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        // Plays at normal speed, unlike the frozen pose set by Run.
        m_handsAnimState.TimeScale = 1;

        yield return new WaitForSpineAnimationComplete(track);
            
        m_topTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[m_deck.Count - 1], true);
        m_topTrackCardUI.DOFade(1, 0.01f);

        yield return m_settings.techPhaseController.CompletedPhase("topPeek");
        
        // Restarting the animation frozen and setting TrackTime to AnimationEnd lets the loop
        // below play it backwards; for example, a 0.8 s animation takes about 0.8 s to rewind.
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;

        // timer is lowered by delta time each frame and written back to TrackTime until it reaches
        // zero.
        var timer = track.AnimationEnd;
        track.TrackTime = timer;

        while (true)
        {
            timer -= Time.deltaTime;
            
            if (timer <= 0)
            {
                timer = 0;
                break;
            }

            track.TrackTime = timer;
            
            yield return null;
        }
        
        // The bottom peek shows the first card on the attachment.
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        m_handsAnimState.TimeScale = 1;
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[0]]);

        yield return new WaitForSpineAnimationComplete(track);
            
        // After the bottom peek completes, the first card's face appears on the bottom mini card.
        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[0], true);
        m_bottomTrackCardUI.DOFade(1, 0.01f);
        
        // Pauses on this phase before the bottom peek is rewound.
        yield return m_settings.techPhaseController.CompletedPhase("bottomPeek");
        
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        m_handsAnimState.TimeScale = 0;
        
        timer = track.AnimationEnd;
        track.TrackTime = timer;

        while (true)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                timer = 0;
                break;
            }

            track.TrackTime = timer;

            yield return null;
        }
        
        // Once the demonstration rewinds, the "end" phase runs before the mini cards are reset.
        yield return m_settings.techPhaseController.CompletedPhase("end");

        // Both mini cards return to the unknown card back at 0.6 alpha before the player tries for
        // real.
        m_topTrackCardUI.sprite = m_settings.m_miniCards.backCardSprite;
        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.backCardSprite;
        m_topTrackCardUI.DOFade(0.6f, 0.01f);
        m_bottomTrackCardUI.DOFade(0.6f, 0.01f);
        
        // Starts the interactive flow, which still awaits the "start" phase because
        // m_secondPeeking is false.
        StartCoroutine(InteractionDetection());
    }
    
    /// <summary>
    /// Method that runs the haymow explanation enumerator. (Detection Tutorial)
    /// </summary>
    /// <returns>Returns the haymow explanation enumerator.</returns>
    private IEnumerator HaymowHelpExplanation()
    {
        // Demonstrates detection with chosen cards: two Aces are moved to the deck's ends and
        // peeked, then two low cards after the "lowCards" phase.
        yield return m_settings.techPhaseController.CompletedPhase("run");
        
        // Take two Aces and put them on top and bottom
        Card sampleCard1 = null;
        Card sampleCard2 = null;

        // Scans from the end downward, taking up to two Aces; going downward means removing at i
        // does not shift the indices still to visit.
        for (var i = m_deck.Count - 1; i >= 0; i--)
        {
            if (m_deck[i].value == CardValue.Ace)
            {
                if (sampleCard1 == null)
                {
                    // The first match, the one nearest the end, is kept as sampleCard1.
                    sampleCard1 = m_deck.Take(i);
                }
                else
                {
                    sampleCard2 = m_deck.Take(i);
                }
            }

            if (sampleCard1 != null && sampleCard2 != null)
            {
                break;
            }
        }

        // sampleCard1 goes to index 0 and sampleCard2 to the end, so both peeks in the
        // demonstration reveal an Ace.
        m_deck.Insert(0, sampleCard1);
        m_deck.Add(sampleCard2);
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
        
        var track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 1;

        yield return new WaitForSpineAnimationComplete(track);
            
        m_topTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[m_deck.Count - 1], true);
        m_topTrackCardUI.DOFade(1, 0.01f);
        
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;
        
        var timer = track.AnimationEnd;
        track.TrackTime = timer;

        while (true)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                timer = 0;
                break;
            }

            track.TrackTime = timer;

            yield return null;
        }
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        m_handsAnimState.TimeScale = 1;
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[0]]);

        yield return new WaitForSpineAnimationComplete(track);
            
        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[0], true);
        m_bottomTrackCardUI.DOFade(1, 0.01f);
        
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        m_handsAnimState.TimeScale = 0;
        
        timer = track.AnimationEnd;
        track.TrackTime = timer;

        while (true)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                timer = 0;
                break;
            }

            track.TrackTime = timer;

            yield return null;
        }

        // After the "lowCards" phase the same downward scan moves two cards valued Two, Three or
        // Four to the ends, and the demonstration repeats.
        yield return m_settings.techPhaseController.CompletedPhase("lowCards");

        sampleCard1 = null;
        sampleCard2 = null;

        for (var i = m_deck.Count - 1; i >= 0; i--)
        {
            if (m_deck[i].value == CardValue.Two || m_deck[i].value == CardValue.Three || m_deck[i].value == CardValue.Four)
            {
                if (sampleCard1 == null)
                {
                    sampleCard1 = m_deck.Take(i);
                }
                else
                {
                    sampleCard2 = m_deck.Take(i);
                }
            }

            if (sampleCard1 != null && sampleCard2 != null)
            {
                break;
            }
        }
        
        m_deck.Insert(0, sampleCard1);
        m_deck.Add(sampleCard2);
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
        
        // Same top peek, reverse and bottom peek sequence as for the Aces, now with the low cards.
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 1;

        yield return new WaitForSpineAnimationComplete(track);
            
        m_topTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[m_deck.Count - 1], true);
        m_topTrackCardUI.DOFade(1, 0.01f);
        
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
        m_handsAnimState.TimeScale = 0;
        
        timer = track.AnimationEnd;
        track.TrackTime = timer;

        while (true)
        {
            timer -= Time.deltaTime;

            if (timer <= 0)
            {
                timer = 0;
                break;
            }

            track.TrackTime = timer;

            yield return null;
        }
        track = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        m_handsAnimState.TimeScale = 1;
        
        m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton).SetRegion(CardAtlasRegions.instance[m_deck[0]]);

        yield return new WaitForSpineAnimationComplete(track);
            
        m_bottomTrackCardUI.sprite = m_settings.m_miniCards.GetMiniCardSprite(m_deck[0], true);
        m_bottomTrackCardUI.DOFade(1, 0.01f);
        
        // Holds the low cards on screen for one second before the "end" phase; this flow neither
        // starts the interactive flow nor disables the component.
        yield return new WaitForSeconds(1f);
        yield return m_settings.techPhaseController.CompletedPhase("end");
    }

    /// <summary>
    /// Method that runs the preview enumerator.
    /// </summary>
    /// <returns>Returns the preview explanation enumerator.</returns>
    private IEnumerator Preview()
    {
        // Plays a non-interactive preview: a bottom peek, its reversal, an optional palm and an
        // optional second peek on the last card, with a phase between steps.
        yield return m_settings.techPhaseController.CompletedPhase("start");
        
        m_handsAnimState.TimeScale = 1;

        var attachment = m_handsSkeleton.Skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, m_handsSkeleton.Skeleton);

        // The first card goes on the attachment for the bottom peek.
        attachment.SetRegion(CardAtlasRegions.instance[m_deck[0]]);
        var entry = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBottomAnim, false);
        
        yield return new WaitForSpineAnimationComplete(entry);
        
        yield return m_settings.techPhaseController.CompletedPhase("preview-peek");
        // The entry is frozen through its own TimeScale, and its TrackTime is walked back by delta
        // time each frame from where the animation finished.
        entry.TimeScale = 0;
        var timer = entry.TrackTime;

        while (timer > 0)
        {
            // TrackTime is written before the yield and timer is lowered after it, so each frame
            // shows the previous value.
            entry.TrackTime = timer;

            yield return null;

            timer -= Time.deltaTime;
        }
        
        // Runs once the bottom peek has been reversed.
        yield return m_settings.techPhaseController.CompletedPhase("preview-peek-end");
        
        // A palm animation is shown only when stealing is forced.
        if (m_forceStealCard)
        {
            entry = m_handsAnimState.SetAnimation(0, m_settings.m_palmBottomAnim, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }
        
        // The "cut" phase runs whether or not a palm was shown.
        yield return m_settings.techPhaseController.CompletedPhase("cut");

        if (PeekAfterSteal)
        {
            // The second peek shows the last card with the top peek animation, then rewinds it the
            // same way.
            attachment.SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
            
            entry = m_handsAnimState.SetAnimation(0, m_settings.m_peekingBubbleAnim, false);
            yield return new WaitForSpineAnimationComplete(entry);
            
            entry.TimeScale = 0;
            // The entry is frozen before this phase, so the revealed card stays in view while it
            // runs.
            yield return m_settings.techPhaseController.CompletedPhase("preview-second-peek");

            timer = entry.TrackTime;

            while (timer > 0)
            {
                entry.TrackTime = timer;

                yield return null;

                timer -= Time.deltaTime;
            }
        }
        
        // Ends the preview and disables the component.
        yield return m_settings.techPhaseController.CompletedPhase("end");
        
        // Run Technique (OneShot)
        enabled = false;
    }
}
