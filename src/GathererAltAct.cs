/*
 * Runs a card-gathering round on a table of up to seven clumps of one to four cards, drawn with
 * Spine skeletons for the table cards, a highlight overlay and two player hands. Run resets all
 * round state and lays the table out through one of three setups, each binding table cards to
 * per-area CardTrack lists and slot attachments before a gather coroutine starts. Mouse swipes or
 * gamepad navigation pick a clump, and hand-animation coroutines remove its tracks from the live
 * lists and append the cards to m_collectedCards, while UpdateSkins redraws the table from those
 * lists. Once enough cards are held, AutoGather takes the remaining clumps, returns everything to
 * the deck and checks the constraint stack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem;

using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

/// <summary>
/// TechniqueName is an override, and suspicionSystem, failedTechniqueVar and
/// preventRightButtonDisplayVar are used here without being declared, so they are inherited from
/// Technique or one of its bases.
/// </summary>
public class GathererAltAct : Technique
{
    /// <summary>
    /// The hand slot and its attachment share one name. PlayLeftHandAnimations looks up this pair
    /// to show the card just picked in the left hand, and PlayRightHandAnimations uses the
    /// right-hand pair the same way.
    /// </summary>
    private const string LEFT_CARD_ATTACHMENT_NAME = "Left Hand card";
    private const string RIGHT_CARD_ATTACHMENT_NAME = "Right Hand card";

    private const string LEFT_CARD_SLOT_NAME = "Left Hand card";
    private const string RIGHT_CARD_SLOT_NAME = "Right Hand card";
    /// <summary>
    /// Table size used only by RunFresh when it deals a test round; Run takes the count from the
    /// table cards it is given instead, or 4 in practise mode.
    /// </summary>
    [FormerlySerializedAs("m_originalCardOnTableCount")]
    [Header("Settings")] [SerializeField] private int m_debugOriginalCardOnTableCount = 20;
    /// <summary>
    /// Twenty-eight table slots, four per area, in blocks whose start is the area's offset: bottom
    /// centre 0, bottom left 4, bottom right 8, top centre 12, top left 16, top right 20, left 24.
    /// A card at position cardIndex (0 to 3) in an area uses entry offset + cardIndex, so a
    /// bottom-right card at position 2 uses entry 10. This order differs from both the m_cardCounts
    /// order and the gamepad hover id order.
    /// </summary>
    private readonly string[] m_tableCardSlotNames = new string[]
    {
        "Bottom Center card 1",			// 0
        "Bottom Center card 2",			// 1
        "Bottom Center card 3",			// 2
        "Bottom Center card 4",			// 3
        "Bottom Left card 1",			// 4
        "Bottom Left card 2",			// 5
        "Bottom Left card 3",			// 6
        "Bottom Left card 4",			// 7
        "Bottom Right card 1",			// 8
        "Bottom Right card 2",			// 9
        "Bottom Right card 3",			// 10
        "Bottom Right card 4",			// 11
        "Top Center card 1",			// 12
        "Top Center card 2",			// 13
        "Top Center card 3",			// 14
        "Top Center card 4",			// 15
        "Top Left card 1",				// 16
        "Top Left card 2",				// 17
        "Top Left card 3",				// 18
        "Top Left card 4",				// 19
        "Top Right card 1",				// 20
        "Top Right card 2",				// 21
        "Top Right card 3",				// 22
        "Top Right card 4",				// 23
        "Left card 1",					// 24
        "Left card 2",					// 25
        "Left card 3",					// 26
        "Left card 4",					// 27
    };
    /// <summary>
    /// Read in step with m_tableCardSlotNames through the same index, so the two arrays must keep
    /// the same length and order.
    /// </summary>
    private readonly string[] m_tableCardAttachmentNames = new string[]
    {
        "Bottom Center card 1",
        "Bottom Center card 2",
        "Bottom Center card 3",
        "Bottom Center card 4",
        "Bottom Left card 1",
        "Bottom Left card 2",
        "Bottom Left card 3",
        "Bottom Left card 4",
        "Bottom Right card 1",
        "Bottom Right card 2",
        "Bottom Right card 3",
        "Bottom Right card 4",
        "Top Center card 1",
        "Top Center card 2",
        "Top Center card 3",
        "Top Center card 4",
        "Top Left card 1",
        "Top Left card 2",
        "Top Left card 3",
        "Top Left card 4",
        "Top Right card 1",
        "Top Right card 2",
        "Top Right card 3",
        "Top Right card 4",
        "Left card 1",
        "Left card 2",
        "Left card 3",
        "Left card 4"
    };
    /// <summary>
    /// Supplies skin names, animation arrays, timings and gamepad connection data for every area;
    /// the inspector button deals a test round through RunFresh.
    /// </summary>
    [FormerlySerializedAs("m_gathererSettings")]
    [InspectorButton(nameof(RunFresh), typeof(GathererAltAct), false, "Run Gather Random Shuffle", false, null)]
    [SerializeField] private GathererSettings m_settings;
    [Space]
    [SerializeField] private StringVar m_tutorialPromptController;
    [Space]
    [SerializeField] private bool m_practiseMode;

    /// <summary>
    /// Versailles mode cuts the table cards into contiguous clumps, shows constraint hints, and
    /// pre-collects tracked cards from the deck before the round starts.
    /// </summary>
    [SerializeField] private bool m_versaillesMode;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_cards;
    [SerializeField] private SkeletonAnimation m_cardsHighlight;
    [SerializeField] private SkeletonAnimation m_leftHand;
    [SerializeField] private SkeletonAnimation m_rightHand;

    [Header("Opponents")]
    [SerializeField] private List<SkeletonAnimation> m_opponents;
    [SerializeField] private SkeletonAnimation m_sideTableSkeleton;
    [SerializeField] private SkeletonAnimation m_opponentTableSkeleton;

    [Header("Interactions")]
    [SerializeField] private Interaction m_bottomLeftInteraction;
    [SerializeField] private Interaction m_bottomRightInteraction;
    [SerializeField] private Interaction m_bottomCentreInteraction;
    [SerializeField] private Interaction m_topLeftInteraction;
    [SerializeField] private Interaction m_topRightInteraction;
    [SerializeField] private Interaction m_topCentreInteraction;
    [SerializeField] private Interaction m_leftInteraction;

    /// <summary>
    /// Shows the collected cards against the constraint stack; RefreshHandStackUI moves its focus
    /// to the next empty slot after each pickup.
    /// </summary>
    [SerializeField] private HandStackUIController m_handStackUI;
    /// <summary>
    /// One icon per gamepad hover id, used when m_settings.m_controllerLabelUI is off; the loops
    /// enable only the icon whose index equals the current hover id.
    /// </summary>
    [SerializeField] private Image[] m_controllerValidateUI;
    /// <summary>
    /// Select and deselect labels stand in for those icons when m_settings.m_controllerLabelUI is
    /// on.
    /// </summary>
    [SerializeField] private GameObject m_controllerSelectLabel;
    [SerializeField] private GameObject m_controllerDeselectLabel;

    [Header("Hint")]
    [SerializeField] private GameObject m_showHintUI;

    [Space]
    [SerializeField] private GameObject m_twoSlotHint;
    [SerializeField] private SimpleCardUI m_firstHintSlot;
    [SerializeField] private SimpleCardUI m_secondHintSlot;

    [Space]
    [SerializeField] private GameObject m_oneSlotHint;
    [SerializeField] private SimpleCardUI m_singleHintSlot;

    [SerializeField] private bool m_displayCross;
    /// <summary>
    /// In preview the setup paths skip player input: they activate every area and call AutoGather
    /// straight away, and Run hides the hand stack and hints.
    /// </summary>
    [SerializeField] private bool m_preview;

    /// <summary>
    /// Filled by CardsSetup with the area index and table position each wanted card should take;
    /// read back by index in step with the chosen cards.
    /// </summary>
    private List<WantedCard> m_wantCardPositions = new();
    /// <summary>
    /// Constraint stack for the round. Its StackDepth is how many cards must be collected before
    /// HasCompleted turns true, so every gather loop needs Run to have been given a non-null stack.
    /// </summary>
    private StackConstraints m_stack;
    /// <summary>
    /// m_deck receives the collected cards back at the end of the round; m_tableCards is the
    /// ordered list dealt into the areas, one card per CardTrack.
    /// </summary>
    private Cards m_deck;
    private Cards m_tableCards;
    /// <summary>
    /// m_desiredCount cards are marked Tracked in the deck at m_desiredPosition, m_desiredPosition
    /// + m_shuffleCardsNumber and so on; m_extraToTrack adds further positions in Versailles mode.
    /// </summary>
    private int m_desiredCount;
    private int m_desiredPosition;
    private int m_extraToTrack;
    /// <summary>
    /// Area of the latest pick. HighlightRoutine reads it under gamepad input and sets it back to
    /// None when it finishes.
    /// </summary>
    private SelectionArea m_currentSelection;

    /// <summary>
    /// Cards per area for the random and practise layouts, indexed bottom left 0, bottom centre 1,
    /// bottom right 2, top centre 3, top left 4, top right 5, left 6. CardsSetup fills each with 1
    /// to 4 and IntroCardsSetup with 0 or 2.
    /// </summary>
    private int[] m_cardCounts = new int[7];
    /// <summary>
    /// Counts down in CardsSetup as cards are handed to areas; Run sets its starting value from the
    /// table list.
    /// </summary>
    private int m_cardsOnTable;
    /// <summary>
    /// Spacing between tracked deck positions, and between the table positions CardsSetup reserves
    /// for wanted cards.
    /// </summary>
    private int m_shuffleCardsNumber;

    /// <summary>
    /// Cards still on the table per area, in ascending cardIndex. The hand coroutines remove
    /// entries from these live lists as cards are picked, and UpdateSkins redraws the table from
    /// them after each skeleton update, so a removed entry disappears from view.
    /// </summary>
    private List<CardTrack> m_topLeftCardID = new();
    private List<CardTrack> m_topRightCardID = new();
    private List<CardTrack> m_topCentreCardID = new();
    private List<CardTrack> m_bottomLeftCardID = new();
    private List<CardTrack> m_bottomRightCardID = new();
    private List<CardTrack> m_bottomCentreCardID = new();
    private List<CardTrack> m_leftCardID = new();

    /// <summary>
    /// Cards in pickup order. Its count against the stack depth ends the round, and AutoGather puts
    /// these cards back on the deck.
    /// </summary>
    private Cards m_collectedCards = new Cards();

    /// <summary>
    /// Non-null while a gamepad pickup highlight runs; the hand coroutines start a new one only
    /// when it is null, and HighlightRoutine nulls it when it finishes.
    /// </summary>
    private IEnumerator m_highlightRoutine;
    /// <summary>
    /// Player hand skins from SpineSkinSelector; ResetPlayerSkeleton rebuilds each hand from them
    /// alone, which drops any card shown in the hand.
    /// </summary>
    private Skin m_leftHandSkin;
    private Skin m_rightHandSkin;

    /// <summary>
    /// Mouse picks are queued here rather than awaited, so Gather keeps reading input while
    /// PlayMouseRoutine and PlayHighlightQue play the queued routines one at a time in order.
    /// </summary>
    private List<IEnumerator> m_mouseSelectionQue;
    private List<IEnumerator> m_mouseSelectionHighlightQue;
    private IEnumerator m_mouseRoutine;
    private IEnumerator m_mouseHighlightRoutine;

    /// <summary>
    /// Read once in _OnEnable. It decides both whether the gamepad callbacks are bound and which
    /// input path Gather and IntroGather follow, so a scheme change takes effect only on the next
    /// enable.
    /// </summary>
    private bool m_controllerInputDevice;
    private GameplayInputActions m_inputActions;
    private Vector2 m_inputPosition;
    /// <summary>
    /// Button states written by the input callbacks: each goes true on start or perform and false
    /// on cancel, and the gather loops also clear the south and east flags once they act on them,
    /// so one press is handled once.
    /// </summary>
    private bool m_eastButtonPress;
    private bool m_southButtonPress;
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    public override string TechniqueName => "Gatherer";

    public bool PractiseMode
    {
        get => m_practiseMode;
        set => m_practiseMode = value;
    }

    public bool VersaillesMode
    {
        get => m_versaillesMode;
        set => m_versaillesMode = value;
    }

    public bool DisplayCross
    {
        get => m_displayCross;
        set => m_displayCross = value;
    }

    public bool Preview
    {
        get => m_preview;
        set => m_preview = value;
    }

    /// <summary>
    /// Example: with a stack depth of 5 the round ends once the fifth card is collected, and cards
    /// pre-collected in Versailles mode count towards it.
    /// </summary>
    private bool HasCompleted => m_collectedCards.Count >= m_stack.StackDepth;

    /// <summary>
    /// m_cardsAnimState belongs to the highlight skeleton, not to m_cards, so every ClearTracks and
    /// AddAnimation on it touches only the overlay.
    /// </summary>
    private AnimationState m_leftHandAnimState => m_leftHand.AnimationState;
    private AnimationState m_rightHandAnimState => m_rightHand.AnimationState;
    private AnimationState m_cardsAnimState => m_cardsHighlight.AnimationState;

    /// <summary>
    /// Selectable table areas; None means nothing is chosen or hovered.
    /// </summary>
    private enum SelectionArea
    {
        None,
        BottomCentre,
        BottomLeft,
        BottomRight,
        TopCentre,
        TopLeft,
        TopRight,
        Left
    }

    /// <summary>
    /// Caches the gameplay actions that _OnEnable and _OnDisable bind and unbind, so both work on
    /// the same object.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Holds the latest stick vector; the gather loops compare each axis with a deadzone for
    /// navigation and with plus or minus 0.5 for swipes.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    private void OnQuitBindingStarted(InputAction.CallbackContext ctx)
    {
        m_eastButtonPress = true;
    }

    private void OnQuitBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_eastButtonPress = false;
    }

    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_southButtonPress = true;
    }

    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_southButtonPress = false;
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

    /// <summary>
    /// Both action maps are registered under any scheme, but the callbacks that feed the button
    /// flags and stick vector are bound only when the gamepad scheme is active at enable time.
    /// </summary>
    protected override void _OnEnable()
    {
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.QuitBinding.started += OnQuitBindingStarted;
            m_inputActions.Pointer.QuitBinding.canceled += OnQuitBindingCanceled;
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

        preventRightButtonDisplayVar.value = false;
    }

    /// <summary>
    /// Unbinds under the same m_controllerInputDevice test that _OnEnable used; the flag is written
    /// only in _OnEnable, so each handler added there is removed here.
    /// </summary>
    protected override void _OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.QuitBinding.started -= OnQuitBindingStarted;
            m_inputActions.Pointer.QuitBinding.canceled -= OnQuitBindingCanceled;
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

    /// <summary>
    /// Deals a test round from a fresh deck for the inspector button, builds a hand-of-kind
    /// constraint and hands both to Run.
    /// </summary>
    private void RunFresh()
    {
        Cards deck = new Cards();
        deck.FreshDeck(true);

        m_cardsOnTable = m_debugOriginalCardOnTableCount;
        Cards tableCards = new Cards();
        List<CardValue> availableCardValues = new List<CardValue>();

        int shuffleCardsNumber;
        StackConstraints na;
        
        // Practise deal: the first Ace in deck order, then cards other than Ace, King, Queen or
        // Jack, until four cards are on the table.
        if (PractiseMode)
        {
            m_cardsOnTable = 4;
            availableCardValues.Add(CardValue.Ace);

            for(int i = 0; i < deck.Count; i++)
            {
                if (availableCardValues.Contains(deck[i].value))
                {
                    tableCards.Add(deck[i]);
                    availableCardValues.Remove(deck[i].value);
                }

                if(availableCardValues.Count == 0)
                    break;
            }

            // Cards are removed from the deck only after the scan, so the scan's indices stay
            // valid while it runs.
            for (int i = 0; i < tableCards.Count; i++)
            {
                deck.Remove(tableCards[i]);
            }

            // Each chosen card leaves the deck at once, and the loop stops as soon as the table
            // holds m_cardsOnTable cards.
            for (int i = 0; i < deck.Count; i++)
            {
                if (deck[i].value != CardValue.Ace && 
                    deck[i].value != CardValue.King && 
                    deck[i].value != CardValue.Queen && 
                    deck[i].value != CardValue.Jack)
                {
                    var tCard = deck[i];

                    tableCards.Add(tCard);
                    deck.Remove(tCard);
                }

                if (tableCards.Count >= m_cardsOnTable)
                    break;
            }
        }
        else
        {
            // Normal deal: one Ace, King, Queen and Jack, each the first of its value in deck
            // order, then m_cardsOnTable - 4 more cards. With the default of 20 that is the four
            // picked values plus 16 others.
            availableCardValues.Add(CardValue.Ace);
            availableCardValues.Add(CardValue.King);
            availableCardValues.Add(CardValue.Queen);
            availableCardValues.Add(CardValue.Jack);

            for(int i = 0; i < deck.Count; i++)
            {
                if (availableCardValues.Contains(deck[i].value))
                {
                    tableCards.Add(deck[i]);
                    availableCardValues.Remove(deck[i].value);
                }

                if (availableCardValues.Count == 0)
                    break;
            }

            for (int i = 0; i < tableCards.Count; i++)
            {
                deck.Remove(tableCards[i]);
            }

            // Takes the last deck card each time, so the extra table cards come from the end of
            // the deck in reverse order.
            for (int i = 0; i < m_cardsOnTable - 4; i++)
            {
                var tCard = deck[deck.Count - 1];

                tableCards.Add(tCard);
                deck.Remove(tCard);
            }
        }

        
        // One tracked card in practise mode, three otherwise. Run receives desiredPosition 3,
        // desiredCount equal to this number and a spacing of 5, so a normal deal tracks deck
        // positions 3, 8 and 13 at the end of the round.
        shuffleCardsNumber = PractiseMode ? 1 : 3;
        na = new HandOfKindConstraint(5, 4, shuffleCardsNumber, new CardConstraint(CardValue.Face, Suit.All));
        Run(deck, tableCards, 3, shuffleCardsNumber, 5, na);
    }

    /// <summary>
    /// Starts a round. Tracked cards go back into the deck at desiredPosition + i * cardsPerShuffle
    /// for i below desiredCount, and stack decides how many cards the player must collect.
    /// </summary>
    public void Run(Cards deck, Cards tableCards, 
        int desiredPosition, int desiredCount, int cardsPerShuffle, StackConstraints stack = null)
    {
        // Re-enables the component and stops every coroutine of a previous round before its lists
        // and queues are replaced.
        enabled = true;
        StopAllCoroutines();

        m_deck = deck;
        m_stack = stack;
        m_tableCards = tableCards;
        m_desiredCount = desiredCount;
        m_desiredPosition = desiredPosition;
        m_shuffleCardsNumber = cardsPerShuffle;
        m_mouseSelectionQue = new List<IEnumerator>();
        m_mouseSelectionHighlightQue = new List<IEnumerator>();
        m_mouseRoutine = null;
        m_mouseHighlightRoutine = null;

        m_tutorialPromptController.value = "";

        // The area lists are cleared here because InitialTableCardSetup and IntroTableCardSetup
        // only append to them; VersaillesTableSetup clears each list itself before refilling it.
        m_wantCardPositions.Clear();
        m_collectedCards.Clear();
        m_topLeftCardID.Clear();
        m_topRightCardID.Clear();
        m_topCentreCardID.Clear();
        m_bottomLeftCardID.Clear();
        m_bottomRightCardID.Clear();
        m_bottomCentreCardID.Clear();
        m_leftCardID.Clear();

        // Every interaction starts inactive; the setup paths activate them again before play, and
        // AutoGather later uses isActive to find clumps not yet picked.
        m_bottomLeftInteraction.Deactivate();
        m_bottomRightInteraction.Deactivate();
        m_bottomCentreInteraction.Deactivate();
        m_topLeftInteraction.Deactivate();
        m_topRightInteraction.Deactivate();
        m_topCentreInteraction.Deactivate();
        m_leftInteraction.Deactivate();

        m_currentSelection = SelectionArea.None;

        m_highlightRoutine = null;

        m_extraToTrack = 0;
        // Versailles pre-collect: while the card returned by m_deck[0, true] carries the Tracked
        // flag, the card at index Count - 1 is moved into m_collectedCards, so these count towards
        // the stack before any pick.
        if (VersaillesMode)
        {
            while ((m_deck[0, true].cardState & CardState.Tracked) != 0)
            {
                m_collectedCards.Add(m_deck.Take(m_deck.Count - 1));
                m_extraToTrack++;
            }
        }

        // Turns pre-collected cards into extra tracked positions by integer division: 6 cards at 3
        // per shuffle give 2, and 5 give 1. A spacing of zero skips the division.
        if (m_shuffleCardsNumber > 0)
        {
            m_extraToTrack /= m_shuffleCardsNumber;
        }

        // Outside practise mode the hand stack focuses slot 0 straight away; in practise mode
        // IntroSequence sets the focus as the tutorial phases advance.
        if(!Preview)
        {
            m_handStackUI.gameObject.SetActive(true);
            if (!PractiseMode)
            {
                m_handStackUI.SetFocussedSlots(0);
            }

            // Versailles mode shows constraints normally with no focused player; otherwise they
            // show as a mystery with the opponent focused.
            ConstraintDisplayMode mode = VersaillesMode ? ConstraintDisplayMode.Normal : ConstraintDisplayMode.Mystery;
            m_handStackUI.Initialise(stack, VersaillesMode, mode, false, VersaillesMode ? FocussedPlayer.None : FocussedPlayer.Opponent, HandStackUIController.FocusType.Flag, false, false);
            if (VersaillesMode)
                RefreshHandStackUI();

            // With pre-collected cards the single hint slot shows the second constraint, but only
            // when the first pre-collected card meets the first constraint; if it does not, the
            // whole hint UI stays hidden. With none, both hint slots show the first two
            // constraints.
            if (VersaillesMode)
            {
                bool showConstraint = true;
                bool hasClue = m_collectedCards.Count > 0;
                m_oneSlotHint.SetActive(hasClue);
                m_twoSlotHint.SetActive(!hasClue);

                CardConstraint c1 = m_stack.GetConstraint(0);
                CardConstraint c2 = m_stack.GetConstraint(1);

                if (hasClue)
                {
                    showConstraint = c1.IsSatisfiedByCard(m_collectedCards[0]);

                    if(showConstraint)
                    {
                        m_singleHintSlot.ShowHint(c2);
                    }
                }
                else
                {
                    m_firstHintSlot.ShowHint(c1);
                    m_secondHintSlot.ShowHint(c2);
                }
                m_showHintUI.SetActive(showConstraint);
            }
        }
        else
        {
            m_handStackUI.gameObject.SetActive(false);
            m_showHintUI.SetActive(false);
        }

        // Each skeleton gets a fresh empty display skin before the chosen setup adds the area
        // skins it needs.
        m_cards.Initialize(true);
        m_cards.Skeleton.SetSkin(new Skin("displaySkin"));
        m_cardsHighlight.Skeleton.SetSkin(new Skin("displaySkin"));
        m_cardsHighlight.Skeleton.Skin.Clear();

        m_cardsAnimState.ClearTracks();
        // Removing before adding keeps a single UpdateSkins subscription however many times Run is
        // called.
        m_cards.UpdateComplete -= UpdateSkins;
        m_cards.UpdateComplete += UpdateSkins;

       
        // The player hand skins are fetched before each hand is re-initialised, then copied into
        // the hands' new display skins and applied with an empty animation on track 0.
        m_leftHandSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHand.Skeleton);
        m_rightHandSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHand.Skeleton);

        m_leftHand.Initialize(true);
        m_rightHand.Initialize(true);
        m_leftHand.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHand.Skeleton.SetSkin(new Skin("displaySkin"));

        m_leftHand.Skeleton.Skin.Clear();
        m_rightHand.Skeleton.Skin.Clear();

        m_leftHand.Skeleton.Skin.AddAttachments(m_leftHandSkin);
        m_rightHand.Skeleton.Skin.AddAttachments(m_rightHandSkin);

        m_leftHand.Skeleton.SetSlotsToSetupPose();
        m_rightHand.Skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(m_leftHand.Skeleton);
        m_rightHandAnimState.Apply(m_rightHand.Skeleton);
        m_leftHandAnimState.SetEmptyAnimation(0, 0);
        m_rightHandAnimState.SetEmptyAnimation(0, 0);

        m_controllerSelectLabel.SetActive(false);
        m_controllerDeselectLabel.SetActive(false);

        // Budget that CardsSetup spends; practise mode fixes it at 4 whatever the table list
        // holds.
        m_cardsOnTable = PractiseMode ? 4 : tableCards.Count;

        // Gamepad icons start hidden; Gather enables the one for the starting hover.
        for(int i = 0; i < m_controllerValidateUI.Length; i++)
        {
            m_controllerValidateUI[i].enabled = false;
        }

        // Practise mode runs the tutorial intro, Versailles mode deals contiguous clumps, and
        // anything else deals the random layout. The random and Versailles paths end by starting
        // Gather, or by calling AutoGather in preview.
        if (PractiseMode)
        {
            IntroduceGame();
        }
        else if (VersaillesMode)
        {
            VersaillesTableSetup();
        }
        else
        {
            CardsSetup();
        }
    }

    /// <summary>
    /// Activates opponent skeletons for the table's seats. For each seat the first skin entry that
    /// lists the seat's talker wins; side characters go to the last opponent, others to the next
    /// index in seat order. The index also advances after a side character, and seats with no
    /// matching entry are passed over without advancing it.
    /// </summary>
    private void SetupCharacterSkins()
    {
        int allActiveIndx = 0;
        foreach (TableData.Seat seat in m_settings.m_tableData.value.seats)
        {
            bool found = false;
            for(int i = 0; i < m_settings.m_characterSkinData.Count; i++)
            {
                for(int j = 0; j < m_settings.m_characterSkinData[i].characterName.Length; j++)
                {
                    if(seat.talker == m_settings.m_characterSkinData[i].characterName[j].value)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    string skin = m_settings.m_characterSkinData[i].sideCharacter ? 
                        m_settings.m_characterSkinData[i].sideSkinName : 
                        m_settings.m_characterSkinData[i].skinName;
                    // Both lines address the same skeleton, so allActiveIndx must stay below
                    // m_opponents.Count for every non-side seat.
                    m_opponents[m_settings.m_characterSkinData[i].sideCharacter ? m_opponents.Count - 1 : allActiveIndx].gameObject.SetActive(true);
                    m_opponents[m_settings.m_characterSkinData[i].sideCharacter ? m_opponents.Count - 1 : allActiveIndx].Skeleton.SetSkin(skin);
                    allActiveIndx++;

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Adds every area's highlight skin to the highlight skeleton at once and applies the setup
    /// pose, so all highlight attachments exist together.
    /// </summary>
    private void SetupHighlights()
    {
        Skeleton s = m_cardsHighlight.Skeleton;
        s.Skin.Clear();

        for (int i = 0; i < m_settings.m_cardsHighlightBottomCentreSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightBottomCentreSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightBottomLeftSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightBottomLeftSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightBottomRightSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightBottomRightSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightTopCentreSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightTopCentreSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightTopLeftSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightTopLeftSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightTopRightSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightTopRightSkins[i]));
        }

        for (int i = 0; i < m_settings.m_cardsHighlightLeftSkins.Length; i++)
        {
            s.Skin.AddAttachments(s.Data.FindSkin(m_settings.m_cardsHighlightLeftSkins[i]));
        }

        s.SetSlotsToSetupPose();
        m_cardsAnimState.Apply(s);
    }

    /// <summary>
    /// Random layout. Every area first gets one card, then the rest go one at a time to random
    /// areas that still hold fewer than four, so each area ends with 1 to 4 cards as long as the
    /// table count lies between 7 and 28. For example 20 cards give 7 singles plus 13 extras spread
    /// at random.
    /// </summary>
    private void CardsSetup()
    {
        List<int> tempCardCounts = new List<int>();
        for (int i = 0; i < m_cardCounts.Length; i++)
        {
            tempCardCounts.Add(i);
            m_cardCounts[i] = 1;
            m_cardsOnTable--;
        }

        while (m_cardsOnTable > 0)
        {
            // Drawing an index into tempCardCounts rather than an area keeps full areas out of
            // later draws once they are removed at four.
            int randomCountIndx = Random.Range(0, tempCardCounts.Count);

            m_cardCounts[tempCardCounts[randomCountIndx]]++;
            m_cardsOnTable--;

            if (m_cardCounts[tempCardCounts[randomCountIndx]] == 4)
                tempCardCounts.RemoveAt(randomCountIndx);
        }

        // finalCardCounts becomes a random order of the seven area indices, drawn without
        // replacement.
        tempCardCounts.Clear();
        for (int i = 0; i < m_cardCounts.Length; i++)
        {
            tempCardCounts.Add(i);
        }

        List<int> finalCardCounts = new List<int>();
        for (int i = 0; i < m_cardCounts.Length; i++)
        {
            int randomCountIndx = Random.Range(0, tempCardCounts.Count);

            finalCardCounts.Add(tempCardCounts[randomCountIndx]);
            tempCardCounts.RemoveAt(randomCountIndx);
        }

        // Pulls m_desiredCount cards out of m_tableCards: on each pass the first card whose value
        // shares a bit with the mask is taken, with the scan starting again from the front.
        List<Card> chosenCards = new List<Card>();
        for(int i = 0; i < m_desiredCount; i++)
        {
            List<Card> tCards = new List<Card>(m_tableCards);
            for(int j = 0; j < tCards.Count; j++)
            {
                if(((int)m_tableCards[j].value & 7169) > 0)
                {
                    chosenCards.Add(m_tableCards[j]);
                    m_tableCards.Take(j);

                    break;
                }
            }
        }

        // Target table positions for the chosen cards, spaced by m_shuffleCardsNumber: with
        // position 3 and spacing 5 they are 3, 8 and 13.
        List<int> desiredCardCoords = new List<int>();
        for(int i = 0; i < m_desiredCount; i++)
        {
            desiredCardCoords.Add(m_desiredPosition + m_shuffleCardsNumber * i);
        }

        // For each target, walks the areas in the shuffled order adding their counts until the
        // running total reaches the target, then records that area with the target. Example:
        // shuffled order 4, 0 with counts 2 and 3 gives totals 2 then 5, so target 3 maps to area
        // 0. A target beyond the sum of all counts records nothing.
        for (int i = 0; i < desiredCardCoords.Count; i++)
        {
            int total = 0;
            for (int j = 0; j < finalCardCounts.Count; j++)
            {
                total += m_cardCounts[finalCardCounts[j]];
                if (total >= desiredCardCoords[i])
                {
                    m_wantCardPositions.Add(new WantedCard(finalCardCounts[j], desiredCardCoords[i]));
                    break;
                }
            }
        }

        // Each chosen card goes back into m_tableCards at its recorded target position; the inner
        // loop inserts it once, when j reaches the recorded area.
        for(int i = 0; i < chosenCards.Count; i++)
        {
            int total = 0;
            for (int j = 0; j < m_cardCounts.Length; j++)
            {
                if(j == m_wantCardPositions[i].deckIndx)
                {
                    m_tableCards.Insert(m_wantCardPositions[i].cardPos, chosenCards[i]);
                }

                total += m_cardCounts[j];
            }
        }

        InitialTableCardSetup();
    }

    /// <summary>
    /// Binds m_tableCards to the areas for the random layout. A first pass picks a random run of
    /// positions per area and adds its skins with empty tracks; a second pass hands out table cards
    /// in the order bottom left, bottom centre, bottom right, top centre, top left, top right,
    /// left, setting each slot attachment's image to its card.
    /// </summary>
    private void InitialTableCardSetup()
    {
        Skeleton cardsSkeleton = m_cards.Skeleton;
        Skeleton highlightSkeleton = m_cardsHighlight.Skeleton;
        cardsSkeleton.Skin.Clear();
        highlightSkeleton.Skin.Clear();

        int cardCount;
        int randomStart;
        int deckSelection;

        cardCount = m_cardCounts[0];
        if (cardCount > 0)
        {
            // Example: an area with three cards starts at position 0 or 1, so its cards fill slots
            // 0 to 2 or 1 to 3.
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_bottomLeftCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsBottomLeftSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[1];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_bottomCentreCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsBottomCentreSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[2];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_bottomRightCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsBottomRightSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[3];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_topCentreCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsTopCentreSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[4];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_topLeftCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsTopLeftSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[5];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_topRightCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsTopRightSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[6];
        if (cardCount > 0)
        {
            randomStart = RandomStartLocation(cardCount);
            for (int i = 0; i < cardCount; i++)
            {
                m_leftCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsLeftSkins[i + randomStart]));
            }
        }

        // deckSelection runs across all areas, so m_tableCards must hold at least as many cards as
        // the sum of m_cardCounts.
        deckSelection = 0;
        if (m_bottomLeftCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomLeftCardID.Count; i++)
            {
                int cardIndex = m_bottomLeftCardID[i].cardIndex;
                m_bottomLeftCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                // Bottom-left slots start at offset 4 in the slot-name arrays, although this area
                // is index 0 in m_cardCounts.
                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[4 + cardIndex], m_tableCardAttachmentNames[4 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_bottomCentreCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomCentreCardID.Count; i++)
            {
                int cardIndex = m_bottomCentreCardID[i].cardIndex;
                m_bottomCentreCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[0 + cardIndex], m_tableCardAttachmentNames[0 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_bottomRightCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomRightCardID.Count; i++)
            {
                int cardIndex = m_bottomRightCardID[i].cardIndex;
                m_bottomRightCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[8 + cardIndex], m_tableCardAttachmentNames[8 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_topCentreCardID.Count > 0)
        {
            for (int i = 0; i < m_topCentreCardID.Count; i++)
            {
                int cardIndex = m_topCentreCardID[i].cardIndex;
                m_topCentreCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[12 + cardIndex], m_tableCardAttachmentNames[12 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_topLeftCardID.Count > 0)
        {
            for (int i = 0; i < m_topLeftCardID.Count; i++)
            {
                int cardIndex = m_topLeftCardID[i].cardIndex;
                m_topLeftCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[16 + cardIndex], m_tableCardAttachmentNames[16 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_topRightCardID.Count > 0)
        {
            for (int i = 0; i < m_topRightCardID.Count; i++)
            {
                int cardIndex = m_topRightCardID[i].cardIndex;
                m_topRightCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[20 + cardIndex], m_tableCardAttachmentNames[20 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_leftCardID.Count > 0)
        {
            for (int i = 0; i < m_leftCardID.Count; i++)
            {
                int cardIndex = m_leftCardID[i].cardIndex;
                m_leftCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[24 + cardIndex], m_tableCardAttachmentNames[24 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        // Setup pose puts the attachments added above into their slots before the overlay's state
        // is applied.
        cardsSkeleton.SetSlotsToSetupPose();
        highlightSkeleton.SetSlotsToSetupPose();
        m_cardsAnimState.Apply(highlightSkeleton);

        // Outside preview the player gathers. In preview every area is activated and AutoGather,
        // which only takes areas whose interaction is active, picks the whole table up without
        // input.
        if (!Preview)
        {
            StartCoroutine(Gather());
        }
        else
        {
            ResetPlayerSkeleton();

            m_bottomCentreInteraction.ActivateScrolled(2, 0, -1, 0);
            m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_bottomRightInteraction.ActivateScrolled(2, 0, -1, 0);
            m_leftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topCentreInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topLeftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topRightInteraction.ActivateScrolled(2, 0, -1, 0);

            AutoGather();
        }
    }

    /// <summary>
    /// Versailles layout: m_tableCards is cut in order into seven contiguous clumps of 1 to 4
    /// cards, each placed on a random run of slot positions, and the clumps are then dealt to the
    /// areas in random order. m_cardCounts plays no part here.
    /// </summary>
    private void VersaillesTableSetup()
    {
        List<List<CardTrack>> clumps = new List<List<CardTrack>>();
        for (int i = 0; i < 7; i++)
        {
            clumps.Add(new List<CardTrack>());
        }

        var tableIdx = 0;

        // Clump sizes are bounded so the rest always fits: the minimum leaves at most four cards
        // per remaining clump and the maximum leaves at least one. With 20 cards the first clump
        // may take 1 to 4, and the last takes exactly what remains, which needs a total of 7 to
        // 28.
        for (var i = 0; i < clumps.Count; i++)
        {
            var remainingCards = m_tableCards.Count - tableIdx;
            var remainingClumps = clumps.Count - i - 1;

            var minClumpSize = Mathf.Max(1, remainingCards - remainingClumps * 4);
            var maxClumpSize = Mathf.Min(4, remainingCards - remainingClumps);
            var clumpSize = Random.Range(minClumpSize, maxClumpSize + 1);

            // Pick a random contiguous set of indices [r .. r+clumpSize-1]
            // within the 0–3 range each clump covers.
            var r = Random.Range(0, 4 - clumpSize + 1);
            for (var cardNumber = 0; cardNumber < clumpSize; cardNumber++)
            {
                var cardIndex = r + cardNumber;
                clumps[i].Add(new CardTrack(cardIndex, m_tableCards[tableIdx]));
                tableIdx++;
            }
        }

        var cardsSkeleton = m_cards.Skeleton;
        // Replaces an area's list with a random unused clump, adds each card's area skin and sets
        // the slot attachment at offset + cardIndex to that card's image.
        void PrepareClump(List<CardTrack> clump, string[] skinNames, int attachmentIndexOffset)
        {
            clump.Clear();
            var randClump = TakeRandomClump();
            clump.AddRange(randClump);
            foreach (var track in clump)
            {
                var attachmentIndex = attachmentIndexOffset + track.cardIndex;
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(skinNames[track.cardIndex]));
                cardsSkeleton.Skin
                    .GetAttachment(m_tableCardSlotNames[attachmentIndex], m_tableCardAttachmentNames[attachmentIndex],
                        cardsSkeleton)
                    .SetRegion(CardAtlasRegions.instance[track.card]);
            }
        }
        
        // Removes and returns a random clump, so the seven calls below use each clump once.
        List<CardTrack> TakeRandomClump()
        {
            var rand = Random.Range(0, clumps.Count);
            var result = clumps[rand];
            clumps.RemoveAt(rand);
            return result;
        }

        var highlight = m_cardsHighlight.Skeleton;
        // Skins are cleared before the clumps are prepared because PrepareClump adds to whatever
        // the skin already holds.
        cardsSkeleton.Skin.Clear();
        highlight.Skin.Clear();

        PrepareClump(m_bottomCentreCardID, m_settings.m_cardsBottomCentreSkins, 0);
        PrepareClump(m_bottomLeftCardID, m_settings.m_cardsBottomLeftSkins, 4);
        PrepareClump(m_bottomRightCardID, m_settings.m_cardsBottomRightSkins, 8);
        PrepareClump(m_topCentreCardID, m_settings.m_cardsTopCentreSkins, 12);
        PrepareClump(m_topLeftCardID, m_settings.m_cardsTopLeftSkins, 16);
        PrepareClump(m_topRightCardID, m_settings.m_cardsTopRightSkins, 20);
        PrepareClump(m_leftCardID, m_settings.m_cardsLeftSkins, 24);
        
        cardsSkeleton.SetSlotsToSetupPose();
        highlight.SetSlotsToSetupPose();
        m_cardsAnimState.Apply(highlight);

        if (!Preview)
        {
            StartCoroutine(Gather());
        }
        else
        {
            ResetPlayerSkeleton();

            m_bottomCentreInteraction.ActivateScrolled(2, 0, -1, 0);
            m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_bottomRightInteraction.ActivateScrolled(2, 0, -1, 0);
            m_leftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topCentreInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topLeftInteraction.ActivateScrolled(2, 0, -1, 0);
            m_topRightInteraction.ActivateScrolled(2, 0, -1, 0);

            AutoGather();
        }
    }

    /// <summary>
    /// Random.Range with ints excludes its upper bound, so the start runs from 0 to 4 - count and
    /// the run never passes slot 3. A count of 4 always starts at 0.
    /// </summary>
    private int RandomStartLocation(int count)
    {
        return Random.Range(0, 5 - count);
    }

    /// <summary>
    /// Main gather loop for the random and Versailles layouts. Each frame it ends the round once
    /// enough cards are held, moves the gamepad hover from the stick or D-pad, handles select and
    /// cancel, then checks the areas in a fixed order and starts a pickup for the first one chosen.
    /// Mouse pickups are queued; gamepad pickups are awaited, so gamepad input pauses while the
    /// hands animate.
    /// </summary>
    private IEnumerator Gather()
    {
        ResetPlayerSkeleton();

        m_bottomCentreInteraction.ActivateScrolled(2, 0, -1, 0);
        m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);
        m_bottomRightInteraction.ActivateScrolled(2, 0, -1, 0);
        m_leftInteraction.ActivateScrolled(2, 0, -1, 0);
        m_topCentreInteraction.ActivateScrolled(2, 0, -1, 0);
        m_topLeftInteraction.ActivateScrolled(2, 0, -1, 0);
        m_topRightInteraction.ActivateScrolled(2, 0, -1, 0);

        // One flag per area, so a picked area is never handled again even if its interaction still
        // reports a press.
        bool botCenActive = false;
        bool botLeftActive = false;
        bool botRightActive = false;
        bool topCenActive = false;
        bool topLeftActive = false;
        bool topRightActive = false;
        bool leftActive = false;

        // Gamepad hover ids map to areas as in HoverHighlight: 0 bottom centre, 1 bottom left, 2
        // left, 3 top left, 4 top centre, 5 top right, 6 bottom right. Hover starts on 0.
        int hoverID = 0;
        // controllerSelect is true from a south press until a swipe or cancel. controllerPressed
        // latches after a navigation step until the stick and D-pad return to rest, so one push
        // moves the hover once.
        bool controllerSelect = false;
        bool controllerPressed = false;
        bool controllerAcceptInput = false;

        suspicionSystem.StartTiming();
        List<int> availableSlots;
        float angle = 0;
        float deadzone = 0.15f;
        SelectionArea currentHover;
        currentHover = SelectionArea.None;
        availableSlots = new List<int>();

        // All seven ids start available; an id is removed when its area is picked, and navigation
        // only lands on available ids.
        if (m_controllerInputDevice)
        {
            for (int i = 0; i < 7; i++)
                availableSlots.Add(i);

            if (m_settings.m_controllerLabelUI)
            {
                m_controllerSelectLabel.SetActive(true);
            }
            else
            {
                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                {
                    m_controllerValidateUI[i].enabled = (i == hoverID);
                }
            }

            currentHover = HoverHighlight(hoverID, currentHover);
        }

        // With mouse input the two queue players run for the whole round; AutoGather waits for the
        // hand queue to empty before stopping its player.
        if (!m_controllerInputDevice)
        {
            m_mouseRoutine = PlayMouseRoutine();
            StartCoroutine(m_mouseRoutine);

            m_mouseHighlightRoutine = PlayHighlightQue();
            StartCoroutine(m_mouseHighlightRoutine);
        }

        // The interaction's horizontal drag must pass 0.5 either way to count as a swipe.
        float mouseTriggerPoint = 0.5f;

        while (true)
        {
            // Checked at the start of every pass, so once the needed count is reached no further
            // pick starts and the untaken areas go to AutoGather.
            if (HasCompleted)
            {
                m_cardsAnimState.ClearTracks();
                m_cardsHighlight.Skeleton.Skin.Clear();

                AutoGather();

                break;
            }

            if (m_controllerInputDevice)
            {
                if (Mathf.Abs(m_inputPosition.x) > deadzone || Mathf.Abs(m_inputPosition.y) > deadzone || m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                {
                    controllerAcceptInput = true;

                    if(m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                    {
                        // Angles here run 0 to 360: D-pad west 0, south 90, east 180, north 270.
                        angle = m_dpadEastButtonPress ? 180 : m_dpadNorthButtonPress ? 270 : m_dpadSouthButtonPress ? 90 : 0;
                    }
                    else
                    {
                        // The stick angle is shifted by 180 to match the D-pad: a push straight
                        // right gives atan2 0 plus 180, the same 180 as D-pad east, and straight
                        // up gives 90 plus 180 = 270, the same as north.
                        angle = Mathf.Atan2(m_inputPosition.y, m_inputPosition.x) * Mathf.Rad2Deg;
                        angle += 180;
                    }
                }
                else
                {
                    controllerAcceptInput = false;
                    angle = 0;
                }
            }

            if (m_controllerInputDevice)
            {
                // One navigation step per push: find the connection entry for the current hover
                // id, then the first neighbour whose range from minAngle up to but excluding
                // maxAngle holds the angle.
                if (!controllerSelect && !controllerPressed && controllerAcceptInput)
                {
                    controllerPressed = true;
                    for (int i = 0; i < m_settings.m_connections.Count; i++)
                    {
                        if (m_settings.m_connections[i].id == hoverID)
                        {
                            for (int j = 0; j < m_settings.m_connections[i].connections.Count; j++)
                            {
                                if (m_settings.m_connections[i].connections[j].maxAngle > angle && m_settings.m_connections[i].connections[j].minAngle <= angle)
                                {
                                    // If that neighbour was already picked, the fallback lists are
                                    // searched for an available id: right connections first when
                                    // the angle lies strictly between 90 and 270, left connections
                                    // first otherwise. If none is available the hover stays where
                                    // it is.
                                    if (availableSlots.Contains(m_settings.m_connections[i].connections[j].id))
                                    {
                                        hoverID = m_settings.m_connections[i].connections[j].id;
                                        break;
                                    }
                                    else
                                    {
                                        if(angle > 90 && angle < 270)
                                        {
                                            bool found = false;
                                            for (int k = 0; k < m_settings.m_connections[i].connections[j].rightConnections.Count; k++)
                                            {
                                                if (availableSlots.Contains(m_settings.m_connections[i].connections[j].rightConnections[k]))
                                                {
                                                    found = true;
                                                    hoverID = m_settings.m_connections[i].connections[j].rightConnections[k];
                                                    break;
                                                }
                                            }

                                            if (!found)
                                            {
                                                for (int k = 0; k < m_settings.m_connections[i].connections[j].leftConnections.Count; k++)
                                                {
                                                    if (availableSlots.Contains(m_settings.m_connections[i].connections[j].leftConnections[k]))
                                                    {
                                                        hoverID = m_settings.m_connections[i].connections[j].leftConnections[k];
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bool found = false;
                                            for (int k = 0; k < m_settings.m_connections[i].connections[j].leftConnections.Count; k++)
                                            {
                                                if (availableSlots.Contains(m_settings.m_connections[i].connections[j].leftConnections[k]))
                                                {
                                                    found = true;
                                                    hoverID = m_settings.m_connections[i].connections[j].leftConnections[k];
                                                    break;
                                                }
                                            }

                                            if (!found)
                                            {
                                                for (int k = 0; k < m_settings.m_connections[i].connections[j].rightConnections.Count; k++)
                                                {
                                                    if (availableSlots.Contains(m_settings.m_connections[i].connections[j].rightConnections[k]))
                                                    {
                                                        hoverID = m_settings.m_connections[i].connections[j].rightConnections[k];
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }

                    // Icons follow the hover only when labels are off; the hover highlight follows
                    // in both cases.
                    if (!m_settings.m_controllerLabelUI)
                    {
                        for (int i = 0; i < m_controllerValidateUI.Length; i++)
                        {
                            m_controllerValidateUI[i].enabled = (i == hoverID);
                        }
                    }
                    currentHover = HoverHighlight(hoverID, currentHover);
                }

                // A south press selects the hovered area: other areas are darkened and the hovered
                // one plays its select loop, and a following stick or D-pad swipe decides which
                // hand picks it.
                if (!controllerSelect && m_southButtonPress)
                {
                    if (!m_settings.m_controllerLabelUI)
                    {
                        for (int i = 0; i < m_controllerValidateUI.Length; i++)
                        {
                            m_controllerValidateUI[i].enabled = false;
                        }
                    }
                    else
                    {
                        m_controllerSelectLabel.SetActive(false);
                        m_controllerDeselectLabel.SetActive(true);
                    }
                    controllerSelect = true;
                    m_southButtonPress = false;
                    SetupCardSelection(currentHover);
                }

                // An east press cancels the selection; with currentHover reset to None,
                // HoverHighlight applies the hover highlight again for the same id.
                if (controllerSelect && m_eastButtonPress)
                {
                    if (m_settings.m_controllerLabelUI)
                    {
                        m_controllerSelectLabel.SetActive(true);
                        m_controllerDeselectLabel.SetActive(false);
                    }

                    controllerSelect = false;
                    m_eastButtonPress = false;
                    currentHover = SelectionArea.None;
                    currentHover = HoverHighlight(hoverID, currentHover);
                }

                // Clears the latch only at rest, so holding the stick after a step does not keep
                // moving the hover.
                if (m_controllerInputDevice && controllerPressed && Mathf.Abs(m_inputPosition.x) < deadzone && Mathf.Abs(m_inputPosition.y) < deadzone && !m_dpadEastButtonPress && !m_dpadNorthButtonPress && !m_dpadSouthButtonPress && !m_dpadWestButtonPress)
                {
                    controllerPressed = false;
                }
            }

            // areaPressed keeps later area blocks from acting in a frame where an earlier one was
            // pressed.
            bool areaPressed = false;

            if (!botCenActive)
            {
                if (m_bottomCentreInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 0 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;

                    // Side choice, repeated in each area block: a lone card is taken by the right
                    // hand at once; a swipe left (drag x below -0.5, stick x below -0.5 or D-pad
                    // west) also uses the right hand, and a swipe right uses the left hand. A
                    // gamepad swipe counts only once the navigation latch has cleared.
                    if (m_bottomCentreCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomCentreInteraction.Deactivate();
                    }
                    else if (m_bottomCentreInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed &&
                        (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomCentreInteraction.Deactivate();
                    }
                    else if (m_bottomCentreInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed &&
                        (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_bottomCentreInteraction.Deactivate();
                    }
                    else if (m_bottomCentreInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        // A mouse release short of either threshold deactivates and re-activates
                        // the area instead of picking it, so a new drag can be read.
                        m_bottomCentreInteraction.Deactivate();
                        m_bottomCentreInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    // On a gamepad pick the area's id leaves the available list.
                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            // Hover jumps to the first id still in the list, which stays in
                            // ascending order because ids were added 0 to 6 and are only removed.
                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        botCenActive = true;
                        m_currentSelection = SelectionArea.BottomCentre;

                        // Mouse: highlight and hand routines are queued and Gather carries on.
                        // Gamepad: Gather waits for the hand routine, which plays its own
                        // highlight first. A left-hand pick highlights cards first to last, a
                        // right-hand pick last to first.
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID, false, SelectionArea.BottomCentre));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandBottomCentreAnimation, m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID));
                            }
                            else
                            {
                                // Awaiting here holds the whole Gather loop, completion check
                                // included, until both hands finish.
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandBottomCentreAnimation, m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID, true, SelectionArea.BottomCentre));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandBottomCentreAnimation, m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandBottomCentreAnimation, m_settings.m_bottomCentreHighlightAnim, m_bottomCentreCardID));
                            }
                        }

                        // After a gamepad pick, unless the round is done, the select label or
                        // hover icon and the hover highlight come back for the new hover id.
                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling as bottom centre, for bottom left under hover id 1.
            if (!botLeftActive && !areaPressed)
            {
                if (m_bottomLeftInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 1 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;

                    if (m_bottomLeftCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomLeftInteraction.Deactivate();
                    }
                    else if (m_bottomLeftInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomLeftInteraction.Deactivate();
                    }
                    else if (m_bottomLeftInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_bottomLeftInteraction.Deactivate();
                    }
                    else if (m_bottomLeftInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_bottomLeftInteraction.Deactivate();
                        m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        botLeftActive = true;
                        m_currentSelection = SelectionArea.BottomLeft;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID, false, SelectionArea.BottomLeft));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandBottomLeftAnimation, m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandBottomLeftAnimation, m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID, true, SelectionArea.BottomLeft));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandBottomLeftAnimation, m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandBottomLeftAnimation, m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID));
                            }
                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling for bottom right, under hover id 6.
            if (!botRightActive && !areaPressed)
            {
                if (m_bottomRightInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 6 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;
                    if (m_bottomRightCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomRightInteraction.Deactivate();
                    }
                    else if (m_bottomRightInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomRightInteraction.Deactivate();
                    }
                    else if (m_bottomRightInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_bottomRightInteraction.Deactivate();
                    }
                    else if (m_bottomRightInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_bottomRightInteraction.Deactivate();
                        m_bottomRightInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        botRightActive = true;
                        m_currentSelection = SelectionArea.BottomRight;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID, false, SelectionArea.BottomRight));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID, true, SelectionArea.BottomRight));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                            }

                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling for top centre, under hover id 4.
            if (!topCenActive && !areaPressed)
            {
                if (m_topCentreInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 4 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;

                    if (m_topCentreCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_topCentreInteraction.Deactivate();
                    }
                    else if (m_topCentreInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_topCentreInteraction.Deactivate();
                    }
                    else if (m_topCentreInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_topCentreInteraction.Deactivate();
                    }
                    else if (m_topCentreInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_topCentreInteraction.Deactivate();
                        m_topCentreInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        topCenActive = true;
                        m_currentSelection = SelectionArea.TopCentre;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topCentreHighlightAnim, m_topCentreCardID, false, SelectionArea.TopCentre));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandTopCentreAnimation, m_settings.m_topCentreHighlightAnim, m_topCentreCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandTopCentreAnimation, m_settings.m_topCentreHighlightAnim, m_topCentreCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topCentreHighlightAnim, m_topCentreCardID, true, SelectionArea.TopCentre));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandTopCentreAnimation, m_settings.m_topCentreHighlightAnim, m_topCentreCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandTopCentreAnimation, m_settings.m_topCentreHighlightAnim, m_topCentreCardID));
                            }
                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling for top left, under hover id 3.
            if (!topLeftActive && !areaPressed)
            {
                if (m_topLeftInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 3 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;
                    if (m_topLeftCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_topLeftInteraction.Deactivate();
                    }
                    else if (m_topLeftInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_topLeftInteraction.Deactivate();
                    }
                    else if (m_topLeftInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_topLeftInteraction.Deactivate();
                    }
                    else if (m_topLeftInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_topLeftInteraction.Deactivate();
                        m_topLeftInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        topLeftActive = true;
                        m_currentSelection = SelectionArea.TopLeft;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topLeftHighlightAnim, m_topLeftCardID, false, SelectionArea.TopLeft));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandTopLeftAnimation, m_settings.m_topLeftHighlightAnim, m_topLeftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandTopLeftAnimation, m_settings.m_topLeftHighlightAnim, m_topLeftCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topLeftHighlightAnim, m_topLeftCardID, true, SelectionArea.TopLeft));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandTopLeftAnimation, m_settings.m_topLeftHighlightAnim, m_topLeftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandTopLeftAnimation, m_settings.m_topLeftHighlightAnim, m_topLeftCardID));
                            }
                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling for top right, under hover id 5.
            if (!topRightActive && !areaPressed)
            {
                if (m_topRightInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 5 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;
                    if (m_topRightCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_topRightInteraction.Deactivate();
                    }
                    else if (m_topRightInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_topRightInteraction.Deactivate();
                    }
                    else if (m_topRightInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_topRightInteraction.Deactivate();
                    }
                    else if (m_topRightInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_topRightInteraction.Deactivate();
                        m_topRightInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        topRightActive = true;
                        m_currentSelection = SelectionArea.TopRight;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topRightHighlightAnim, m_topRightCardID, false, SelectionArea.TopRight));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandTopRightAnimation, m_settings.m_topRightHighlightAnim, m_topRightCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandTopRightAnimation, m_settings.m_topRightHighlightAnim, m_topRightCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_topRightHighlightAnim, m_topRightCardID, true, SelectionArea.TopRight));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandTopRightAnimation, m_settings.m_topRightHighlightAnim, m_topRightCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandTopRightAnimation, m_settings.m_topRightHighlightAnim, m_topRightCardID));
                            }
                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // Same handling for the left area under hover id 2; it is the last block checked in a
            // pass.
            if (!leftActive && !areaPressed)
            {
                if (m_leftInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 2 && controllerSelect))
                {
                    bool cardSelected = false;
                    bool left = false;

                    if (m_leftCardID.Count == 1)
                    {
                        cardSelected = true;
                        left = false;
                        m_leftInteraction.Deactivate();
                    }
                    else if (m_leftInteraction.x < -(mouseTriggerPoint) ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_leftInteraction.Deactivate();
                    }
                    else if (m_leftInteraction.x > mouseTriggerPoint ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_leftInteraction.Deactivate();
                    }
                    else if (m_leftInteraction.hasReleasedAfterHavingBeenPressed)
                    {
                        m_leftInteraction.Deactivate();
                        m_leftInteraction.ActivateScrolled(2, 0, -1, 0);
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            hoverID = availableSlots[0];
                            controllerSelect = false;
                        }

                        leftActive = true;
                        m_currentSelection = SelectionArea.Left;
                        if (left)
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_leftHighlightAnim, m_leftCardID, false, SelectionArea.Left));
                                m_mouseSelectionQue.Add(PlayLeftHandAnimations(m_settings.m_leftHandLeftAnimation, m_settings.m_leftHighlightAnim, m_leftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandLeftAnimation, m_settings.m_leftHighlightAnim, m_leftCardID));
                            }
                        }
                        else
                        {
                            if (!m_controllerInputDevice)
                            {
                                m_mouseSelectionHighlightQue.Add(HighlightRoutine(m_settings.m_leftHighlightAnim, m_leftCardID, true, SelectionArea.Left));
                                m_mouseSelectionQue.Add(PlayRightHandAnimations(m_settings.m_rightHandLeftAnimation, m_settings.m_leftHighlightAnim, m_leftCardID));
                            }
                            else
                            {
                                yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandLeftAnimation, m_settings.m_leftHighlightAnim, m_leftCardID));
                            }

                        }

                        if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            else
                            {
                                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                                {
                                    m_controllerValidateUI[i].enabled = (i == hoverID);
                                }
                            }
                            currentHover = HoverHighlight(hoverID, currentHover);
                        }
                    }
                }
            }

            // One pass per frame.
            yield return null;
        }
    }

    /// <summary>
    /// Plays queued highlight routines one after another; an entry stays in the queue until its
    /// routine finishes.
    /// </summary>
    private IEnumerator PlayHighlightQue()
    {
        while (true)
        {
            yield return null ;

            if (m_mouseSelectionHighlightQue.Count > 0)
            {
                IEnumerator ienumerator = m_mouseSelectionHighlightQue[0];
                yield return StartCoroutine(ienumerator);
                m_mouseSelectionHighlightQue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Plays queued hand routines one after another. An entry is removed only after its routine
    /// completes, so a non-zero count means a pickup is still playing, which AutoGather waits on.
    /// </summary>
    private IEnumerator PlayMouseRoutine()
    {
        while (true)
        {
            yield return null;

            if (m_mouseSelectionQue.Count > 0)
            {
                IEnumerator ienumerator = m_mouseSelectionQue[0];
                yield return StartCoroutine(ienumerator);
                m_mouseSelectionQue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Maps a gamepad hover id to its area and restarts the hover highlight only when the area
    /// changes, so calling it after every step does not restart the looping animations. Returns the
    /// area now hovered; an id outside 0 to 6 leaves it unchanged.
    /// </summary>
    private SelectionArea HoverHighlight(int hoverID, SelectionArea currentHover)
    {
        switch (hoverID)
        {
            case 0:
                if (currentHover != SelectionArea.BottomCentre)
                {
                    currentHover = SelectionArea.BottomCentre;
                    SetupHighlight(m_settings.m_bottomCentreHighlightAnim, SelectionArea.BottomCentre, m_bottomCentreCardID);
                }
                break;
            case 1:
                if(currentHover != SelectionArea.BottomLeft)
                {
                    currentHover = SelectionArea.BottomLeft;
                    SetupHighlight(m_settings.m_bottomLeftHighlightAnim, SelectionArea.BottomLeft, m_bottomLeftCardID);
                }
                break;
            case 2:
                if (currentHover != SelectionArea.Left)
                {
                    currentHover = SelectionArea.Left;
                    SetupHighlight(m_settings.m_leftHighlightAnim, SelectionArea.Left, m_leftCardID);
                }
                break;
            case 3:
                if (currentHover != SelectionArea.TopLeft)
                {
                    currentHover = SelectionArea.TopLeft;
                    SetupHighlight(m_settings.m_topLeftHighlightAnim, SelectionArea.TopLeft, m_topLeftCardID);
                }
                break;
            case 4:
                if (currentHover != SelectionArea.TopCentre)
                {
                    currentHover = SelectionArea.TopCentre;
                    SetupHighlight(m_settings.m_topCentreHighlightAnim, SelectionArea.TopCentre, m_topCentreCardID);
                }
                break;
            case 5:
                if (currentHover != SelectionArea.TopRight)
                {
                    currentHover = SelectionArea.TopRight;
                    SetupHighlight(m_settings.m_topRightHighlightAnim, SelectionArea.TopRight, m_topRightCardID);
                }
                break;
            case 6:
                if (currentHover != SelectionArea.BottomRight)
                {
                    currentHover = SelectionArea.BottomRight;
                    SetupHighlight(m_settings.m_bottomRightHighlightAnim, SelectionArea.BottomRight, m_bottomRightCardID);
                }
                break;
        }

        return currentHover;
    }

    /// <summary>
    /// Selection view: every other non-empty area gets its darken loop on consecutive animation
    /// tracks from 0, then the selected area's cards get select loops on the tracks after them.
    /// Example: two darkened cards in bottom centre take tracks 0 and 1 and three in bottom left
    /// take 2 to 4, so the selected clump starts at track 5.
    /// </summary>
    private void SetupCardSelection(SelectionArea currentHover)
    {
        Skeleton highlightSkeleton = m_cardsHighlight.Skeleton;
        m_cardsAnimState.ClearTracks();
        int animCardIndx = 0;

        // Areas with no cards left are skipped and take no tracks.
        if (m_bottomCentreCardID.Count > 0 && currentHover != SelectionArea.BottomCentre)
            AddCardDarkSkin(SelectionArea.BottomCentre, m_bottomCentreCardID, ref animCardIndx);

        if (m_bottomLeftCardID.Count > 0 && currentHover != SelectionArea.BottomLeft)
            AddCardDarkSkin(SelectionArea.BottomLeft, m_bottomLeftCardID, ref animCardIndx);

        if (m_bottomRightCardID.Count > 0 && currentHover != SelectionArea.BottomRight)
            AddCardDarkSkin(SelectionArea.BottomRight, m_bottomRightCardID, ref animCardIndx);

        if (m_topCentreCardID.Count > 0 && currentHover != SelectionArea.TopCentre)
            AddCardDarkSkin(SelectionArea.TopCentre, m_topCentreCardID, ref animCardIndx);

        if (m_topLeftCardID.Count > 0 && currentHover != SelectionArea.TopLeft)
            AddCardDarkSkin(SelectionArea.TopLeft, m_topLeftCardID, ref animCardIndx);

        if (m_topRightCardID.Count > 0 && currentHover != SelectionArea.TopRight)
            AddCardDarkSkin(SelectionArea.TopRight, m_topRightCardID, ref animCardIndx);

        if (m_leftCardID.Count > 0 && currentHover != SelectionArea.Left)
            AddCardDarkSkin(SelectionArea.Left, m_leftCardID, ref animCardIndx);

        // The selected area adds its highlight slot skins and loops the select animation for each
        // card's position.
        switch (currentHover)
        {
            case SelectionArea.BottomCentre:
                for (int i = 0; i < m_bottomCentreCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightBottomCentreSkins[m_bottomCentreCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_bottomCentreSelectAnim[m_bottomCentreCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.BottomLeft:
                for (int i = 0; i < m_bottomLeftCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightBottomLeftSkins[m_bottomLeftCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_bottomLeftSelectAnim[m_bottomLeftCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.BottomRight:
                for (int i = 0; i < m_bottomRightCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightBottomRightSkins[m_bottomRightCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_bottomRightSelectAnim[m_bottomRightCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.TopCentre:
                for (int i = 0; i < m_topCentreCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightTopCentreSkins[m_topCentreCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_topCentreSelectAnim[m_topCentreCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.TopLeft:
                for (int i = 0; i < m_topLeftCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightTopLeftSkins[m_topLeftCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_topLeftSelectAnim[m_topLeftCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.TopRight:
                for (int i = 0; i < m_topRightCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightTopRightSkins[m_topRightCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_topRightSelectAnim[m_topRightCardID[i].cardIndex], true, 0);
                }
                break;
            case SelectionArea.Left:
                for (int i = 0; i < m_leftCardID.Count; i++)
                {
                    highlightSkeleton.Skin.AddAttachments(highlightSkeleton.Data.FindSkin(m_settings.m_cardsHighlightLeftSkins[m_leftCardID[i].cardIndex]));
                    highlightSkeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(highlightSkeleton);
                    m_cardsAnimState.AddAnimation(animCardIndx + i, m_settings.m_leftSelectAnim[m_leftCardID[i].cardIndex], true, 0);
                }
                break;
        }
    }

    /// <summary>
    /// Adds one darken loop per card in the area on tracks starting at index, and advances index
    /// past them so the caller's next area continues on free tracks. An area with no skin set
    /// leaves index unchanged.
    /// </summary>
    private void AddCardDarkSkin(SelectionArea area, List<CardTrack> tracks, ref int index)
    {
        Skeleton skeleton = m_cardsHighlight.Skeleton;
        List<CardTrack> copiedTracks = new List<CardTrack>(tracks);
        string[] skins = null;
        string[] anims = null;
        switch (area)
        {
            case SelectionArea.BottomCentre:
                skins = m_settings.m_cardsHighlightBottomCentreSkins;
                anims = m_settings.m_bottomCentreDarkenAnim;
                break;
            case SelectionArea.BottomLeft:
                skins = m_settings.m_cardsHighlightBottomLeftSkins;
                anims = m_settings.m_bottomLeftDarkenAnim;
                break;
            case SelectionArea.BottomRight:
                skins = m_settings.m_cardsHighlightBottomRightSkins;
                anims = m_settings.m_bottomRightDarkenAnim;
                break;
            case SelectionArea.TopCentre:
                skins = m_settings.m_cardsHighlightTopCentreSkins;
                anims = m_settings.m_topCentreDarkenAnim;
                break;
            case SelectionArea.TopLeft:
                skins = m_settings.m_cardsHighlightTopLeftSkins;
                anims = m_settings.m_topLeftDarkenAnim;
                break;
            case SelectionArea.TopRight:
                skins = m_settings.m_cardsHighlightTopRightSkins;
                anims = m_settings.m_topRightDarkenAnim;
                break;
            case SelectionArea.Left:
                skins = m_settings.m_cardsHighlightLeftSkins;
                anims = m_settings.m_leftDarkenAnim;
                break;
        }

        if (skins != null)
        {
            int animCardIndx = index;
            for (int i = 0; i < copiedTracks.Count; i++)
            {
                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(skins[copiedTracks[i].cardIndex]));
                skeleton.SetSlotsToSetupPose();
                m_cardsAnimState.Apply(skeleton);
                m_cardsAnimState.AddAnimation(animCardIndx + i, anims[copiedTracks[i].cardIndex], true, 0);
                index++;
            }
        }
    }

    /// <summary>
    /// Rebuilds both hand skins from the player skins alone, which drops any held card attachment,
    /// then puts both hands in setup pose with an empty animation on track 0.
    /// </summary>
    private void ResetPlayerSkeleton()
    {
        Skeleton leftSkeleton = m_leftHand.Skeleton;
        Skeleton rightSkeleton = m_rightHand.Skeleton;

        leftSkeleton.Skin.Clear();
        rightSkeleton.Skin.Clear();

        leftSkeleton.Skin.AddAttachments(m_leftHandSkin);
        rightSkeleton.Skin.AddAttachments(m_rightHandSkin);

        leftSkeleton.SetSlotsToSetupPose();
        rightSkeleton.SetSlotsToSetupPose();

        m_leftHandAnimState.Apply(leftSkeleton);
        m_rightHandAnimState.Apply(rightSkeleton);

        m_leftHandAnimState.SetEmptyAnimation(0, 0);
        m_rightHandAnimState.SetEmptyAnimation(0, 0);
    }

    /// <summary>
    /// Left-hand pickup of one area's cards. animations[0] plays first on both hands, animations[1]
    /// to [Length - 2] are the steps for slot positions 0 upward, and the last entry plays on both
    /// hands at the end. Cards leave the front of tracks, lowest position first, and each goes to
    /// m_collectedCards, is marked Tracked and is shown in the left hand.
    /// </summary>
    private IEnumerator PlayLeftHandAnimations(string[] animations, string[] highlightAnim, List<CardTrack> tracks)
    {
        if (m_controllerInputDevice)
        {
            if (m_settings.m_controllerLabelUI)
            {
                m_controllerSelectLabel.SetActive(false);
                m_controllerDeselectLabel.SetActive(false);
            }
            else
            {
                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                {
                    m_controllerValidateUI[i].enabled = false;
                }
            }
        }

        // Under gamepad input the pickup highlight plays to its end before the hands move; mouse
        // picks queue their highlight separately, so none starts here for them.
        if (m_highlightRoutine == null && !HasCompleted && m_controllerInputDevice)
        {
            m_highlightRoutine = HighlightRoutine(highlightAnim, tracks, false);
            yield return StartCoroutine(m_highlightRoutine);
        }

        Skeleton leftSkeleton = m_leftHand.Skeleton;

        // Both hands play the first entry, and only the left hand's is awaited.
        var animEntry = m_leftHandAnimState.SetAnimation(0, animations[0], false);
        m_rightHandAnimState.SetAnimation(0, animations[0], false);
        yield return new WaitForSpineAnimationComplete(animEntry);

        // The right hand plays the entry indexed by the count of cards left while the left hand
        // steps through the positions. A card is taken when the step for position i - 1 matches
        // the first card's cardIndex. Example: a clump at positions 1 and 2 is taken on steps 2
        // and 3.
        while (tracks.Count > 0)
        {
            m_rightHandAnimState.SetAnimation(0, animations[tracks.Count], false);
            for (int i = 1; i < animations.Length - 1; i++)
            {
                animEntry = m_leftHandAnimState.SetAnimation(0, animations[i], false);
                yield return new WaitForSpineAnimationComplete(animEntry);

                if (i - 1 == tracks[0].cardIndex)
                {
                    var track = tracks[0];
                    tracks.RemoveAt(0);

                    // Collection order is pickup order; RefreshHandStackUI then moves the stack
                    // focus to the next slot.
                    m_collectedCards.Add(track.card);
                    track.card.SetState(CardState.Tracked);
                    RefreshHandStackUI();

                    // Rebuilds the left hand skin with the card-holding skin and points its card
                    // attachment at the picked card's image.
                    leftSkeleton.Skin.Clear();
                    leftSkeleton.Skin.AddAttachments(m_leftHandSkin);
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_leftCardHandSkin));
                    leftSkeleton.Skin.GetAttachment(LEFT_CARD_SLOT_NAME, LEFT_CARD_ATTACHMENT_NAME, leftSkeleton).SetRegion(CardAtlasRegions.instance[track.card]);
                    leftSkeleton.SetSlotsToSetupPose();

                    m_leftHandAnimState.Apply(leftSkeleton);
                    ObjectExtensions.Ref(m_settings.m_pickupSfx)?.Play(false, 1f, null);

                    // m_pickupDelayTime separates successive pickups.
                    yield return new WaitForSeconds(m_settings.m_pickupDelayTime);
                }

                // Ends the sweep as soon as the last card is taken, skipping the remaining steps.
                if (tracks.Count == 0)
                    break;

                yield return null;
            }
        }

        // The last entry plays on both hands, and the left hand's is awaited before its card slot
        // is emptied.
        m_rightHandAnimState.SetAnimation(0, animations[animations.Length - 1], false);
        animEntry = m_leftHandAnimState.SetAnimation(0, animations[animations.Length - 1], false);
        yield return new WaitForSpineAnimationComplete(animEntry);

        // Clears the hand card slot before the reset, so no card stays shown in the hand.
        leftSkeleton.FindSlot(LEFT_CARD_SLOT_NAME).Attachment = null;
        ResetPlayerSkeleton();
    }

    /// <summary>
    /// Right-hand mirror of PlayLeftHandAnimations: steps run from Length - 2 down to 1, and cards
    /// leave the back of tracks, highest position first, while the left hand plays the entry for
    /// the first remaining card's position plus one.
    /// </summary>
    private IEnumerator PlayRightHandAnimations(string[] animations, string[] highlightAnim, List<CardTrack> tracks)
    {
        if (m_controllerInputDevice)
        {
            if (m_settings.m_controllerLabelUI)
            {
                m_controllerSelectLabel.SetActive(false);
                m_controllerDeselectLabel.SetActive(false);
            }
            else
            {
                for (int i = 0; i < m_controllerValidateUI.Length; i++)
                {
                    m_controllerValidateUI[i].enabled = false;
                }
            }
        }

        if (m_highlightRoutine == null && !HasCompleted && m_controllerInputDevice)
        {
            m_highlightRoutine = HighlightRoutine(highlightAnim, tracks, true);
            yield return StartCoroutine(m_highlightRoutine);
        }


        Skeleton rightSkeleton = m_rightHand.Skeleton;

        m_leftHandAnimState.SetAnimation(0, animations[0], false);
        var animEntry = m_rightHandAnimState.SetAnimation(0, animations[0], false);
        yield return new WaitForSpineAnimationComplete(animEntry);

        while (tracks.Count > 0)
        {
            m_leftHandAnimState.SetAnimation(0, animations[tracks[0].cardIndex + 1], false);
            for (int i = animations.Length - 2; i > 0; i--)
            {
                // Plays the reach for slot i - 1, counting down; slots the clump does not cover
                // are passed over with no pickup.
                animEntry = m_rightHandAnimState.SetAnimation(0, animations[i], false);
                yield return new WaitForSpineAnimationComplete(animEntry);

                // Example: a clump at positions 1 and 2 loses position 2 on step 3 and position 1
                // on step 2.
                if (i - 1 == tracks[tracks.Count - 1].cardIndex)
                {
                    var track = tracks[tracks.Count - 1];
                    tracks.RemoveAt(tracks.Count - 1);

                    track.card.SetState(CardState.Tracked);
                    m_collectedCards.Add(track.card);
                    RefreshHandStackUI();

                    rightSkeleton.Skin.Clear();
                    rightSkeleton.Skin.AddAttachments(m_rightHandSkin);
                    rightSkeleton.Skin.AddAttachments(rightSkeleton.Data.FindSkin(m_settings.m_rightCardHandSkin));
                    rightSkeleton.Skin.GetAttachment(RIGHT_CARD_SLOT_NAME, RIGHT_CARD_ATTACHMENT_NAME, rightSkeleton).SetRegion(CardAtlasRegions.instance[track.card]);
                    rightSkeleton.SetSlotsToSetupPose();

                    m_rightHandAnimState.Apply(rightSkeleton);

                    ObjectExtensions.Ref(m_settings.m_pickupSfx)?.Play(false, 1f, null);

                    yield return new WaitForSeconds(m_settings.m_pickupDelayTime);
                }

                if (tracks.Count == 0)
                    break;

                yield return null;
            }
        }

        animEntry = m_rightHandAnimState.SetAnimation(0, animations[animations.Length - 1], false);
        m_leftHandAnimState.SetAnimation(0, animations[animations.Length - 1], false);
        yield return new WaitForSpineAnimationComplete(animEntry);

        rightSkeleton.FindSlot(RIGHT_CARD_SLOT_NAME).Attachment = null;
        ResetPlayerSkeleton();
    }

    /// <summary>
    /// Ends the round. Every area whose interaction is still active is gathered with a fixed hand
    /// (left for bottom centre, bottom left, top left and left; right for bottom right, top centre
    /// and top right) after queued mouse pickups finish. The collected cards then go back on the
    /// deck, the stack is checked, tracked positions are marked and the component disables itself.
    /// </summary>
    public void AutoGather()
    {
        if (m_settings.m_controllerLabelUI)
        {
            m_controllerSelectLabel.SetActive(false);
            m_controllerDeselectLabel.SetActive(false);
        }
        else
        {
            for (int i = 0; i < m_controllerValidateUI.Length; i++)
            {
                m_controllerValidateUI[i].enabled = false;
            }
        }

        suspicionSystem.StopTiming();

        List<string[]> animations = new List<string[]>();
        List<string[]> highlightAnimations = new List<string[]>();
        List<List<CardTrack>> tracks = new List<List<CardTrack>>();
        List<bool> sides = new List<bool>();

        // Each still-active area is recorded with its animation set, highlight set, track list and
        // hand, then deactivated so it is not recorded twice.
        if (m_bottomCentreInteraction.isActive)
        {
            animations.Add(m_settings.m_leftHandBottomCentreAnimation);
            highlightAnimations.Add(m_settings.m_bottomCentreHighlightAnim);
            tracks.Add(m_bottomCentreCardID);
            sides.Add(true);

            m_bottomCentreInteraction.Deactivate();
        }

        if (m_bottomLeftInteraction.isActive)
        {
            animations.Add(m_settings.m_leftHandBottomLeftAnimation);
            highlightAnimations.Add(m_settings.m_bottomLeftHighlightAnim);
            tracks.Add(m_bottomLeftCardID);
            sides.Add(true);

            m_bottomLeftInteraction.Deactivate();
        }

        if (m_bottomRightInteraction.isActive)
        {
            animations.Add(m_settings.m_rightHandBottomRightAnimation);
            highlightAnimations.Add(m_settings.m_bottomRightHighlightAnim);
            tracks.Add(m_bottomRightCardID);
            sides.Add(false);

            m_bottomRightInteraction.Deactivate();
        }

        if (m_topCentreInteraction.isActive)
        {
            animations.Add(m_settings.m_rightHandTopCentreAnimation);
            highlightAnimations.Add(m_settings.m_topCentreHighlightAnim);
            tracks.Add(m_topCentreCardID);
            sides.Add(false);

            m_topCentreInteraction.Deactivate();
        }

        if (m_topLeftInteraction.isActive)
        {
            animations.Add(m_settings.m_leftHandTopLeftAnimation);
            highlightAnimations.Add(m_settings.m_topLeftHighlightAnim);
            tracks.Add(m_topLeftCardID);
            sides.Add(true);

            m_topLeftInteraction.Deactivate();
        }

        if (m_topRightInteraction.isActive)
        {
            animations.Add(m_settings.m_rightHandTopRightAnimation);
            highlightAnimations.Add(m_settings.m_topRightHighlightAnim);
            tracks.Add(m_topRightCardID);
            sides.Add(false);

            m_topRightInteraction.Deactivate();
        }

        if (m_leftInteraction.isActive)
        {
            animations.Add(m_settings.m_leftHandLeftAnimation);
            highlightAnimations.Add(m_settings.m_leftHighlightAnim);
            tracks.Add(m_leftCardID);
            sides.Add(true);

            m_leftInteraction.Deactivate();
        }

        // The pickups run in a coroutine, so AutoGather returns before any card is gathered.
        StartCoroutine(IEnum());

        IEnumerator IEnum()
        {
            // Waits until the mouse hand queue is empty, then stops its player; the count drops
            // only when the routine playing completes.
            if (m_mouseSelectionQue.Count > 0)
            {
                while (m_mouseSelectionQue.Count != 0)
                    yield return null;

                StopCoroutine(m_mouseRoutine);
                m_mouseRoutine = null;
            }

            // Stops a gamepad highlight still running and clears the overlay.
            if (m_highlightRoutine != null)
            {
                StopCoroutine(m_highlightRoutine);
                m_cardsAnimState.ClearTracks();
                m_cardsHighlight.Skeleton.Skin.Clear();
            }

            // Remaining areas are gathered one at a time in the order recorded above.
            for (int i = 0; i < animations.Count; i++)
            {
                Debug.Log(animations[i] + " | " + highlightAnimations[i] + " | " + tracks[i] + " | " + sides[i]);
                if (sides[i])
                {
                    yield return StartCoroutine(PlayLeftHandAnimations(animations[i], highlightAnimations[i], tracks[i]));
                }
                else
                {
                    yield return StartCoroutine(PlayRightHandAnimations(animations[i], highlightAnimations[i], tracks[i]));
                }
            }

            // One frame passes after the last pickup before the cards go back to the deck.
            yield return null;

            // Collected cards return to the deck last to first, so the first card collected is
            // added last. Cards whose collected index is below the stack depth become Exposed, any
            // extra ones None. Example: depth 5 with 7 collected sets indices 6 and 5 to None and
            // 4 down to 0 to Exposed.
            for (int i = m_collectedCards.Count - 1; i >= 0; i--)
            {
                var newState = i < m_stack.StackDepth
                    ? CardState.Exposed
                    : CardState.None;
                m_collectedCards[i].SetState(newState);
                m_deck.Add(m_collectedCards[i]);
            }

            // The outcome is judged on the deck once the collected cards are back on it. The
            // failure flag is only ever set, never cleared.
            if (!m_stack.IsSatisfiedBy(m_deck, CardState.None, true) && failedTechniqueVar != null && !failedTechniqueVar.value)
            {
                failedTechniqueVar.value = true;
            }

            // Marks the tracked deck positions: desiredCount plus any Versailles extras, spaced by
            // m_shuffleCardsNumber from m_desiredPosition. With position 3, spacing 5, three
            // wanted and one extra, positions 3, 8, 13 and 18 are marked.
            for (int i = 0; i < m_desiredCount + m_extraToTrack; i++)
                m_deck[m_desiredPosition + i * m_shuffleCardsNumber, true].SetState(CardState.Tracked);

            enabled = false;
        }
    }

    /// <summary>
    /// Runs after every m_cards skeleton update and rebuilds the table skin from the area lists, so
    /// a card removed from its list disappears on the next update.
    /// </summary>
    private void UpdateSkins(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_cards.Skeleton;
        skeleton.Skin.Clear();

        if (m_bottomLeftCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomLeftCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsBottomLeftSkins[m_bottomLeftCardID[i].cardIndex]));
            }
        }

        if (m_bottomCentreCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomCentreCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsBottomCentreSkins[m_bottomCentreCardID[i].cardIndex]));
            }
        }

        if (m_bottomRightCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomRightCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsBottomRightSkins[m_bottomRightCardID[i].cardIndex]));
            }
        }

        if (m_topCentreCardID.Count > 0)
        {
            for (int i = 0; i < m_topCentreCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsTopCentreSkins[m_topCentreCardID[i].cardIndex]));
            }
        }

        if (m_topLeftCardID.Count > 0)
        {
            for (int i = 0; i < m_topLeftCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsTopLeftSkins[m_topLeftCardID[i].cardIndex]));
            }
        }

        if (m_topRightCardID.Count > 0)
        {
            for (int i = 0; i < m_topRightCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsTopRightSkins[m_topRightCardID[i].cardIndex]));
            }
        }

        if (m_leftCardID.Count > 0)
        {
            for (int i = 0; i < m_leftCardID.Count; i++)
            {
                skeleton.Skin.AddSkin(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkins[m_leftCardID[i].cardIndex]));
            }
        }

        skeleton.SetSlotsToSetupPose();
    }

    /// <summary>
    /// Plays one-shot highlight animations on an area's cards, one card per m_highlightDelay, first
    /// to last or last to first, each on the track of its list index. Gamepad picks name the area
    /// through m_currentSelection; mouse-queued picks pass it in, since a queued routine runs after
    /// later picks may have changed m_currentSelection.
    /// </summary>
    private IEnumerator HighlightRoutine(string[] anims, List<CardTrack> tracks, bool reverse = false, SelectionArea selection = SelectionArea.None)
    {
        Skeleton skeleton = m_cardsHighlight.Skeleton;
        m_cardsAnimState.ClearTracks();
        skeleton.Skin.Clear();

        // Works on a copy because the mouse hand queue can remove entries from the live list while
        // this routine waits.
        List<CardTrack> copiedTracks = new List<CardTrack>(tracks);
        string[] skins = null;

        switch (m_controllerInputDevice ? m_currentSelection : selection)
        {
            case SelectionArea.BottomCentre:
                skins = m_settings.m_cardsHighlightBottomCentreSkins;
                break;
            case SelectionArea.BottomLeft:
                skins = m_settings.m_cardsHighlightBottomLeftSkins;
                break;
            case SelectionArea.BottomRight:
                skins = m_settings.m_cardsHighlightBottomRightSkins;
                break;
            case SelectionArea.TopCentre:
                skins = m_settings.m_cardsHighlightTopCentreSkins;
                break;
            case SelectionArea.TopLeft:
                skins = m_settings.m_cardsHighlightTopLeftSkins;
                break;
            case SelectionArea.TopRight:
                skins = m_settings.m_cardsHighlightTopRightSkins;
                break;
            case SelectionArea.Left:
                skins = m_settings.m_cardsHighlightLeftSkins;
                break;
        }

        if (skins != null)
        {
            // First to last for left-hand picks, last to first for right-hand picks; each card
            // keeps the track of its list index either way.
            if (!reverse)
            {
                for (int i = 0; i < copiedTracks.Count; i++)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(skins[copiedTracks[i].cardIndex]));
                    skeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(skeleton);
                    m_cardsAnimState.AddAnimation(i, anims[copiedTracks[i].cardIndex], false, 0);

                    yield return new WaitForSeconds(m_settings.m_highlightDelay);
                }
            }
            else
            {
                for (int i = copiedTracks.Count - 1; i >= 0; i--)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(skins[copiedTracks[i].cardIndex]));
                    skeleton.SetSlotsToSetupPose();
                    m_cardsAnimState.Apply(skeleton);
                    m_cardsAnimState.AddAnimation(i, anims[copiedTracks[i].cardIndex], false, 0);

                    yield return new WaitForSeconds(m_settings.m_highlightDelay);
                }
            }
        }

        // Pads the time after the last card to 0.48 s minus the delay: with a 0.1 s delay the
        // final wait is 0.38 s.
        yield return new WaitForSeconds(0.48f - m_settings.m_highlightDelay);

        // Clearing m_highlightRoutine lets the next gamepad pickup start its highlight.
        m_currentSelection = SelectionArea.None;
        m_cardsAnimState.ClearTracks();
        skeleton.Skin.Clear();

        m_highlightRoutine = null;
    }

    /// <summary>
    /// Hover highlight: clears the overlay, then loops each card's highlight animation on the track
    /// of its list index, adding skins from the last card to the first.
    /// </summary>
    private void SetupHighlight(string[] anims, SelectionArea hoverArea, List<CardTrack> tracks)
    {
        Skeleton skeleton = m_cardsHighlight.Skeleton;
        m_cardsAnimState.ClearTracks();
        skeleton.Skin.Clear();

        List<CardTrack> copiedTracks = new List<CardTrack>(tracks);
        string[] skins = null;

        switch (hoverArea)
        {
            case SelectionArea.BottomCentre:
                skins = m_settings.m_cardsHighlightBottomCentreSkins;
                break;
            case SelectionArea.BottomLeft:
                skins = m_settings.m_cardsHighlightBottomLeftSkins;
                break;
            case SelectionArea.BottomRight:
                skins = m_settings.m_cardsHighlightBottomRightSkins;
                break;
            case SelectionArea.TopCentre:
                skins = m_settings.m_cardsHighlightTopCentreSkins;
                break;
            case SelectionArea.TopLeft:
                skins = m_settings.m_cardsHighlightTopLeftSkins;
                break;
            case SelectionArea.TopRight:
                skins = m_settings.m_cardsHighlightTopRightSkins;
                break;
            case SelectionArea.Left:
                skins = m_settings.m_cardsHighlightLeftSkins;
                break;
        }

        if (skins != null)
        {
            for (int i = copiedTracks.Count - 1; i >= 0; i--)
            {
                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(skins[copiedTracks[i].cardIndex]));
                skeleton.SetSlotsToSetupPose();
                skeleton.UpdateCache();
                m_cardsAnimState.Apply(skeleton);
                m_cardsAnimState.AddAnimation(i, anims[copiedTracks[i].cardIndex], true, 0);
            }
        }
    }

    /// <summary>
    /// Focuses the slot after the last collected card, so three collected cards focus slot 3, then
    /// redraws the collected cards.
    /// </summary>
    private void RefreshHandStackUI()
    {
        m_handStackUI.SetFocussedSlots(m_collectedCards.Count);
        m_handStackUI.Refresh(m_collectedCards, false);
    }

    private void IntroduceGame()
    {
        StartCoroutine(IntroSequence());
    }

    /// <summary>
    /// Tutorial flow: lays out the practise table, waits for phase "start", shows the last stack
    /// slot focused until "shown-focus", clears the focus until "hidden-focus", then hands over to
    /// IntroGather.
    /// </summary>
    private IEnumerator IntroSequence()
    {
        IntroCardsSetup();

        yield return m_settings.techPhaseController.CompletedPhase("start");

        // With a stack depth of 5 this focuses slot 4.
        m_handStackUI.SetFocussedSlots(m_stack.StackDepth - 1);
        m_handStackUI.Refresh(m_collectedCards,true);

        yield return m_settings.techPhaseController.CompletedPhase("shown-focus");

        m_handStackUI.ClearFocussedSlots();
        m_handStackUI.Refresh(m_collectedCards, true);

        yield return m_settings.techPhaseController.CompletedPhase("hidden-focus");

        StartCoroutine(IntroGather());
    }

    /// <summary>
    /// Practise layout: two cards each in bottom left (index 0) and bottom right (index 2), none
    /// elsewhere. If the first table card is an Ace, King, Queen or Jack it moves to index 2, so it
    /// is dealt into bottom right. RunFresh's practise deal Ace, x, y, z becomes x, y, Ace, z.
    /// </summary>
    private void IntroCardsSetup(bool runGatherer = false)
    {
        for (int i = 0; i < m_cardCounts.Length; i++)
        {
            if (i == 0 || i == 2)
                m_cardCounts[i] = 2;
            else
                m_cardCounts[i] = 0;
        }

        if (m_tableCards[0].value == CardValue.Ace ||
            m_tableCards[0].value == CardValue.King ||
            m_tableCards[0].value == CardValue.Queen ||
            m_tableCards[0].value == CardValue.Jack)
        {
            Card temp = m_tableCards.Take(0);
            m_tableCards.Insert(2, temp);
        }

        IntroTableCardSetup(runGatherer);
    }

    /// <summary>
    /// Fixed positions: bottom left uses slots 0 and 1 and bottom right slots 2 and 3, with table
    /// cards dealt in order, the first two to bottom left and the next two to bottom right.
    /// runGatherer starts IntroGather again for a retry.
    /// </summary>
    private void IntroTableCardSetup(bool runGatherer = false)
    {
        Skeleton cardsSkeleton = m_cards.Skeleton;
        cardsSkeleton.Skin.Clear();

        int cardCount;
        int randomStart;
        int deckSelection;

        cardCount = m_cardCounts[0];
        if (cardCount > 0)
        {
            // Fixed starts replace RandomStartLocation, so the practise table has the same shape
            // every time.
            randomStart = 0;
            for (int i = 0; i < cardCount; i++)
            {
                m_bottomLeftCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsBottomLeftSkins[i + randomStart]));
            }
        }

        cardCount = m_cardCounts[2];
        if (cardCount > 0)
        {
            randomStart = 2;
            for (int i = 0; i < cardCount; i++)
            {
                m_bottomRightCardID.Add(new CardTrack(i + randomStart, null));
                cardsSkeleton.Skin.AddSkin(cardsSkeleton.Data.FindSkin(m_settings.m_cardsBottomRightSkins[i + randomStart]));
            }
        }

        cardsSkeleton.SetSlotsToSetupPose();

        deckSelection = 0;
        if (m_bottomLeftCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomLeftCardID.Count; i++)
            {
                int cardIndex = m_bottomLeftCardID[i].cardIndex;
                m_bottomLeftCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[4 + cardIndex], m_tableCardAttachmentNames[4 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (m_bottomRightCardID.Count > 0)
        {
            for (int i = 0; i < m_bottomRightCardID.Count; i++)
            {
                int cardIndex = m_bottomRightCardID[i].cardIndex;
                m_bottomRightCardID[i] = new CardTrack(cardIndex, m_tableCards[deckSelection]);

                cardsSkeleton.Skin.GetAttachment(m_tableCardSlotNames[8 + cardIndex], m_tableCardAttachmentNames[8 + cardIndex], cardsSkeleton).SetRegion(CardAtlasRegions.instance[m_tableCards[deckSelection]]);
                deckSelection++;
            }
        }

        if (runGatherer)
        {
            StartCoroutine(IntroGather());
        }
    }

    /// <summary>
    /// Tutorial gather for the two practise areas. Gamepad pushes toward the right half hover
    /// bottom right (id 6), toward the left half bottom left (id 1); south selects and publishes
    /// the choice, east cancels. Each pick waits on a tutorial phase named by area and result.
    /// </summary>
    private IEnumerator IntroGather()
    {
        RefreshHandStackUI();
        if(m_controllerInputDevice && m_settings.m_controllerLabelUI)
        {
            m_controllerSelectLabel.SetActive(true);
            m_controllerDeselectLabel.SetActive(false);
        }

        ResetPlayerSkeleton();

        // Only the two practise areas are activated; the others stay inactive from Run.
        m_bottomRightInteraction.ActivateScrolled(2, 0, -1, 0);
        m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);

        bool botRightActive = false;
        bool botLeftActive = false;

        bool controllerSelect = false;
        bool controllerPressed = false;
        bool controllerAcceptInput = false;
        float angle = 0;
        float deadzone = 0.15f;
        SelectionArea currentHover;
        currentHover = SelectionArea.None;
        // Only ids 1 and 6 can be hovered, and hover starts at -1, so a south press does nothing
        // until a push has picked an area.
        List<int> availableSlots = new List<int>();
        availableSlots.Add(1);
        availableSlots.Add(6);
        int hoverID = -1;
        // -1 marks that no clump is selected.
        m_settings.m_introSelectedClumpID.value = -1;

        if(m_controllerInputDevice)
        {
            m_tutorialPromptController.value = "swipe";
        }

        while (true)
        {
            if (m_controllerInputDevice)
            {
                if (Mathf.Abs(m_inputPosition.x) > deadzone || Mathf.Abs(m_inputPosition.y) > deadzone || m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                {
                    controllerAcceptInput = true;

                    if(m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                    {
                        // Unlike Gather, angles here are raw: D-pad east 0, north 90, west 180,
                        // south 270, and the stick gives atan2 in degrees from -180 to 180.
                        angle = m_dpadEastButtonPress ? 0 : m_dpadNorthButtonPress ? 90 : m_dpadSouthButtonPress ? 270 : 180;
                    }
                    else
                    {
                        angle = Mathf.Atan2(m_inputPosition.y, m_inputPosition.x) * Mathf.Rad2Deg;
                    }
                }
                else
                {
                    controllerAcceptInput = false;
                    angle = 0;
                }
            }

            if (m_controllerInputDevice)
            {
                if (!controllerSelect && controllerAcceptInput)
                {
                    // The half from above -90 up to 90 hovers bottom right and the rest bottom
                    // left; an id already picked is off the list, so hover does not move onto it.
                    if (angle > -90 && angle <= 90)
                    {
                        if (availableSlots.Contains(6))
                            hoverID = 6;
                    }
                    else if (angle <= -90 || angle > 90)
                    {
                        if (availableSlots.Contains(1))
                            hoverID = 1;
                    }

                    switch (hoverID)
                    {
                        case 1:
                            if (currentHover != SelectionArea.BottomLeft)
                            {
                                currentHover = SelectionArea.BottomLeft;
                                SetupHighlight(m_settings.m_bottomLeftHighlightAnim, SelectionArea.BottomLeft, m_bottomLeftCardID);
                            }
                            break;
                        case 6:
                            if (currentHover != SelectionArea.BottomRight)
                            {
                                currentHover = SelectionArea.BottomRight;
                                SetupHighlight(m_settings.m_bottomRightHighlightAnim, SelectionArea.BottomRight, m_bottomRightCardID);
                            }
                            break;

                    }
                }

                // The prompt names the swipe for the selected id, swipeLeft for bottom left's id 1
                // and swipeRight otherwise, and the selected id is published through
                // m_introSelectedClumpID.
                if (!controllerSelect && m_southButtonPress && hoverID != -1)
                {
                    if(m_controllerInputDevice)
                    {
                        m_tutorialPromptController.value = hoverID == 1 ? "swipeLeft" : "swipeRight";
                    }

                    if (m_settings.m_controllerLabelUI)
                    {
                        m_controllerSelectLabel.SetActive(false);
                        m_controllerDeselectLabel.SetActive(true);
                    }
                    controllerSelect = true;
                    m_settings.m_introSelectedClumpID.value = hoverID;

                    // Latching here means a swipe counts only after the stick has come back within
                    // 0.2 on both axes, so the push that chose the area is not read as a swipe.
                    controllerPressed = true;

                    m_southButtonPress = false;
                }

                // Cancel clears the selection, publishes -1 and restores the generic swipe prompt.
                if (controllerSelect && m_eastButtonPress)
                {
                    if (m_controllerInputDevice)
                    {
                        m_tutorialPromptController.value = "swipe";
                    }

                    if (m_settings.m_controllerLabelUI)
                    {
                        m_controllerSelectLabel.SetActive(true);
                        m_controllerDeselectLabel.SetActive(false);
                    }
                    controllerSelect = false;
                    m_settings.m_introSelectedClumpID.value = -1;
                    m_eastButtonPress = false;
                }

                // Only the stick is checked, with a 0.2 threshold rather than the 0.15 deadzone.
                if (m_controllerInputDevice && controllerPressed && Mathf.Abs(m_inputPosition.x) < 0.2f && Mathf.Abs(m_inputPosition.y) < 0.2f)
                {
                    controllerPressed = false;
                }
            }

            bool areaPressed = false;

            if (!botRightActive)
            {
                if (m_bottomRightInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 6 && controllerSelect))
                {
                    areaPressed = true;
                    bool cardSelected = false;
                    bool left = false;
                    // Bottom right: a left swipe takes the cards with the right hand and counts as
                    // correct; a right swipe uses the left hand and counts as incorrect.
                    if (m_bottomRightInteraction.x < -0.5f ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = true;
                        left = false;
                        m_bottomRightInteraction.Deactivate();
                    }
                    else if (m_bottomRightInteraction.x > 0.5f ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_bottomRightInteraction.Deactivate();
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(false);
                                m_controllerDeselectLabel.SetActive(false);
                            }

                            hoverID = -1;
                            m_settings.m_introSelectedClumpID.value = -1;
                            controllerSelect = false;
                        }
                        // Any pick clears the prompt before the hands animate.
                        if(m_tutorialPromptController != null)
                        {
                            m_tutorialPromptController.value = "";
                        }

                        botRightActive = true;
                        m_currentSelection = SelectionArea.BottomRight;
                        if (left)
                        {
                            yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                        }
                        else
                        {
                            yield return StartCoroutine(PlayRightHandAnimations(m_settings.m_rightHandBottomRightAnimation, m_settings.m_bottomRightHighlightAnim, m_bottomRightCardID));
                        }

                        if(m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            currentHover = SelectionArea.None;
                        }

                        // The phase name joins the area and the result, for example
                        // high-cards-correct after a right-hand pick from bottom right.
                        string selectionTag = left ? "incorrect" : "correct";
                        yield return m_settings.techPhaseController.CompletedPhase("high-cards-" +selectionTag);
                    }
                }
            }

            if (!botLeftActive && !areaPressed)
            {
                if (m_bottomLeftInteraction.hasPressed && !m_controllerInputDevice ||
                    (m_controllerInputDevice && hoverID == 1 && controllerSelect))
                {
                    bool cardSelected = false;
                    bool left = false;

                    // Bottom left: a left swipe is refused and the interaction deactivated and
                    // re-activated; a right swipe takes the cards with the left hand.
                    if (m_bottomLeftInteraction.x < -0.5f ||
                        (m_controllerInputDevice && (m_inputPosition.x < -0.5f || m_dpadWestButtonPress)))
                    {
                        cardSelected = false;
                        m_bottomLeftInteraction.Deactivate();
                        m_bottomLeftInteraction.ActivateScrolled(2, 0, -1, 0);
                    }
                    else if (m_bottomLeftInteraction.x > 0.5f ||
                        (m_controllerInputDevice && !controllerPressed && (m_inputPosition.x > 0.5f || m_dpadEastButtonPress)))
                    {
                        cardSelected = true;
                        left = true;
                        m_bottomLeftInteraction.Deactivate();
                    }

                    if (cardSelected)
                    {
                        if (m_controllerInputDevice)
                        {
                            if (availableSlots.Contains(hoverID))
                                availableSlots.Remove(hoverID);

                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(false);
                                m_controllerDeselectLabel.SetActive(false);
                            }

                            hoverID = -1;
                            m_settings.m_introSelectedClumpID.value = -1;
                            controllerSelect = false;
                        }
                        if(m_tutorialPromptController != null)
                        {
                            m_tutorialPromptController.value = "";
                        }

                        botLeftActive = true;
                        m_currentSelection = SelectionArea.BottomLeft;
                        if (left)
                        {
                            yield return StartCoroutine(PlayLeftHandAnimations(m_settings.m_leftHandBottomLeftAnimation, m_settings.m_bottomLeftHighlightAnim, m_bottomLeftCardID));
                        }

                            if (m_controllerInputDevice && !HasCompleted)
                        {
                            if (m_settings.m_controllerLabelUI)
                            {
                                m_controllerSelectLabel.SetActive(true);
                                m_controllerDeselectLabel.SetActive(false);
                            }
                            currentHover = SelectionArea.None;
                        }

                        // cardSelected is only set together with left in this block, so a pick
                        // from bottom left completes the low-cards-correct phase.
                        string selectionTag = left ? "correct" : "incorrect";
                        yield return m_settings.techPhaseController.CompletedPhase("low-cards-" + selectionTag);
                    }
                }
            }

            // Ends the loop once enough cards are held, clearing the prompt and labels first.
            if (HasCompleted)
            {
                if(m_tutorialPromptController != null)
                {
                    m_tutorialPromptController.value = "";
                }
                if(m_controllerInputDevice && m_settings.m_controllerLabelUI)
                {
                    m_controllerSelectLabel.SetActive(false);
                    m_controllerDeselectLabel.SetActive(false);
                }
                break;
            }

            yield return null;
        }

        // Success disables the component. Otherwise the collected cards are dropped, the hand
        // stack is re-initialised with tint focus, and the practise table is laid out again with
        // IntroGather started anew.
        if (m_stack.IsSatisfiedBy(m_collectedCards, CardState.None, false))
        {
            enabled = false;
        }
        else
        {
            m_collectedCards.Clear();
            m_handStackUI.SetFocussedSlots(0);
            m_handStackUI.Initialise(m_stack, false, ConstraintDisplayMode.Normal, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, false, false);
            IntroCardsSetup(true);
        }
    }
}
