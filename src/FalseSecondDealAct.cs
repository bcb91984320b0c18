/*
 * Runs an interactive card deal around a table: Run resets per-run state, lays out opponents,
 * skins and card slots from the table data, then starts the HandDeal coroutine. HandDeal visits
 * each seat's placement in turn and, through CardInteraction, gives the player a timed window in
 * which InteractionDetection turns a gesture into a top, second or bottom deal; on timeout
 * AutoDealRoutine deals the top card. Outside preview mode a deal hands the card to a seat through
 * CardTossed and shows it with DisplayPlayerCard, and each deal starts GetNewCard, which sets
 * m_acceptInput again once the hand animation finishes. Dealing stops when the player's seat holds
 * the requested count.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using System;

using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using DG.Tweening;
using Spine.Unity;
using Spine;

/// <summary>
/// Gameplay runs in coroutines started from Run; Run sets enabled to true and EndTechnique sets it
/// to false, and both clear running coroutines with StopAllCoroutines first.
/// </summary>
public class FalseSecondDealAct : Technique
{
    private const int SWIPE_COUNT = 4;

    /// <summary>
    /// Bit flags, so several players can be combined with |; Run tests each bit separately with
    /// &amp;. Each value is a distinct power of two, so None (0) matches no test.
    /// </summary>
    [Flags]
    public enum FocussedPlayer
    {
        None = 0,
        Opponent = 1,
        Partner = 2,
        Player = 4,
        Custom = 8,
    }

    /// <summary>
    /// Bit flags passed to Run alongside FocussedPlayer; Flag is the only non-zero bit.
    /// </summary>
    [Flags]
    public enum FocusType
    {
        None = 0,
        Flag = 1,
    }

    // This struct contains all references for card positioning
    [System.Serializable]
    private struct PlayerCardPositions
    {
        public int playerIndex;
        /// <summary>
        /// Card objects shown at this seat; DisplayPlayerCard activates the first inactive one per
        /// dealt card, so list order is the order cards appear, and Run deactivates them all at the
        /// start.
        /// </summary>
        public List<GameObject> cardPosition;
        /// <summary>
        /// Point the hands controller turns to and the tossed card flies to; HandDeal deals to this
        /// seat only while this object is active in the hierarchy, and Run compares it with
        /// m_playerOrigin to find the player's entry.
        /// </summary>
        public Transform originPosition;
    }

    // Settings object, assigned by technique loader
    [InspectorButton("DebugRun")]
    [SerializeField] private FalseSecondDealSettings m_settings;

    // Spine references
    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_leftHandSkeleton;
    [SerializeField] private SkeletonAnimation m_rightHandSkeleton;
    /// <summary>
    /// Opponent skeletons indexed by opponent order (seats in table order with the player skipped),
    /// the same index used for m_playerPositionTransforms, m_opponentNamesText and
    /// m_playerHeadDisplays.
    /// </summary>
    [SerializeField] private SkeletonAnimation[] m_otherPlayersSkeleton;
    [SerializeField] private SkeletonAnimation m_tablePlayersSkeleton;
    /// <summary>
    /// Root transforms of the opponents; Run hides all of them and SetupSkin moves and shows one
    /// per opponent, so surplus entries stay hidden.
    /// </summary>
    [SerializeField] private Transform[] m_playerPositionTransforms;
    [SerializeField] private TextMeshPro[] m_opponentNamesText;

    // Spine state shortcuts
    private Spine.AnimationState m_leftAnimState { get { return m_leftHandSkeleton.AnimationState; } }
    /// <summary>
    /// Both shortcuts read through the skeletons each time, so they follow whatever AnimationState
    /// the SkeletonAnimation currently holds.
    /// </summary>
    private Spine.AnimationState m_rightAnimState { get { return m_rightHandSkeleton.AnimationState; } }

    // Spine facial skins
    private Skin m_leftPlayerSkin;
    /// <summary>
    /// Skins fetched for the player's hands in Run and applied before the setup pose is restored.
    /// </summary>
    private Skin m_rightPlayerSkin;

    // Input detection data
    [Header("Interactions")]
    [SerializeField] private Interaction m_interaction;
    /// <summary>
    /// Pressed-only interaction shown as the pulsing start button; HandDeal waits on it only when
    /// Run was called with cont false.
    /// </summary>
    [SerializeField] private Interactions.InteractionController m_initialInteraction;

    // Act specific UI support
    [Header("UI")]
    [SerializeField] private FalseSecondDealerDeckDisplayUI m_falseSecondDeckUI;
    /// <summary>
    /// Portrait sprites per opponent, filled from each talker's neutral portrait in Run.
    /// </summary>
    [SerializeField] private SpriteRenderer[] m_playerHeadDisplays;
    /// <summary>
    /// Timing labels per placement; m_labels, m_cardSignalCanvases and m_cardPlacementPositions
    /// share indices, so the label CardTossed picks must match the placement being dealt.
    /// </summary>
    [SerializeField] private List<TimingFeedbackController> m_labels;

    // Techniques
    private Cards m_deck;

    /// <summary>
    /// Card most recently removed from m_deck; CardTossed, or AutoDealRoutine in preview mode, adds
    /// it to a seat's hand.
    /// </summary>
    private Card m_takenCard;
    /// <summary>
    /// Shared table state; seat hands grow as cards are dealt, and the player's hand count decides
    /// when dealing stops.
    /// </summary>
    private TableDataRef m_tableData;

    /// <summary>
    /// Seat counter advanced by TrackCardPosition; it wraps to 0 at the seat count.
    /// </summary>
    private int m_dealIndex;
    /// <summary>
    /// Completed rounds; HandDeal waits for the round phase only once this is above zero.
    /// </summary>
    private int m_dealRound;
    /// <summary>
    /// Hand size the player's seat must reach before HandDeal finishes.
    /// </summary>
    private int m_cardsToDeal;
    /// <summary>
    /// Placement index where each sweep starts: 1 when the player is first, since placement 0 is
    /// the player's and is dealt after the last placement, otherwise 0.
    /// </summary>
    private int m_dealPosition;
    /// <summary>
    /// Placement being dealt; CardTossed uses it as the seat index after clamping, and
    /// DisplayPlayerCard maps it back to a placement.
    /// </summary>
    private int m_currentDealIndex;

    // Dealer controllers
    [Space]
    [SerializeField] private Transform m_handsController;
    /// <summary>
    /// Order must match seat order: with the player first, placement j is seat j; with the player
    /// last, Run moves the player's entry to the end.
    /// </summary>
    [SerializeField] private List<PlayerCardPositions> m_cardPlacementPositions;

    // Card placement transforms per max player count
    [SerializeField] private Transform[] m_beat5PlayerPositions;
    /// <summary>
    /// Opponent layouts per seat count; SetupSkin uses the 3-seat array for three seats, the 4-seat
    /// one for four, and the 5-seat one for any other count.
    /// </summary>
    [SerializeField] private Transform[] m_beat4PlayerPositions;
    [SerializeField] private Transform[] m_beat3PlayerPositions;

    /// <summary>
    /// Chosen by seat count the same way; only their length is read, and it sets how many placement
    /// sweeps HandDeal runs per pass of its outer loop.
    /// </summary>
    [SerializeField] private Transform[] m_beat5Positions;
    [SerializeField] private Transform[] m_beat4Positions;
    [SerializeField] private Transform[] m_beat3Positions;

    // Rendered card handle
    [Space]
    [SerializeField] private Transform m_tossCardTransform;
    /// <summary>
    /// Start pose for the tossed card; TossCard launches from here and DeactivateTossedCard returns
    /// the card to it.
    /// </summary>
    [SerializeField] private Transform m_tossCardTrackerStartPosition;
    /// <summary>
    /// Compared with the origin of placement 0 in Run to tell whether the player's placement is
    /// still first in the lists.
    /// </summary>
    [SerializeField] private Transform m_playerOrigin;

    // Card timing handles
    [Space]
    [SerializeField] private List<GameObject> m_cardSignalCanvases;

    // Gameplay flow controls
    [SerializeField] private int m_cardToDealDebug;
    /// <summary>
    /// Enables the drag-right or stick-right gesture that takes the second card from the top.
    /// </summary>
    [SerializeField] private bool m_allowSecondDeal;
    /// <summary>
    /// Enables the drag-left or stick-left gesture that takes the bottom card.
    /// </summary>
    [SerializeField] private bool m_allowBottomDeal;
    /// <summary>
    /// Only takes effect when m_clearStateOfDealtCards is false: dealt cards then gain the Stacked
    /// state.
    /// </summary>
    [SerializeField] private bool m_dealtCardsAreStacked;

    /// <summary>
    /// When true, each dealt card's state is reset to None just before it is taken, and stacking is
    /// skipped.
    /// </summary>
    [SerializeField] private bool m_clearStateOfDealtCards = true;

    /// <summary>
    /// Preview deals every card automatically around the table, skips suspicion, timing labels and
    /// card display, and writes hands directly.
    /// </summary>
    [SerializeField] private bool m_previewMode;
    /// <summary>
    /// Tutorial mode pauses timers and stops interaction coroutines while dialogue shows, runs one
    /// untimed demo deal, and explains paint-marked cards.
    /// </summary>
    [SerializeField] private bool m_dealTutorialMode;
    /// <summary>
    /// When set, Run moves the highest paint-marked face card to the top of the deck and does not
    /// start HandDeal.
    /// </summary>
    [SerializeField] private bool m_paintCardReminderMode;
    /// <summary>
    /// Skips waiting on the round phase between sweeps.
    /// </summary>
    [SerializeField] private bool m_ignoreRoundPhases;
    /// <summary>
    /// Auto deals complete the late-deal phase instead of the deal phase.
    /// </summary>
    [SerializeField] private bool m_useLateDealPhase;

    // Gameplay states
    private bool m_controllerInputDevice;
    /// <summary>
    /// Set when the pointer press starts and cleared on cancel; only HandDeal's first-input wait
    /// reads it.
    /// </summary>
    private bool m_pointerPressed;
    /// <summary>
    /// Gate shared by all coroutines: false while a card is in flight or a phase is running, true
    /// once GetNewCard has the next card in hand.
    /// </summary>
    private bool m_acceptInput;
    private bool m_controllerSecondDealButtonPress;
    /// <summary>
    /// Set by CardTossed when a card leaves the deck.
    /// </summary>
    private bool m_startTracking;

    /// <summary>
    /// True when seat 0 belongs to the player; otherwise the player's seat is taken to be the last
    /// one.
    /// </summary>
    private bool m_playerInFirstPosition;
    /// <summary>
    /// Set when InteractionDetection finishes a gesture deal; CardInteraction ends without an auto
    /// deal when it sees it.
    /// </summary>
    private bool m_interacted;
    /// <summary>
    /// Set as soon as a gesture is recognised, stopping CardInteraction's timeout and slider
    /// countdown while the deal animates.
    /// </summary>
    private bool m_interactionStarted;

    /// <summary>
    /// True when the current target is the player's placement: the player drop animation and
    /// deal-down event are used and no card is tossed.
    /// </summary>
    private bool m_playerTurn;

    /// <summary>
    /// True when Run was called with cont false, so HandDeal waits on the start button.
    /// </summary>
    private bool m_displayInitialButton;
    /// <summary>
    /// Starts true each run and is cleared by any automatic deal; EndTechnique publishes it.
    /// </summary>
    private bool m_onlyPerfectTiming;

    // Data based states
    private Slider m_activeSlider;
    /// <summary>
    /// Last joystick vector from the performed callback; it keeps its value until the next event,
    /// and tutorial dialogue zeroes it.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// Euler angles of the target placement's origin; TossCard starts the card rotated by their
    /// negation.
    /// </summary>
    private Vector3 m_cardToRotation;

    // Action controllers
    private GameplayInputActions m_inputActions;

    // Coroutines
    private IEnumerator m_labelRoutine;
    /// <summary>
    /// Running InteractionDetection and CardInteraction instances, kept so they can be stopped when
    /// dialogue appears or a new card interaction begins.
    /// </summary>
    private IEnumerator m_interactionRoutine;
    private IEnumerator m_cardInteractionRoutine;

    // Button states
    private bool m_dpadNorthButtonPress;
    /// <summary>
    /// D-pad hold states: true from performed until canceled, polled by InteractionDetection each
    /// frame.
    /// </summary>
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    #region accessors
    public override string TechniqueName { get { return "FalseSecondDeal"; } }

    /// <summary>
    /// Write-only switches set before Run; they change how Run and HandDeal behave for the next
    /// deal.
    /// </summary>
    public bool PaintCardReminder { set { m_paintCardReminderMode = value; } }

    public bool DealTutorialMode { set { m_dealTutorialMode = value; } }

    public bool ClearStateOfDealtCards { get { return m_clearStateOfDealtCards; } set { m_clearStateOfDealtCards = value; } }

    public bool DealtCardsAreStacked { get { return m_dealtCardsAreStacked; } set { m_dealtCardsAreStacked = value; } }

    public bool PreviewMode { set { m_previewMode = value; } }

    public bool AllowSecondDeal { get { return m_allowSecondDeal; } set { m_allowSecondDeal = value; } }

    public bool AllowBottomDeal { get { return m_allowBottomDeal; } set { m_allowBottomDeal = value; } }

    public bool IgnoreRoundPhase { set { m_ignoreRoundPhases = value; } }

    public bool UseLateDealPhase { set { m_useLateDealPhase = value; } }
    #endregion

    #region input action methods
    /// <summary>
    /// Subscribed to the gamepad left stick only.
    /// </summary>
    protected void OnPointerUpdate(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// Subscribed for the pointer scheme when the press starts; the matching cancel handler clears
    /// the flag.
    /// </summary>
    protected void OnPointerPress(InputAction.CallbackContext ctx)
    {
        m_pointerPressed = true;
    }

    protected void OnPointerCancelled(InputAction.CallbackContext ctx)
    {
        m_pointerPressed = false;
    }

    protected void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = true;
    }

    protected void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = true;
    }

    protected void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = true;
    }

    protected void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = true;
    }

    protected void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = false;
    }

    protected void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = false;
    }

    protected void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = false;
    }

    protected void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = false;
    }
    #endregion

    /// <summary>
    /// Chooses one input scheme at enable time and subscribes only its handlers; _OnDisable reads
    /// the same flag, so it removes exactly the handlers added here.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();

        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        // Both maps are registered whatever the scheme; only the handler subscriptions differ.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed += OnPointerUpdate;
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerPress.started += OnPointerPress;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerCancelled;
        }
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnPointerUpdate;
            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerPress.started -= OnPointerPress;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerCancelled;
        }
    }

    /// <summary>
    /// Caches the action wrapper; _OnEnable and _OnDisable dereference m_inputActions, so this must
    /// run before them.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    // Method callable via an inspector button debugger
    public void DebugRun()
    {
        // Builds a test deck: the first ace moves to the top, the top three and bottom cards are
        // marked Tracked, and the debug table's hands are emptied before Run deals
        // m_cardToDealDebug cards.
        Cards debugCards = new Cards();
        debugCards.FreshDeck(true);

        Card aceCard = null;

        for (int i = 0; i < debugCards.Count; i++)
        {
            if (debugCards[i].value == CardValue.Ace)
            {
                // Take removes the card at i and Add puts it at the end, the index every deal path
                // reads as the top card.
                aceCard = debugCards.Take(i);
                break;
            }
        }

        debugCards.Add(aceCard);

        // Indices Count-1, Count-2 and Count-3: the moved ace and the two cards below it.
        for (int i = 0; i < 3; i++)
        {
            debugCards[debugCards.Count - 1 - i].SetState(CardState.Tracked);
        }

        // Index 0 is the bottom card, the one a bottom deal takes.
        debugCards[0].SetState(CardState.Tracked);


        // Emptying the hands makes the player's hand count start at zero, so HandDeal's end check
        // counts only this run's cards.
        for (int i = 0; i < m_settings.m_tableDataDebug.value.seats.Length; i++)
        {
            m_settings.m_tableDataDebug.value.seats[i].hand.value.Clear();
        }

        for (int i = 0; i < debugCards.Count; i++)
        {
            // Any ace of diamonds gets Point00; if it is the ace moved to the top, the next step
            // overwrites it with Point01.
            if (debugCards[i].suit == Suit.Diamonds && debugCards[i].value == CardValue.Ace)
            {
                debugCards[i].markedPoints = CardMarkingData.Points.Point00;
            }
        }

        debugCards[debugCards.Count - 1].markedPoints = CardMarkingData.Points.Point01;

        // cont defaults to false, so the start button is shown.
        Run(debugCards, m_settings.m_tableDataDebug, m_cardToDealDebug);
    }

    /// <summary>
    /// Resets everything from a previous run, then starts HandDeal unless paint reminder mode is
    /// set. With cont true the start button is skipped and HandDeal waits for a first gesture
    /// instead. StopAllCoroutines here halts a previous run's coroutines before the shared flags
    /// are reset. tableData needs at least one seat, and the placement, label and canvas lists must
    /// not be empty, since index 0 of each is read.
    /// </summary>
    public void Run(Cards deck, TableDataRef tableData, int numberOfCardsToDeal, bool cont = false, FocussedPlayer focussedPlayer = FocussedPlayer.None, FocusType focusType = FocusType.None)
    {
        // Start the technique
        enabled = true;

        // Reset the status of the row fail trigger
        m_settings.hasFailedRhythm.value = false;

        // Stop the coroutines
        StopAllCoroutines();

        // Toggle once maintains value on few second deal methods via button
        m_displayInitialButton = !cont;

        // Store domain data
        m_deck = deck;
        m_tableData = tableData;

        // Store controller and action data
        m_cardsToDeal = numberOfCardsToDeal;

        // Store coroutines
        m_interactionRoutine = null;

        // Reset the initial button click interaction
        m_initialInteraction.FlushState();
        // Flushes the start button's state and hides it until HandDeal shows it again.
        m_initialInteraction.Deactivate();

        // Paint Reminder Adjustments
        if (m_paintCardReminderMode)
        {
            // Picks among paint-marked cards scanning from the bottom: the first marked card is
            // kept unless a later one ranks higher in Jack < Queen < King < Ace, and an ace found
            // first ends the scan. Example: marked Queen at 5, Jack at 12, King at 20 picks index
            // 20. A first marked card that is not a face card is never replaced. With no marked
            // card, cardIndex stays 0 and the bottom card moves to the top.
            Card card = null;
            int cardIndex = 0;

            for (int i = 0; i < m_deck.Count; i++)
            {
                if (m_deck[i].isPaintMarked)
                {
                    if (card == null)
                    {
                        card = m_deck[i];
                        cardIndex = i;

                        if (card.value == CardValue.Ace)
                        {
                            break;
                        }
                    }
                    else
                    {
                        Card currentCard = m_deck[i];

                        if (card.value == CardValue.Jack)
                        {
                            if (currentCard.value == CardValue.Queen ||
                                currentCard.value == CardValue.King ||
                                currentCard.value == CardValue.Ace)
                            {
                                card = currentCard;
                                cardIndex = i;
                            }
                        }
                        else if (card.value == CardValue.Queen)
                        {
                            if (currentCard.value == CardValue.King ||
                                currentCard.value == CardValue.Ace)
                            {
                                card = currentCard;
                                cardIndex = i;
                            }
                        }
                        else if (card.value == CardValue.King)
                        {
                            if (currentCard.value == CardValue.Ace)
                            {
                                card = currentCard;
                                cardIndex = i;
                            }
                        }
                    }
                }
            }

            // Moves the chosen card to the end of the list, the top card the next deal takes.
            Card removedCard = m_deck.Take(cardIndex);
            m_deck.Add(removedCard);
        }

        // UI assignment
        for (int i = 0; i < m_cardSignalCanvases.Count; i++)
        {
            // Countdown canvases stay hidden until CardInteraction shows the one for its
            // placement.
            m_cardSignalCanvases[i].SetActive(false);
        }

        // Cleared so no slider from the previous run is updated before CardInteraction picks one.
        m_activeSlider = null;

        // Setup deck UI
        m_falseSecondDeckUI.Setup(m_deck, m_deck.Count, AllowBottomDeal);

        // Store initial player skins
        m_leftPlayerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHandSkeleton.Skeleton);
        // Both hand skeletons take the skin fetched under the Player character name.
        m_rightPlayerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);

        // Apply skins
        m_leftHandSkeleton.Skeleton.SetSkin(m_leftPlayerSkin);
        m_rightHandSkeleton.Skeleton.SetSkin(m_rightPlayerSkin);

        // Apply slot setup pose
        m_leftHandSkeleton.Skeleton.SetSlotsToSetupPose();
        // Restoring the setup pose and then applying the current animation state puts the newly
        // skinned hands in their current pose at once.
        m_rightHandSkeleton.Skeleton.SetSlotsToSetupPose();

        // Set initial animation
        m_leftAnimState.Apply(m_leftHandSkeleton.Skeleton);
        m_rightAnimState.Apply(m_rightHandSkeleton.Skeleton);

        // Reset states
        m_acceptInput = false;
        // Input stays blocked until GetNewCard, started by HandDeal, finishes the first grab.
        m_startTracking = false;
        m_playerTurn = false;

        // Clear once perfect timing state
        m_onlyPerfectTiming = true;

        // Check if player in first position or last position within the deal
        m_playerInFirstPosition = m_tableData.value.seats[0].talker == m_settings.m_playerTalkerRef;

        // Swap back the lists and arrays for a second pass deal, this is too ensure the hands controller
        // Starts by looking at the player position in a false first deal scenario
        if (!m_playerInFirstPosition && (m_cardPlacementPositions[0].originPosition == m_playerOrigin))
        {
            // Moves element 0 of the three parallel lists to the end together, keeping indices
            // aligned. Example: placements [player, A, B, C] become [A, B, C, player], so
            // placement j is seat j when the player sits last. Because the test checks that
            // element 0 is the player's origin, calling Run again does not rotate a second time.
            GameObject cardSignalCanvas = m_cardSignalCanvases[0];
            m_cardSignalCanvases.Remove(cardSignalCanvas);
            m_cardSignalCanvases.Add(cardSignalCanvas);

            PlayerCardPositions tmpCardPositions = m_cardPlacementPositions[0];
            m_cardPlacementPositions.Remove(tmpCardPositions);
            m_cardPlacementPositions.Add(tmpCardPositions);

            TimingFeedbackController timingLabel = m_labels[0];
            m_labels.Remove(timingLabel);
            m_labels.Add(timingLabel);
        }

        // Set hand controller initial look at
        Vector3 handsControllerInitialLookPosition = m_playerInFirstPosition ?
            m_cardPlacementPositions[0].originPosition.position : m_cardPlacementPositions[m_cardPlacementPositions.Count - 1].originPosition.position;

        // Turns toward the player's placement: index 0 when first, the last index after the
        // rotation above.
        m_handsController.DOLookAt(handsControllerInitialLookPosition, m_settings.m_rotationSpeed, AxisConstraint.None, Vector3.forward);

        // Disable all labels from being on
        for (int i = 0; i < m_labels.Count; i++)
        {
            m_labels[i].DisableLabels();
        }

        // Deall indexer
        m_dealIndex = 0;
        m_dealRound = 0;

        // Store card position rotation
        m_cardToRotation = Vector3.zero;

        // Deal position index based on given conditions
        m_dealPosition = m_playerInFirstPosition ? 1 : 0;
        // Dealing starts at the first opponent placement; with the player first, placement 0 is
        // left for the end of each sweep.
        m_currentDealIndex = m_dealPosition;

        // Reset input state values
        m_interacted = false;

        // Disable player positions
        for (int i = 0; i < m_playerPositionTransforms.Length; i++)
        {
            // SetupSkin re-enables one transform per opponent, so entries left over from an
            // earlier, larger table stay hidden.
            m_playerPositionTransforms[i].gameObject.SetActive(false);
        }

        // Focus player flags
        if ((focussedPlayer & FocussedPlayer.Opponent) != 0)
        {
            Talker opponentTalker = (Talker)m_settings.m_opponentTalker;
        }

        if ((focussedPlayer & FocussedPlayer.Partner) != 0)
        {
            Talker partnerTalker = (Talker)m_settings.m_partnerTalker;
        }

        if ((focussedPlayer & FocussedPlayer.Player) != 0)
        {
            Talker playerTalker = (Talker)m_settings.m_playerTalker;
        }

        if ((focussedPlayer & FocussedPlayer.Custom) != 0)
        {
            Talker customTalker = (Talker)m_settings.m_customFocusTalker;
        }

        // Spawn index of the last placed opponent
        int spawnIndex = 0;

        // Local functional extenstion
        void SetupSkin(int indx, string skinName)
        {
            m_otherPlayersSkeleton[indx].Skeleton.SetSkin(skinName);
            // Random.Range with ints excludes the upper bound, so every idle animation index it
            // returns is valid.
            m_otherPlayersSkeleton[indx].AnimationState.SetAnimation(0, m_settings.m_opponentIdleAnim[UnityEngine.Random.Range(0, m_settings.m_opponentIdleAnim.Length)], true);

            // Three seats use the 3-seat layout, four the 4-seat one, and any other count the
            // 5-seat one.
            Transform[] currentPositions = tableData.value.seats.Length == 3 ? m_beat3PlayerPositions : tableData.value.seats.Length == 4 ? m_beat4PlayerPositions : m_beat5PlayerPositions;

            // Maps opponent order to a layout slot: the first opponent takes slot 0, the last
            // opponent (index seats - 2, as one seat is the player) takes the final slot, and any
            // other keeps its own index. Example: five seats, four opponents, a layout of length
            // 5: indices 0, 1, 2, 3 go to slots 0, 1, 2, 4. With three seats, opponent 1 is the
            // last and takes the final slot.
            int indexMultiplier = 0;

            // if index is 0 our multiplier is zero
            if (indx == 0)
            {
                indexMultiplier = 0;
            }
            // if index is the last opponent our multiplier is the last position
            else if (indx == tableData.value.seats.Length - 2)
            {
                indexMultiplier = currentPositions.Length - 1;
            }
            // if index is none of the above our multiplier correlates to the index
            else
            {
                indexMultiplier = indx;
            }

            int multiplier = indexMultiplier;

            // Store new spawn index
            spawnIndex = multiplier + 1;

            // Reset opponent position
            m_playerPositionTransforms[indx].SetPositionAndRotation(currentPositions[multiplier].position, currentPositions[multiplier].rotation);

            // Set active state
            m_playerPositionTransforms[indx].gameObject.SetActive(true);
        }

        // Assign the player skins found from the tables deal order
        int opponentIndexer = 0;

        // Walks seats in table order skipping the player, so opponentIndexer gives each opponent
        // the same index into names, portraits, skeletons and position transforms.
        for (int i = 0; i < tableData.value.seats.Length; i++)
        {
            if (tableData.value.seats[i].talker != m_settings.m_playerTalkerRef)
            {
                bool customSkinSet = false;

                m_opponentNamesText[opponentIndexer].text = tableData.value.seats[i].talker.actor.name;
                m_playerHeadDisplays[opponentIndexer].sprite = tableData.value.seats[i].talker.GetPortrait("neutral");

                // Takes the first skin entry whose character list contains this talker; if none
                // matches, the last entry's skin is used as the default, so m_characterSkinData
                // must not be empty.
                for (int j = 0; j < m_settings.m_characterSkinData.Count; j++)
                {
                    for (int k = 0; k < m_settings.m_characterSkinData[j].characterName.Length; k++)
                    {
                        if (tableData.value.seats[i].talker == m_settings.m_characterSkinData[j].characterName[k].value)
                        {
                            customSkinSet = true;
                            break;
                        }
                    }

                    if (customSkinSet)
                    {
                        SetupSkin(opponentIndexer, m_settings.m_characterSkinData[j].skinName);
                        opponentIndexer++;
                        break;
                    }
                }

                // If custom skin has not been set, assign the default value
                if (!customSkinSet)
                {
                    SetupSkin(opponentIndexer, m_settings.m_characterSkinData[m_settings.m_characterSkinData.Count - 1].skinName);
                    opponentIndexer++;
                }
            }
        }

        // Disable all cards
        for (int i = 0; i < m_cardPlacementPositions.Count; i++)
        {
            // All card slots start hidden so DisplayPlayerCard's first-inactive search begins at
            // slot 0 for every seat.
            for (int j = 0; j < m_cardPlacementPositions[i].cardPosition.Count; j++)
            {
                m_cardPlacementPositions[i].cardPosition[j].SetActive(false);
            }
        }

        // Apply idle animation
        m_leftAnimState.SetAnimation(0, m_settings.m_leftWaitAnim, true);
        // Idle poses shown until HandDeal plays the push animation.
        m_rightAnimState.SetAnimation(0, m_settings.m_rightHoldAnim, true);

        // Deactivate interaction display
        m_interaction.Deactivate();

        // Deactivate tossed card
        DeactivateTossedCard();

        // Start hand deal coroutine, specifically for deal of false first card
        if (!m_paintCardReminderMode)
        {
            // Paint reminder mode only prepares the deck, table and visuals; nothing is dealt.
            StartCoroutine(HandDeal());
        }
    }

    // This hand deal coroutine will deal the false first card and then wait for the interaction to deal the remaining hand without the false first.
    IEnumerator HandDeal()
    {
        // Setup animations + coroutine responsible for getting a new card as soon as the animation releases
        m_leftAnimState.SetAnimation(0, m_settings.m_leftPushAnim, false);
        // The left hand pushes the top card while the right hand shows no card; GetNewCard then
        // waits for the right track to finish before grabbing and setting m_acceptInput.
        m_rightAnimState.SetAnimation(0, m_settings.m_rightNoCardAnim, true);
        
        StartCoroutine(GetNewCard());

        // Wait for the deal phase before continuing
        yield return m_settings.techPhaseController.CompletedPhase("start");

        // Wait for the initial interaction to begin the deal
        if (m_displayInitialButton)
        {
            // Runs only after the start phase has completed; the pulsing prompt flag stays set for
            // the whole start-button wait.
            m_settings.m_pulsingInteractionDisplayed.value = true;
            m_initialInteraction.Activate(Interactions.InteractionFlags.Pressed);

            do
            {
                yield return null;
            }
            while (!m_initialInteraction.HasPressed);

            m_initialInteraction.Deactivate();
            m_settings.m_pulsingInteractionDisplayed.value = false;
        }
        else
        {
            // Without the start button, the first gesture itself begins the deal: the pointer
            // scheme needs a press and the scrolled interaction, the gamepad scheme needs the
            // stick beyond 0.1 or any D-pad press.
            if (!m_controllerInputDevice)
            {
                m_acceptInput = true;

                m_interaction.ActivateScrolled();
            }
            // Wait for the first input
            while (true)
            {
                // && binds tighter than ||, so this reads (pointer scheme and pressed) or (gamepad
                // and stick or D-pad active).
                if (!m_controllerInputDevice && m_pointerPressed ||
                    m_controllerInputDevice &&
                    (m_inputPosition.magnitude > 0.1f || m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress))
                {
                    break;
                }

                yield return null;
            }
        }

        // Start a loop until the complete table deal hand has been fullfilled
        bool initialStartup = true;

        // interactionActivated makes the tutorial's untimed demo deal happen once per HandDeal;
        // initialStartup makes the very first sweep iteration only clear itself, so dealing begins
        // on the second iteration.
        bool interactionActivated = false;

        // Table positions
        Transform[] beatPositions = m_tableData.value.seats.Length == 3 ? m_beat3Positions : m_tableData.value.seats.Length == 4 ? m_beat4Positions : m_beat5Positions;

        // onceReset lets the tutorial rewind the deal position once when input is found blocked;
        // overRideDeal and overrideValue make the sweep after the demo deal start one placement
        // later.
        bool onceReset = false;
        bool overRideDeal = false;
        int overrideValue = 0;

        // Each pass runs one placement sweep per entry of the beat array chosen by seat count,
        // then stops when the player's hand is full. Sweeps begun after the hand is full break out
        // at their first check.
        while (true)
        {
            if (m_dealTutorialMode)
            {
                // In tutorial mode nothing proceeds while input is blocked or dialogue shows;
                // dialogue also stops the running interaction coroutines so their timers and
                // gestures do not continue behind it.
                if (!m_acceptInput || m_settings.m_dialogueShowing.value)
                {
                    // If player dialogue is on screen, stop the interaction phases
                    if (m_settings.m_dialogueShowing.value)
                    {
                        if (m_cardInteractionRoutine != null)
                        {
                            StopCoroutine(m_cardInteractionRoutine);
                            m_cardInteractionRoutine = null;
                        }

                        if (m_interactionRoutine != null)
                        {
                            StopCoroutine(m_interactionRoutine);
                            m_interactionRoutine = null;
                        }
                    }

                    yield return null;

                    continue;
                }
            }

            if (m_previewMode)
            {
                // Preview walks placements in order, turning to each active origin and
                // auto-dealing one card, with no input or timing.
                for (int i = 0; i < m_cardPlacementPositions.Count; i++)
                {
                    bool notFirstAndShouldBreak = false;
                    int index = i;

                    m_playerTurn = false;

                    // With the player last, once i reaches the seat count the final placement, the
                    // player's, is dealt and the preview sweep ends. Example: with 4 seats, i = 4
                    // deals to the last placement and stops.
                    if (!m_playerInFirstPosition && index >= m_tableData.value.seats.Length)
                    {
                        index = m_cardPlacementPositions.Count - 1;
                        notFirstAndShouldBreak = true;
                        m_playerTurn = true;
                    }

                    if (m_cardPlacementPositions[index].originPosition.gameObject.activeInHierarchy)
                    {
                        m_handsController.DOLookAt(m_cardPlacementPositions[index].originPosition.position, m_settings.m_rotationSpeed, AxisConstraint.Z, Vector3.forward);

                        // Waits for the rotation tween plus 0.4 seconds before dealing.
                        yield return new WaitForSeconds(m_settings.m_rotationSpeed + 0.4f);

                        m_currentDealIndex = index;

                        yield return StartCoroutine(AutoDealRoutine(m_cardPlacementPositions[index].originPosition.position));

                        if (notFirstAndShouldBreak)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < beatPositions.Length; i++)
                {
                    // From the second round on, the second iteration of each pass waits on the
                    // round phase unless round phases are ignored.
                    if (i == 1)
                    {
                        if (m_dealRound > 0)
                        {
                            if (!m_ignoreRoundPhases)
                            {
                                yield return m_settings.techPhaseController.CompletedPhase("round");
                            }
                        }
                    }

                    if (!initialStartup)
                    {
                        if (!m_acceptInput || m_settings.m_dialogueShowing.value)
                        {
                            if (m_dealTutorialMode)
                            {
                                // The first time the tutorial finds input blocked or dialogue
                                // showing after startup, it rewinds to the first opponent
                                // placement, marks round 1, reopens input and ends this pass so
                                // the next pass begins cleanly.
                                if (!onceReset)
                                {
                                    onceReset = true;

                                    m_dealPosition = m_playerInFirstPosition ? 1 : 0;
                                    m_dealIndex = 0;
                                    m_dealRound = 1;

                                    m_acceptInput = true;

                                    break;
                                }
                            }
                        }

                        // One-time tutorial demo: only the first opponent's canvas is shown, the
                        // hands turn to it, and InteractionDetection runs directly with no
                        // timeout, so it waits until the player makes a gesture deal.
                        if (m_dealTutorialMode && !interactionActivated)
                        {
                            interactionActivated = true;

                            // Set deal start point
                            m_currentDealIndex = m_playerInFirstPosition ? 1 : 0;

                            for (int j = 0; j < m_cardSignalCanvases.Count; j++)
                            {
                                m_cardSignalCanvases[j].SetActive(j == (m_playerInFirstPosition ? 1 : 0));
                                if (j == (m_playerInFirstPosition ? 1 : 0)) { m_activeSlider = m_cardSignalCanvases[j].GetComponentInChildren<Slider>(); }
                                if (m_activeSlider != null) { m_activeSlider.value = m_settings.m_interactionTime; }
                            }

                            // Update card rotation
                            m_cardToRotation = m_cardPlacementPositions[m_playerInFirstPosition ? 1 : 0].originPosition.eulerAngles;

                            // Look at card position
                            m_handsController.DOLookAt(
                                m_cardPlacementPositions[m_playerInFirstPosition ? 1 : 0].originPosition.position,
                                m_settings.m_rotationSpeed,
                                AxisConstraint.Z,
                                Vector3.forward);

                            yield return new WaitForSeconds(m_settings.m_rotationSpeed);

                            // Objective text is set for the demo and cleared after it.
                            m_settings.m_objectiveText.value = "tap";

                            yield return StartCoroutine(InteractionDetection(m_cardPlacementPositions[m_playerInFirstPosition ? 1 : 0].originPosition.position));

                            m_settings.m_objectiveText.value = "";

                            // Hardset value due to possible interruption of the interaction, but data in the backround.
                            overRideDeal = true;
                            // The demo dealt the first opponent placement, so the next sweep
                            // starts one after it even if a tutorial rewind changed m_dealPosition
                            // meanwhile.
                            overrideValue = m_dealPosition + 1;

                            yield return m_settings.techPhaseController.CompletedPhase("deal");
                        }
                        else
                        {
                            // Dialogue in tutorial mode abandons this pass after stopping the
                            // interaction coroutines; the tutorial gate at the top of the loop
                            // then holds until dialogue closes.
                            if (m_settings.m_dialogueShowing.value && m_dealTutorialMode)
                            {
                                if (m_cardInteractionRoutine != null)
                                {
                                    StopCoroutine(m_cardInteractionRoutine);
                                    m_cardInteractionRoutine = null;
                                }

                                if (m_interactionRoutine != null)
                                {
                                    StopCoroutine(m_interactionRoutine);
                                    m_interactionRoutine = null;
                                }

                                break;
                            }

                            // A sweep gives one card to each placement from the start index to the
                            // end whose origin is active. Example: player first, 4 seats, 4 active
                            // placements: placements 1, 2, 3, then the player's 0. With 3 seats
                            // and placement 3 inactive: 1, 2, then 0.
                            for (int j = overRideDeal ? overrideValue : m_dealPosition; j < m_cardPlacementPositions.Count; j++)
                            {
                                // The override applies to one sweep start only.
                                overRideDeal = false;

                                if (m_settings.m_dialogueShowing.value && m_dealTutorialMode)
                                {
                                    if (m_cardInteractionRoutine != null)
                                    {
                                        StopCoroutine(m_cardInteractionRoutine);
                                        m_cardInteractionRoutine = null;
                                    }

                                    if (m_interactionRoutine != null)
                                    {
                                        StopCoroutine(m_interactionRoutine);
                                        m_interactionRoutine = null;
                                    }

                                    break;
                                }

                                // Outside tutorial mode dialogue only pauses the sweep.
                                if (m_settings.m_dialogueShowing.value)
                                {
                                    while (m_settings.m_dialogueShowing.value)
                                    {
                                        yield return null;
                                    }
                                }

                                // Stops the sweep once the player's seat (0 when first, else the
                                // last) holds m_cardsToDeal cards.
                                if (m_tableData.value.seats[m_playerInFirstPosition ? 0 : m_tableData.value.seats.Length - 1].hand.value.Count >= m_cardsToDeal)
                                {
                                    break;
                                }

                                // Scenario where the player is in the first position the last position would not have an active hand
                                if (m_playerInFirstPosition)
                                {
                                    // With the player first and the final placement inactive, the
                                    // player's card is dealt here so the sweep still ends with
                                    // placement 0; the active check below then skips the inactive
                                    // placement.
                                    if (j == m_cardPlacementPositions.Count - 1)
                                    {
                                        if (!m_cardPlacementPositions[j].originPosition.gameObject.activeInHierarchy)
                                        {
                                            m_playerTurn = true;
                                            m_currentDealIndex = 0;
                                            m_cardToRotation = Vector3.zero;

                                            // Each deal waits until GetNewCard has reopened input,
                                            // then turns and waits for the rotation tween before
                                            // the timed interaction.
                                            while (true)
                                            {
                                                if (m_acceptInput)
                                                {
                                                    break;
                                                }

                                                yield return null;
                                            }

                                            // Look at card position
                                            m_handsController.DOLookAt(
                                                m_cardPlacementPositions[0].originPosition.position,
                                                m_settings.m_rotationSpeed,
                                                AxisConstraint.None,
                                                Vector3.forward);

                                            yield return new WaitForSeconds(m_settings.m_rotationSpeed);

                                            m_cardInteractionRoutine = CardInteraction(0);

                                            yield return StartCoroutine(m_cardInteractionRoutine);
                                        }
                                    }
                                }

                                if (m_cardPlacementPositions[j].originPosition.gameObject.activeInHierarchy)
                                {
                                    // The player's placement is 0 when first and the last index
                                    // when last.
                                    m_playerTurn = j == (m_playerInFirstPosition ? 0 : m_cardPlacementPositions.Count - 1);
                                    m_currentDealIndex = j;
                                    m_cardToRotation = m_cardPlacementPositions[j].originPosition.eulerAngles;

                                    while (true)
                                    {
                                        if (m_acceptInput)
                                        {
                                            break;
                                        }

                                        yield return null;
                                    }

                                    // Look at card position
                                    m_handsController.DOLookAt(
                                        m_cardPlacementPositions[j].originPosition.position,
                                        m_settings.m_rotationSpeed,
                                        AxisConstraint.None,
                                        Vector3.forward);

                                    yield return new WaitForSeconds(m_settings.m_rotationSpeed);

                                    m_cardInteractionRoutine = CardInteraction(j);

                                    // Runs to completion: either a gesture deal or the timed-out
                                    // auto deal.
                                    yield return StartCoroutine(m_cardInteractionRoutine);

                                    // If we are in a position where we can assume the player is in our stand deck scenario and they are at the first crd position
                                    // Where they receive the second card in the deck after the bottom, we must deal the final card after the third deal it does not
                                    // Matter if the players position is first or last besides being last.
                                    if (m_playerInFirstPosition)
                                    {
                                        // After the final active placement, the player at
                                        // placement 0 receives the sweep's last card;
                                        // m_cardToRotation is zero because no card is tossed to
                                        // the player.
                                        if ((j + 1) == m_cardPlacementPositions.Count)
                                        {
                                            m_playerTurn = true;
                                            m_currentDealIndex = 0;
                                            m_cardToRotation = Vector3.zero;

                                            while (true)
                                            {
                                                if (m_acceptInput)
                                                {
                                                    break;
                                                }

                                                yield return null;
                                            }

                                            // Look at card position
                                            m_handsController.DOLookAt(
                                                m_cardPlacementPositions[0].originPosition.position,
                                                m_settings.m_rotationSpeed,
                                                AxisConstraint.None,
                                                Vector3.forward);

                                            yield return new WaitForSeconds(m_settings.m_rotationSpeed);

                                            m_cardInteractionRoutine = CardInteraction(0);

                                            yield return StartCoroutine(m_cardInteractionRoutine);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Stop initial setups
                        initialStartup = false;
                    }
                }
            }

            // Break when enough cards have been dealt
            if (m_tableData.value.seats[m_playerInFirstPosition ? 0 : m_tableData.value.seats.Length - 1].hand.value.Count >= m_cardsToDeal)
            {
                // Input stays closed through the end phase.
                m_acceptInput = false;
                break;
            }

            // Wait for next frame
            yield return null;
        }

        // End narrative phase
        yield return m_settings.techPhaseController.CompletedPhase("end");

        // EndTechnique stops all coroutines, this one included, after publishing the timing
        // result.
        EndTechnique();
    }

    /// <summary>
    /// Gives the player m_interactionTime seconds to start a gesture at placement index; if none
    /// starts in time, the card is auto-dealt as a miss. Once a gesture starts the timeout no
    /// longer applies and the routine waits for m_interacted.
    /// </summary>
    IEnumerator CardInteraction(int index)
    {
        // Update card interaction timer
        float cardInteractionTimer = 0.0f;

        // Stops a detector left from the previous placement so only one reads input.
        if (m_interactionRoutine != null)
        {
            StopCoroutine(m_interactionRoutine);
            m_interactionRoutine = null;
        }

        m_interactionStarted = false;
        m_interacted = false;

        // Start input interaction detector
        m_interactionRoutine = InteractionDetection(m_cardPlacementPositions[index].originPosition.position);
        // The detector runs alongside this countdown and reports through m_interactionStarted and
        // m_interacted.
        StartCoroutine(m_interactionRoutine);

        // Disable all canvas' accept the target using the current iteration index
        for (int i = 0; i < m_cardSignalCanvases.Count; i++)
        {
            // Only the target placement's canvas stays visible, and its slider becomes
            // m_activeSlider.
            m_cardSignalCanvases[i].SetActive(i == index);
            if (i == index) { m_activeSlider = m_cardSignalCanvases[i].GetComponentInChildren<Slider>(); }
            if (m_activeSlider != null) { m_activeSlider.value = m_settings.m_interactionTime; }
        }

        if (m_activeSlider != null)
        {
            // The slider counts down from full.
            m_activeSlider.maxValue = m_settings.m_interactionTime;
            m_activeSlider.value = m_settings.m_interactionTime;
        }

        // Wait for interaction timeout or an interaction
        while (true)
        {
            if (m_dealTutorialMode)
            {
                // Tutorial dialogue pauses the timer: the frame is skipped before deltaTime is
                // added.
                if (m_settings.m_dialogueShowing.value)
                {
                    yield return null;
                    continue;
                }
            }
            cardInteractionTimer += Time.deltaTime;

            // A finished gesture ends the routine with no auto deal; outside tutorial mode,
            // dialogue also ends it.
            if (m_interacted || m_settings.m_dialogueShowing.value)
            {
                yield break;
            }

            // Example: interaction time 1.5 s with no gesture: the slider shows 0.9 after 0.6 s
            // and the auto deal begins at 1.5 s.
            if (cardInteractionTimer >= m_settings.m_interactionTime && !m_interactionStarted)
            {
                break;
            }

            if (m_activeSlider != null && !m_interactionStarted)
            {
                m_activeSlider.value = m_settings.m_interactionTime - cardInteractionTimer;
            }

            yield return null;
        }

        if (m_activeSlider != null) { m_activeSlider.value = m_settings.m_interactionTime; }

        // Wait for default interaction
        if (m_interactionRoutine != null)
        {
            // The detector is stopped before the auto deal so a late gesture cannot take a second
            // card.
            StopCoroutine(m_interactionRoutine);
            m_interactionRoutine = null;
        }

        // AutoDealRoutine waits for its deal phase before this routine ends.
        yield return StartCoroutine(AutoDealRoutine(m_cardPlacementPositions[index].originPosition.position));

        m_cardInteractionRoutine = null;
    }

    /// <summary>
    /// Publishes whether every card was dealt by gesture, except in tutorial, preview and paint
    /// reminder modes or when no target variable is set, then switches the component off.
    /// </summary>
    private void EndTechnique()
    {
        StopAllCoroutines();

        if (!m_dealTutorialMode && !m_previewMode && !m_paintCardReminderMode)
        {
            if (m_settings.onlyPerfectVar != null)
            {
                m_settings.onlyPerfectVar.value = m_onlyPerfectTiming;
            }
        }

        enabled = false;
    }

    /// <summary>
    /// Polls input each frame until one gesture deal completes, then sets m_interacted and ends; it
    /// has no timeout of its own. The card taken depends on the gesture: the top card for deal
    /// down, the second from top for the right gesture, the bottom card for the left one.
    /// </summary>
    IEnumerator InteractionDetection(Vector3 cardPosition)
    {
        // paintExplained is local, so each new detector can explain a paint-marked top card again.
        bool paintExplained = false;
        // Interacted reset
        m_interacted = false;
        bool dealDown = false;
        bool dealTop = false;
        bool dealBottom = false;

        while (true)
        {
            if (m_dealTutorialMode)
            {
                if (m_settings.m_dialogueShowing.value)
                {
                    if (m_interaction.isActive)
                    {
                        m_interaction.Deactivate();
                    }

                    // Clearing gesture flags and the stick vector during tutorial dialogue keeps a
                    // stick held before the dialogue from dealing when it closes.
                    dealDown = false;
                    dealTop = false;
                    dealBottom = false;
                    m_inputPosition = Vector2.zero;

                    yield return null;

                    continue; 
                }
            }

            // Detect if a click can be performed
            if (m_acceptInput)
            {
                // Activate slider position
                if (!m_interaction.isActive && !m_controllerInputDevice)
                {
                    // The scrolled pointer interaction is turned on whenever input is accepted and
                    // it is off, including after the blocked-input branch below turned it off.
                    m_interaction.ActivateScrolled();
                }

                // Get current interaction position
                Vector2 interactionPos = Vector2.zero;

                // Pointer position comes from the interaction's x and y; the gamepad uses
                // m_inputPosition. Deal down is a press released within 0.5 of centre on both
                // axes, or stick up (y above 0.5, |x| under 0.5), or D-pad north.
                if (!m_controllerInputDevice)
                {
                    // Second deal needs AllowSecondDeal and a held press dragged past x 2 with |y|
                    // under 1, or stick right, or D-pad east; bottom deal mirrors it on the
                    // negative side with AllowBottomDeal and D-pad west. Example: a press at (2.5,
                    // 0.3) is a second deal only, as deal down needs |x| under 0.5.
                    interactionPos = new Vector2(m_interaction.x, m_interaction.y);
                }

                // Check for deal down
                dealDown = (!m_controllerInputDevice &&
                    m_interaction.isActive &&
                    m_interaction.hasReleasedAfterHavingBeenPressed &&
                    Mathf.Abs(interactionPos.x) < 0.5f &&
                    Mathf.Abs(interactionPos.y) < 0.5f) ||
                (m_controllerInputDevice &&
                (m_inputPosition.y > 0.5f && Mathf.Abs(m_inputPosition.x) < 0.5f || m_dpadNorthButtonPress));

                // Check for deal top
                dealTop = (!m_controllerInputDevice && m_allowSecondDeal && m_interaction.isActive && m_interaction.hasPressed && interactionPos.x > 2.0f && Mathf.Abs(interactionPos.y) < 1.0f) ||
                    (m_controllerInputDevice && m_allowSecondDeal &&
                    ((Mathf.Abs(m_inputPosition.y) < 0.5f) && m_inputPosition.x > 0.5f ||
                    m_dpadEastButtonPress));

                // Check for deal bottom
                dealBottom = (!m_controllerInputDevice && m_allowBottomDeal && m_interaction.isActive && m_interaction.hasPressed && interactionPos.x < -2.0f && Mathf.Abs(interactionPos.y) < 1.0f) ||
                    (m_controllerInputDevice && m_allowBottomDeal &&
                    ((Mathf.Abs(m_inputPosition.y) < 0.5f) && m_inputPosition.x < -0.5f ||
                    m_dpadWestButtonPress));

                // Perform proper actions depending on the detected input
                if (dealDown && !dealTop && !dealBottom)
                {
                    // Exactly one gesture must be detected; if two are, such as D-pad north and
                    // east held together, nothing happens this frame.
                    m_interactionStarted = true;
                    m_acceptInput = false;

                    // Store move to position
                    Vector3 movePos = cardPosition;

                    // Animation, deck UI and hidden canvases update before the card leaves m_deck.
                    SetTossAnimation();
                    m_falseSecondDeckUI.DealCard();

                    // Disable current active canvas
                    for (int i = 0; i < m_cardSignalCanvases.Count; i++)
                    {
                        m_cardSignalCanvases[i].SetActive(false);
                    }

                    // State is adjusted on the card at the top index, the one Take removes next.
                    if (m_clearStateOfDealtCards)
                    {
                        m_deck[m_deck.Count - 1].SetState(CardState.None);
                    }
                    else if (m_dealtCardsAreStacked)
                    {
                        m_deck[m_deck.Count - 1].AddState(CardState.Stacked);
                    }

                    m_takenCard = m_deck.Take(m_deck.Count - 1);

                    // A gesture deal counts as on time.
                    CardTossed(true);

                    // Waits for the spine event that marks the release, deal-down on the player's
                    // turn and shoot otherwise; the toss starts only then.
                    yield return new WaitForSpineEvent(m_rightHandSkeleton, m_playerTurn ? m_settings.m_dealDownEvent : m_settings.m_shootEvent, true);

                    // Only toss the card if it's not the players turn
                    if (!m_playerTurn)
                    {
                        TossCard(movePos);
                    }

                    // DisplayPlayerCard advances the seat counter and shows a card at the target
                    // placement.
                    DisplayPlayerCard();

                    // GetNewCard reopens input only after the drop animation completes.
                    StartCoroutine(GetNewCard());

                    yield return m_settings.techPhaseController.CompletedPhase("deal");

                    if (!m_controllerInputDevice)
                    {
                        m_interaction.Deactivate();
                    }

                    // Signals CardInteraction that this card is done.
                    m_interacted = true;

                    break;
                }
                else if (dealTop && !dealDown && !dealBottom)
                {
                    m_interactionStarted = true;
                    m_acceptInput = false;

                    // Store move to position
                    Vector3 movePos = cardPosition;

                    SetTossAnimation();
                    m_falseSecondDeckUI.SecondCardDeal();

                    // Disable current active canvas
                    for (int i = 0; i < m_cardSignalCanvases.Count; i++)
                    {
                        m_cardSignalCanvases[i].SetActive(false);
                    }

                    if (m_clearStateOfDealtCards)
                    {
                        // Second from top is index Count - 2, so this branch needs at least two
                        // cards in the deck.
                        m_deck[m_deck.Count - 2].SetState(CardState.None);
                    }
                    else if (m_dealtCardsAreStacked)
                    {
                        m_deck[m_deck.Count - 2].AddState(CardState.Stacked);
                    }

                    m_takenCard = m_deck.Take(m_deck.Count - 2);

                    CardTossed(true);

                    yield return new WaitForSpineEvent(m_rightHandSkeleton, m_playerTurn ? m_settings.m_dealDownEvent : m_settings.m_shootEvent, true);

                    // Only toss the card if it's not the players turn
                    if (!m_playerTurn)
                    {
                        TossCard(movePos);
                    }

                    DisplayPlayerCard();

                    StartCoroutine(GetNewCard());

                    yield return m_settings.techPhaseController.CompletedPhase("second");

                    if (!m_controllerInputDevice)
                    {
                        // The drag that made this deal has to be released before the interaction
                        // is deactivated and the deal is reported complete.
                        if (!m_interaction.hasReleased)
                        {
                            do
                            {
                                yield return null;
                            }
                            while (!m_interaction.hasReleased);
                        }
                    }

                    if (!m_controllerInputDevice)
                    {
                        m_interaction.Deactivate();
                    }

                    m_interacted = true;

                    break;
                }
                else if (dealBottom && !dealDown && !dealTop)
                {
                    m_interactionStarted = true;
                    m_acceptInput = false;

                    // Store move to position
                    Vector3 movePos = cardPosition;

                    SetTossAnimation();
                    m_falseSecondDeckUI.BottomCardDeal(m_deck);

                    // Disable current active canvas
                    for (int i = 0; i < m_cardSignalCanvases.Count; i++)
                    {
                        m_cardSignalCanvases[i].SetActive(false);
                    }

                    if (m_clearStateOfDealtCards) 
                    {
                        // Index 0 is the bottom card.
                        m_deck[0].SetState(CardState.None);
                    }
                    else if (m_dealtCardsAreStacked)
                    {
                        m_deck[0].AddState(CardState.Stacked);
                    }

                    m_takenCard = m_deck.Take(0);

                    CardTossed(true);

                    yield return new WaitForSpineEvent(m_rightHandSkeleton, m_playerTurn ? m_settings.m_dealDownEvent : m_settings.m_shootEvent, true);

                    // Only toss the card if it's not the players turn
                    if (!m_playerTurn)
                    {
                        TossCard(movePos);
                    }

                    DisplayPlayerCard();

                    StartCoroutine(GetNewCard());

                    // Each gesture completes its own phase: deal, second or bottom.
                    yield return m_settings.techPhaseController.CompletedPhase("bottom");

                    if (!m_controllerInputDevice)
                    {
                        if (!m_interaction.hasReleased)
                        {
                            do
                            {
                                yield return null;
                            }
                            while (!m_interaction.hasReleased);
                        }
                    }

                    if (!m_controllerInputDevice)
                    {
                        m_interaction.Deactivate();
                    }

                    m_interacted = true;

                    break;
                }
            }
            else
            {
                // While input is blocked the pointer interaction is hidden; it returns once input
                // is accepted again.
                if (!m_controllerInputDevice && m_interaction.isActive)
                {
                    m_interaction.Deactivate();
                }
            }

            // Explain paint marked cards during the tutorial
            if (m_dealTutorialMode && m_deck[m_deck.Count - 1].isPaintMarked && !paintExplained)
            {
                // In tutorial mode, the first time the top card is paint-marked, input is blocked
                // while the mark phase runs, then reopened with a fresh pointer interaction.
                m_acceptInput = false;

                yield return m_settings.techPhaseController.CompletedPhase("mark");

                paintExplained = true;

                m_acceptInput = true;

                if (!m_controllerInputDevice)
                {
                    m_interaction.Deactivate();
                    m_interaction.ActivateScrolled();
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Plays the right hand's drop animation, player or opponent version, sped up by the
    /// acceleration setting; GetNewCard resets the time scale to 1.
    /// </summary>
    private void SetTossAnimation()
    {
        // Animate tossing the card
        m_rightAnimState.SetAnimation(0, m_playerTurn ? m_settings.m_rightPlayerDropAnim : m_settings.m_rightDropAnim, false);
        m_rightAnimState.TimeScale = m_settings.m_animationAcceleration;
    }

    /// <summary>
    /// Restarts the pointer interaction with the same deactivate-then-activate pair
    /// InteractionDetection uses after the mark phase.
    /// </summary>
    private void ResetInteraction()
    {
        m_interaction.Deactivate();
        m_interaction.ActivateScrolled();
    }

    /// <summary>
    /// Deals the top card as a missed timing: input is blocked, the perfect-timing result is
    /// cleared, and outside preview CardTossed(false) adds suspicion and shows the missed label.
    /// </summary>
    IEnumerator AutoDealRoutine(Vector3 cardPosition)
    {
        // Block input during the automatic deal
        m_acceptInput = false;

        // The act has defaulted to send the card into player hand.
        m_onlyPerfectTiming = false;

        Vector3 movePos = cardPosition;

        // Animate tossing the card
        m_rightAnimState.SetAnimation(0, m_playerTurn ? m_settings.m_rightPlayerDropAnim : m_settings.m_rightDropAnim, false);
        m_rightAnimState.TimeScale = m_settings.m_animationAcceleration;

        // The deck UI always deals from the top here.
        m_falseSecondDeckUI.DealCard();

        // Disable arrows
        for (int i = 0; i < m_cardSignalCanvases.Count; i++)
        {
            m_cardSignalCanvases[i].SetActive(false);
        }

        if (m_clearStateOfDealtCards)
        {
            m_deck[m_deck.Count - 1].SetState(CardState.None);
        }
        else if (m_dealtCardsAreStacked)
        {
            m_deck[m_deck.Count - 1].AddState(CardState.Stacked);
        }

        m_takenCard = m_deck.Take(m_deck.Count - 1);

        // Disable for previews
        if (!m_previewMode)
        {
            CardTossed(false);
        }
        else
        {
            // Preview writes the hand directly, clamping the placement index to the last seat.
            // Example: 4 seats and placement index 5 add the card to seat 3.
            m_tableData.value.seats[Mathf.Min(m_currentDealIndex, m_tableData.value.seats.Length - 1)].hand.value.Add(m_takenCard);
        }
        

        if (!m_playerTurn)
        {
            TossCard(movePos);
        }

        if (!m_previewMode)
        {
            DisplayPlayerCard();
        }

        StartCoroutine(GetNewCard());

        // Auto deals complete either the late-deal or the deal phase, chosen by UseLateDealPhase.
        string phaseName = m_useLateDealPhase ? "late-deal" : "deal";
        yield return m_settings.techPhaseController.CompletedPhase(phaseName);
    }

    /// <summary>
    /// Launches the visible card from the tracker start toward movePos; it spins one full turn
    /// around z and moves there over m_tossSpeed seconds, then DeactivateTossedCard hides it and
    /// resets its pose.
    /// </summary>
    private void TossCard(Vector3 movePos)
    {
        // Start rotation is the tracker rotation turned by the negated euler angles of the target
        // origin.
        Quaternion newRot = m_tossCardTrackerStartPosition.rotation * Quaternion.Euler(-m_cardToRotation);

        m_tossCardTransform.SetPositionAndRotation(m_tossCardTrackerStartPosition.position, newRot);
        m_tossCardTransform.gameObject.SetActive(true);

        // SetRelative makes the 360 degrees an added turn rather than an absolute angle; the
        // linear ease keeps the spin even.
        m_tossCardTransform.DORotate(new Vector3(0.0f, 0.0f, 360.0f), m_settings.m_tossSpeed, RotateMode.FastBeyond360).SetRelative().SetEase(Ease.Linear);
        m_tossCardTransform.DOMove(movePos, m_settings.m_tossSpeed).onComplete += DeactivateTossedCard;
    }

    /// <summary>
    /// Refills the right hand: blocks input, waits for the current right track entry to finish,
    /// then plays release and grab for one frame before the push and looping hold replace them, and
    /// finally opens input. m_acceptInput becoming true is what HandDeal's waits and
    /// InteractionDetection respond to.
    /// </summary>
    IEnumerator GetNewCard()
    {
        m_acceptInput = false;

        // If card animation is not complete await completion
        if (!m_rightAnimState.GetCurrent(0).IsComplete)
        {
            yield return new WaitForSpineAnimationComplete(m_rightAnimState.GetCurrent(0));
        }

        // Undoes the acceleration applied for the toss.
        m_rightAnimState.TimeScale = 1.0f;

        m_leftAnimState.SetAnimation(0, m_settings.m_leftReleaseAnim, false);
        m_rightAnimState.SetAnimation(0, m_settings.m_rightGrabAnim, false);

        yield return null;

        m_leftAnimState.SetAnimation(0, m_settings.m_leftPushAnim, false);
        m_rightAnimState.SetAnimation(0, m_settings.m_rightHoldAnim, true);

        m_acceptInput = true;
    }

    /// <summary>
    /// Advances the seat counter and wraps it into a new round at the seat count; a null table also
    /// wraps. Example: with 4 seats the fourth call sets m_dealIndex to 0 and m_dealRound to 1,
    /// which enables the round-phase wait in HandDeal.
    /// </summary>
    public void TrackCardPosition()
    {
        m_dealIndex++;

        if (m_tableData == null || m_dealIndex >= m_tableData.value.seats.Length)
        {
            m_dealIndex = 0;
            m_dealRound++;
        }
    }

    /// <summary>
    /// Shows the next hidden card object at the placement just dealt; with the player last, the
    /// last seat maps to the last placement. When every object at that placement is already shown,
    /// nothing more appears.
    /// </summary>
    private void DisplayPlayerCard()
    {
        TrackCardPosition();

        int multiplyer = m_currentDealIndex;

        if (!m_playerInFirstPosition)
        {
            // Example: player last with 4 seats and 6 placements: CardTossed clamps the index to
            // 3, and this maps it back to placement 5.
            if (m_currentDealIndex == m_tableData.value.seats.Length - 1)
            {
                multiplyer = m_cardPlacementPositions.Count - 1;
            }
        }

        for (int i = 0; i < m_cardPlacementPositions[multiplyer].cardPosition.Count; i++)
        {
            if (!m_cardPlacementPositions[multiplyer].cardPosition[i].activeInHierarchy)
            {
                m_cardPlacementPositions[multiplyer].cardPosition[i].SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Adds m_takenCard to the seat for m_currentDealIndex and reports timing: on time reduces
    /// suspicion and shows OnTime; a miss adds a mistake, sets the failed-rhythm flag and shows
    /// Missed.
    /// </summary>
    private void CardTossed(bool onTime)
    {
        // Start tracking the cards position
        m_startTracking = true;

        int multiplyer = m_currentDealIndex;

        if (!m_playerInFirstPosition)
        {
            // With the player last, a placement index past the seats means the player's placement:
            // the seat index is clamped to the last seat, which also changes m_currentDealIndex
            // for DisplayPlayerCard, and the label comes from the last label slot.
            if (m_currentDealIndex >= m_tableData.value.seats.Length)
            {
                m_currentDealIndex = m_tableData.value.seats.Length - 1;
                multiplyer = m_labels.Count - 1;
            }
        }

        // Give the card to the table data
        m_tableData.value.seats[m_currentDealIndex].hand.value.Add(m_takenCard);

        // Flag the rhythm intensity
        if (!onTime)
        {
            suspicionSystem.Mistake(m_settings.m_mistakeSuspicion);

            m_settings.hasFailedRhythm.value = true;

            m_labels[multiplyer].DisplayLabel(TimingFeedbackController.TimingType.Missed);
        }
        else
        {
            suspicionSystem.PerfectRhythm(m_settings.m_perfectSuspicionReduction);

            m_labels[multiplyer].DisplayLabel(TimingFeedbackController.TimingType.OnTime);
        }

        // Stop the label coroutine
        if (m_labelRoutine != null)
        {
            StopCoroutine(m_labelRoutine);
        }
    }
    /// <summary>
    /// Hides the toss card and returns it to its start pose; Run calls it, and so does the move
    /// tween when it completes.
    /// </summary>
    private void DeactivateTossedCard()
    {
        m_tossCardTransform.gameObject.SetActive(false);
        m_tossCardTransform.SetPositionAndRotation(m_tossCardTrackerStartPosition.position, m_tossCardTrackerStartPosition.rotation);
    }
}
