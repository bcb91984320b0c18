/*
 * Runs an interactive card technique in two parts: the player scrolls a fanned deck drawn by a
 * Spine skeleton and picks cards into the palm until it holds one card per seat, then a palm
 * animation plays and a deck cut may follow. Run, or ResetTechnique when the reset event fires,
 * prepares the deck, UI and skins and starts the CardSelection coroutine. Input callbacks only set
 * flag fields, which that coroutine reads and clears once per frame. A single fractional deck
 * position chooses which cards UpdateCards draws after each skeleton update and scrubs a paused
 * advance animation. AutoScrollToCard tweens that position to a whole card, and SelectCard moves
 * the centred card from deck to palm.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Listens to the reset event registered in _OnEnable, so raising that event restarts the technique
/// through OnEventRaised.
/// </summary>
public class PalmingHiddenAct : Technique, IGameEventListener
{
    /// <summary>
    /// Stable means the position rests on a whole card and taps or the validate button may select;
    /// Scrolling means CardSelection moves the position by m_scrollSpeed each frame; AutoScrolling
    /// means a tween owns the position.
    /// </summary>
    private enum State
    {
        Stable,
        Scrolling,
        AutoScrolling,
        Selecting
    }

    /// <summary>
    /// Sizes the slot and attachment name arrays and the UpdateCards loop, so m_cardColliders needs
    /// at least this many entries.
    /// </summary>
    private const int VISIBLE_CARD_COUNT = 6;
    /// <summary>
    /// Slot 3 shows the selected card, and slot i shows deck index selected + 3 - i: with card 10
    /// selected, slot 0 shows 13 and slot 5 shows 8.
    /// </summary>
    private const int SELECTED_CARD_INDEX_OFFSET = 3;
    /// <summary>
    /// In cards per second. A Scrolling state whose speed falls below this snaps to a card, and
    /// proportional swipes that give a smaller non-zero speed are raised to it.
    /// </summary>
    private const float MINIMUM_SCROLL_SPEED = 1;
    /// <summary>
    /// This slot shows deck[0] once that card has left the six visible slots.
    /// </summary>
    private const string TOP_CARD_SLOT_NAME = "TopCard";
    private const string TOP_CARD_ATTACHMENT_NAME = "TopCard";

    /// <summary>
    /// The buttons run the debug entry points below. The dialogue flag is polled by CardSelection:
    /// while it is true, input is ignored and preventRightButtonDisplayVar mirrors it.
    /// </summary>
    [InspectorButton("RunWithFreshDeck", typeof(PalmingHiddenAct), false, "Run With Fresh Deck", false, null)]
    [InspectorButton("RunWithPreselection", typeof(PalmingHiddenAct), false, "Run With Preselection", false, null)]
    [InspectorButton("RunWithDuplicates", typeof(PalmingHiddenAct), false, "Run With Duplicates", false, null)]
    [SerializeField] private BoolVar m_dialogueDisplay;

    [SerializeField] private PalmingHiddenSettings m_settings;

    /// <summary>
    /// Card index and duration used only by DebugAutoScrollToCard; the button takes m_isPlaying as
    /// its condition field.
    /// </summary>
    [InspectorButton("DebugAutoScrollToCard", typeof(PalmingHiddenAct), false, "Auto Scroll To Card", false,
        "m_isPlaying")]
    [SerializeField]
    private int m_debugCardIndex;

    [SerializeField] private float m_debugDuration;
    /// <summary>
    /// Number of extra cards RunWithDuplicates moves from a second fresh deck into the played deck.
    /// </summary>
    [Space] [SerializeField] private int m_debugDuplicateCount;
    /// <summary>
    /// Part one is the scrolling spread, part two the cut; the code keeps only one of them active
    /// at a time.
    /// </summary>
    [Space] [SerializeField] private GameObject m_partOne;
    [SerializeField] private GameObject m_partTwo;

    /// <summary>
    /// When set, Run and ResetTechnique go straight to SecondPart without the selection phase.
    /// </summary>
    [Space] [SerializeField] private bool m_skipFirstPart;
    /// <summary>
    /// When set, PalmCards continues into SecondPart instead of disabling the component.
    /// </summary>
    [SerializeField] private bool m_goToPartTwo;

    /// <summary>
    /// m_skeletonAnim draws the spread and palm in part one; the body and hand skeletons play the
    /// cut in part two.
    /// </summary>
    [Space] [SerializeField] private SkeletonAnimation m_skeletonAnim;
    [SerializeField] private SkeletonAnimation m_bodyAnim;
    [SerializeField] private SkeletonAnimation m_handAnim;

    /// <summary>
    /// Indexed like the visible card slots; a collider is active only while its slot shows a card,
    /// and a hit on collider i is turned back into deck index selected + 3 - i.
    /// </summary>
    [Space] [SerializeField] private Collider2D[] m_cardColliders;
    [SerializeField] private Collider2D m_topCardCollider;

    [Space] [SerializeField] private Interaction m_interaction;
    [SerializeField] private HandStackUIController m_handStackUI;
    [SerializeField] private RequiredActionCountUI m_requiredActionCountUI;

    [Header("Hint UI")] [SerializeField] private DuplicateCardHintUI m_hintUI;
    [SerializeField] private GameObject m_showHintButton;

    /// <summary>
    /// Gates the CardSelection loop. It becomes true when Run or ResetTechnique finds a non-empty
    /// palm or when the entry animation completes, and PalmCards clears it.
    /// </summary>
    private bool m_isPlaying;

    private Cards m_deck;
    private Cards m_palm;
    private TrackEntry m_track;
    /// <summary>
    /// Signed cards per second; positive moves toward higher deck indices.
    /// </summary>
    private float m_scrollSpeed;
    /// <summary>
    /// Integer part is the selected card and the fractional part scrubs the advance animation;
    /// CardSelection clamps it to 0..deck count - 1.
    /// </summary>
    private float m_deckPosition;
    /// <summary>
    /// Held so a new auto-scroll can stop the running one and kill its tween before starting its
    /// own.
    /// </summary>
    private IEnumerator m_autoScrollToCardCoroutine;
    private Tween m_scrollTween;
    private TableDataVar m_tableData;
    /// <summary>
    /// Set only when a press begins, so the swipe distance measured in CardSelection is the total
    /// drag since that press.
    /// </summary>
    private Vector2 m_lastMousePosition;
    /// <summary>
    /// Once set during a press it blocks tap selection; it is reset on the next press and while the
    /// controller idles in Stable.
    /// </summary>
    private bool m_hasDragged;
    private bool m_hasTouchedCards = false;
    /// <summary>
    /// Sign of the speed when it last decayed; the snap after scrolling goes forward one card when
    /// it is true.
    /// </summary>
    private bool m_posMovement;
    private Skin m_playerSkin;
    private Skin m_bodySkin;
    private Skin m_handSkin;
    /// <summary>
    /// D-pad flags are set on performed and cleared on canceled, so each one stays true while its
    /// direction is held.
    /// </summary>
    private bool dpadNorthButtonPress;
    private bool dpadSouthButtonPress;
    private bool dpadWestButtonPress;
    private bool dpadEastButtonPress;
    /// <summary>
    /// Seconds the controller has spent in Stable without an active interaction prompt.
    /// </summary>
    private float t;

    public override string TechniqueName => "Palming Hidden";

    public bool SkipFirstPart
    {
        get => m_skipFirstPart;
        set => m_skipFirstPart = value;
    }

    public bool FluentTechniqueToPartTwo
    {
        get => m_goToPartTwo;
        set => m_goToPartTwo = value;
    }

    /// <summary>
    /// Order matters: entry i is the slot that shows deck index selected + 3 - i.
    /// </summary>
    private readonly string[] m_cardSlotNames = new string[VISIBLE_CARD_COUNT]
    {
        "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4",
        "Common/cardblank5"
    };

    private readonly string[] m_cardAttachmentNames = new string[VISIBLE_CARD_COUNT]
    {
        "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5"
    };

    /// <summary>
    /// UpdateCards indexes these by palm position, so the palm shown in the spread holds at most
    /// five cards.
    /// </summary>
    private readonly string[] m_palmSlotNames = new string[5]
        { "PalmSelect1", "PalmSelect2", "PalmSelect3", "PalmSelect4", "PalmSelect5" };

    private readonly string[] m_palmAttachmentNames = new string[5]
        { "PalmSelect1", "PalmSelect2", "PalmSelect3", "PalmSelect4", "PalmSelect5" };

    /// <summary>
    /// Pack skin list chosen by the same m_use52 flag that picks the deck size in the debug
    /// helpers.
    /// </summary>
    private string[] m_packSkinsInUse => !m_settings.m_use52
        ? m_settings.m_otherPackSkins
        : m_settings.m_packSkins;

    private Spine.AnimationState m_animState => m_skeletonAnim.AnimationState;
    private Spine.AnimationState m_bodyState => m_bodyAnim.AnimationState;

    private Spine.AnimationState m_handState => m_handAnim.AnimationState;

    /// <summary>
    /// True only while track 0 plays the advance animation, because scrubbing m_track is meaningful
    /// only for that animation.
    /// </summary>
    private bool m_isPlayingAdvanceAnim =>
        m_track != null && m_track.Animation?.Name == m_settings.m_advanceAnim;

    /// <summary>
    /// Flooring means positions 7.0 to 7.99 all select card 7.
    /// </summary>
    private int m_selectedCardIndex => Mathf.FloorToInt(m_deckPosition);
    /// <summary>
    /// Each whole card of scrolling plays the advance animation once: position 7.25 with a 0.8 s
    /// animation gives track time 0.2 s.
    /// </summary>
    private float m_trackTime => (m_deckPosition - Mathf.Floor(m_deckPosition)) * m_track.Animation.Duration;
    private State m_state;

    /// <summary>
    /// The flags below are written by input callbacks and read by CardSelection, which clears
    /// press-down on use and press and press-up together after a release.
    /// </summary>
    private GameplayInputActions m_inputActions;
    private Vector2 m_inputPosition;
    private bool m_inputPressDown;
    private bool m_inputPress;
    private bool m_inputPressUp;
    private bool m_controllerDeviceInput;
    private bool m_validateButtonPressed;
    /// <summary>
    /// Used by the hand stack UI and by SecondPart to decide whether the technique failed.
    /// </summary>
    private StackConstraints m_stackConstraints;
    /// <summary>
    /// Held so Run, ResetTechnique and _OnDisable can stop the running selection loop before
    /// another starts.
    /// </summary>
    private Coroutine m_cardSelectionCoroutine;
    /// <summary>
    /// True when _OnEnable subscribed UpdateCards before play, so Run removes that subscription
    /// before adding its own and UpdateCards is not subscribed twice.
    /// </summary>
    private bool m_skinSetup;

    /// <summary>
    /// The input scheme is read once here and decides which handlers are subscribed; _OnDisable
    /// unsubscribes by the same flag, so the flag must not change while enabled.
    /// </summary>
    protected override void _OnEnable()
    {
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        m_settings.m_resetTechnique.RegisterListener(this);
        m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        if (!m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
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

        // Starts true; CardSelection later makes this flag mirror the dialogue flag.
        preventRightButtonDisplayVar.value = true;

        // Before play starts, shows the entry animation over an empty display skin, with
        // UpdateCards filling in the card images after every skeleton update.
        if (!m_isPlaying)
        {
            m_skinSetup = true;
            m_skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
            m_skeletonAnim.UpdateComplete += UpdateCards;
            m_animState.SetAnimation(0, m_settings.m_entryAnim, false);
        }
    }

    /// <summary>
    /// Caches the gameplay action asset that _OnEnable and _OnDisable subscribe to.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// The same field holds the pointer's screen position in pointer mode and the stick vector in
    /// controller mode, which is why controller code compares its magnitude and x against 0.15.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// This and the next two handlers only raise flags; CardSelection clears them after acting on
    /// them.
    /// </summary>
    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPressDown = true;
    }

    private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPress = true;
    }

    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPressUp = true;
    }

    /// <summary>
    /// Held state; CardSelection also clears it after selecting, so one press selects once.
    /// </summary>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = true;
    }

    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = false;
    }

    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        dpadNorthButtonPress = true;
    }

    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        dpadSouthButtonPress = true;
    }

    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
    {
        dpadWestButtonPress = true;
    }

    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
    {
        dpadEastButtonPress = true;
    }

    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        dpadNorthButtonPress = false;
    }

    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        dpadSouthButtonPress = false;
    }

    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        dpadWestButtonPress = false;
    }

    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        dpadEastButtonPress = false;
    }

    /// <summary>
    /// Mirrors _OnEnable in reverse; the selection coroutine is stopped first so it cannot read
    /// input after the handlers are removed.
    /// </summary>
    protected override void _OnDisable()
    {
        if (m_cardSelectionCoroutine != null)
        {
            StopCoroutine(m_cardSelectionCoroutine);
        }

        m_cardSelectionCoroutine = null;
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        m_settings.m_resetTechnique.UnregisterListener(this, false);
        m_skinSetup = false;
        if (!m_controllerDeviceInput)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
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

    /// <summary>
    /// Debug entry: a fresh 52 or 32 card deck, an empty palm and an ace constraint sized to the
    /// seat count, so selection starts from scratch.
    /// </summary>
    private void RunWithFreshDeck()
    {
        var deck = new Cards();
        if (m_settings.m_use52)
        {
            deck.FreshDeck();
        }
        else
        {
            deck.Fresh32Deck();
        }

        var _palm = new Cards();
        var _stackConstraint = new HandOfKindConstraint(
            m_settings.m_tableDataRef.value.seats.Length,
            1,
            1,
            new CardConstraint(CardValue.Ace, Suit.All));

        Run(deck, _palm, m_settings.m_tableDataRef, _stackConstraint);
    }

    /// <summary>
    /// Debug entry: the constraint arranges the deck, then seat-count cards are dealt into the palm
    /// and reversed; with the palm already full, CardSelection goes straight to PalmCards.
    /// </summary>
    private void RunWithPreselection()
    {
        var deck = new Cards();
        if (m_settings.m_use52)
        {
            deck.FreshDeck();
        }
        else
        {
            deck.Fresh32Deck();
        }

        var cardConstraint = new CardConstraint(CardValue.Ace, Suit.All);
        int playerCount = m_settings.m_tableDataRef.value.seats.Length;
        var stackConstraint = new HandOfKindConstraint(
            playerCount,
            1,
            1,
            cardConstraint);
        Cards _palm = new Cards();
        stackConstraint.TrySatisfaction(deck);
        deck.DealTo(_palm, playerCount);
        _palm.Reverse();

        Run(deck, _palm, m_settings.m_tableDataRef, stackConstraint);
    }

    /// <summary>
    /// Debug entry: a second fresh deck supplies m_debugDuplicateCount cards from its front, which
    /// are added to a fresh deck before shuffling, so the hint button and action counter start
    /// non-zero. It always uses the 52 card deck.
    /// </summary>
    private void RunWithDuplicates()
    {
        var deck = new Cards();
        deck.FreshDeck();
        var palm = new Cards();
        palm.FreshDeck();
        for (var i = 0; i < m_debugDuplicateCount; i++)
        {
            deck.Add(palm.Take(0));
        }

        deck.Shuffle();
        var stackConstraint = new HandOfKindConstraint(
            m_settings.m_tableDataRef.value.seats.Length,
            1,
            1,
            new CardConstraint(CardValue.Ace, Suit.All));

        Run(deck, new Cards(), m_settings.m_tableDataRef, stackConstraint);
    }

    private void DebugAutoScrollToCard()
    {
        AutoScrollToCard(m_debugCardIndex, m_debugDuration);
    }

    /// <summary>
    /// Public entry point: stores the deck, palm, table data and constraints, resets scrolling to
    /// card 0 in Stable, sets up UI and skins, and starts CardSelection. When SkipFirstPart is set
    /// it goes straight to SecondPart and returns before any of the UI or skin setup.
    /// </summary>
    public void Run(Cards _deck, Cards _palm, TableDataVar _tableData, StackConstraints _stackConstraints)
    {
        enabled = true;

        m_deck = _deck;
        m_palm = _palm;
        m_tableData = _tableData;
        m_stackConstraints = _stackConstraints;

        m_deckPosition = 0;
        m_scrollSpeed = 0;
        m_state = State.Stable;
        m_interaction.Deactivate();
        m_interaction.FlushState();

        if (!SkipFirstPart)
        {
            m_partOne.SetActive(true);
            m_partTwo.SetActive(false);
        }
        else
        {
            SecondPart();
            return;
        }

        // The hint button and required-action counter both follow the deck's duplicate count,
        // which SelectCard updates after every pick.
        m_showHintButton.SetActive(m_deck.duplicateCount > 0);
        m_hintUI.UpdateHint(m_deck);
        m_handStackUI.Initialise(
            m_stackConstraints,
            false,
            ConstraintDisplayMode.Normal,
            false,
            FocussedPlayer.None,
            HandStackUIController.FocusType.Tint,
            true,
            false);
        m_handStackUI.Refresh(m_palm, true);

        m_requiredActionCountUI.Initialise(m_deck.duplicateCount);

        // Character skins are fetched on each Run; UpdateCards merges m_playerSkin into the
        // display skin every frame.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_skeletonAnim.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_bodyAnim.Skeleton);
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handAnim.Skeleton);
        // Removing first leaves exactly one UpdateCards subscription when _OnEnable already added
        // one.
        if (m_skinSetup)
        {
            m_skeletonAnim.UpdateComplete -= UpdateCards;
        }

        m_skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        m_skeletonAnim.UpdateComplete += UpdateCards;

        // A non-empty palm skips the entry animation and starts play at once; otherwise
        // OnEnterComplete starts play when the entry animation ends.
        if (m_palm.Count > 0) //hot fix for screen transitions
        {
            m_isPlaying = true; //hot fix for screen transitions
            suspicionSystem.StartTiming();
        }
        else
        {
            m_isPlaying = false;
            m_animState.SetAnimation(0, m_settings.m_entryAnim, false).Complete += OnEnterComplete;
        }

        // Stopping any previous loop keeps only one CardSelection reading and clearing the shared
        // input flags.
        if (m_cardSelectionCoroutine != null)
        {
            StopCoroutine(m_cardSelectionCoroutine);
        }

        m_cardSelectionCoroutine = StartCoroutine(CardSelection());
    }

    /// <summary>
    /// Restarts after the reset event: returns the palm cards to the deck, reshuffles and repeats
    /// Run's setup, but keeps the current display skin and UpdateCards subscription.
    /// </summary>
    public void ResetTechnique()
    {
        suspicionSystem.StopTiming();
        m_deck.CollectFrom(m_palm);
        m_deck.Shuffle();
        m_deckPosition = 0;
        m_scrollSpeed = 0;
        m_state = State.Stable;
        m_interaction.Deactivate();
        m_interaction.FlushState();
        preventRightButtonDisplayVar.value = true;

        if (!SkipFirstPart)
        {
            m_partOne.SetActive(true);
            m_partTwo.SetActive(false);
        }
        else
        {
            SecondPart();
            return;
        }

        m_showHintButton.SetActive(m_deck.duplicateCount > 0);
        m_hintUI.UpdateHint(m_deck);
        m_handStackUI.Initialise(
            m_stackConstraints,
            false,
            ConstraintDisplayMode.Normal,
            false,
            FocussedPlayer.None,
            HandStackUIController.FocusType.Tint,
            true,
            false);
        m_handStackUI.Refresh(m_palm, true);

        m_requiredActionCountUI.Initialise(m_deck.duplicateCount);

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_skeletonAnim.Skeleton);
        m_bodySkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_bodyAnim.Skeleton);
        m_handSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handAnim.Skeleton);

        if (m_palm.Count > 0) //hot fix for screen transitions
        {
            m_isPlaying = true; //hot fix for screen transitions
            suspicionSystem.StartTiming();
        }
        else
        {
            m_isPlaying = false;
            m_animState.SetAnimation(0, m_settings.m_entryAnim, false).Complete += OnEnterComplete;
        }

        if (m_cardSelectionCoroutine != null)
        {
            StopCoroutine(m_cardSelectionCoroutine);
        }

        m_cardSelectionCoroutine = StartCoroutine(CardSelection());
    }

    /// <summary>
    /// Unsubscribes itself so each entry animation starts play only once.
    /// </summary>
    private void OnEnterComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= OnEnterComplete;
        m_isPlaying = true;
        suspicionSystem.StartTiming();
    }

    /// <summary>
    /// Switches to the cut skeletons. The technique is marked failed only when constraints exist,
    /// the deck does not satisfy them and it is not already marked, then the cut runs.
    /// </summary>
    private void SecondPart()
    {
        m_partOne.SetActive(false);
        m_partTwo.SetActive(true);
        m_handAnim.Skeleton.SetSkin(m_handSkin);
        m_bodyAnim.Skeleton.SetSkin(m_bodySkin);

        if (m_stackConstraints != null
            && !m_stackConstraints.IsSatisfiedBy(m_deck)
            && failedTechniqueVar != null
            && !failedTechniqueVar.value)
        {
            failedTechniqueVar.value = true;
        }

        StartCoroutine(CutDeck());
    }


    /// <summary>
    /// Waits one frame, starts the hand and body cut animations together and waits only for the
    /// body's. It then returns the palm to the deck, reports the cut and end phases in that order
    /// and disables the component.
    /// </summary>
    private IEnumerator CutDeck()
    {
        yield return null;
        m_handState.SetAnimation(0, m_settings.m_handCutAnim, false);
        var animTrack = m_bodyState.SetAnimation(0, m_settings.m_bodyCutAnim, false);
        yield return new WaitForSpineAnimationComplete(animTrack);
        m_deck.CollectFrom(m_palm);
        yield return m_settings.techPhaseController.CompletedPhase("cut");
        yield return m_settings.techPhaseController.CompletedPhase("end");
        enabled = false;
    }

    /// <summary>
    /// Stops interaction and timing and clears m_isPlaying so CardSelection's loop ends. After the
    /// palm animation it removes UpdateCards, so the spread is no longer redrawn, then reports the
    /// palm phase.
    /// </summary>
    private IEnumerator PalmCards()
    {
        m_interaction.Deactivate();
        preventRightButtonDisplayVar.value = true;
        m_isPlaying = false;
        suspicionSystem.StopTiming();
        var animTrack = m_animState.SetAnimation(0, m_settings.m_palmAnim, false);
        yield return new WaitForSpineAnimationComplete(animTrack);
        m_skeletonAnim.UpdateComplete -= UpdateCards;
        yield return m_settings.techPhaseController.CompletedPhase("palm");
        if (!FluentTechniqueToPartTwo)
        {
            enabled = false;
        }
        else
        {
            SecondPart();
        }
    }

    /// <summary>
    /// Rebuilds the display skin after every skeleton update from the player skin, a pack skin
    /// chosen by the selection and a palm skin chosen by palm size. It then assigns card images to
    /// the palm slots, the six spread slots and the top card slot.
    /// </summary>
    private void UpdateCards(ISkeletonAnimation animated)
    {
        var skeleton = m_skeletonAnim.Skeleton;

        skeleton.Skin.Clear(); //remove effects and reset slot attachments
        //CardBack
        var indexOffset = m_deck.Count - 1 - SELECTED_CARD_INDEX_OFFSET;
        var selcardindex = m_selectedCardIndex;
        string newSkinName;
        if (selcardindex < SELECTED_CARD_INDEX_OFFSET + 1)
        {
            newSkinName = m_packSkinsInUse[0];
        }
        else if (selcardindex >= indexOffset)
        {
            newSkinName = m_packSkinsInUse[m_packSkinsInUse.Length - 1];
        }
        else
        {
            // Between the two ends, the selection is scaled onto the middle skins 1..Length-2.
            // Example: 52 cards gives indexOffset 48; with 5 skins and selected index 26, this is
            // (5 - 3) * InverseLerp(4, 48, 26) = 2 * 0.5 = 1.
            var skinIndex = Mathf.RoundToInt((m_packSkinsInUse.Length - 3)
                * Mathf.InverseLerp(4, indexOffset, selcardindex));
            newSkinName = m_packSkinsInUse[skinIndex + 1];
        }

        skeleton.Skin.AddAttachments(m_playerSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(newSkinName));
        // The palm skin is picked by palm size, so a palm of 2 uses m_palmSkins[1].
        if (m_palm.Count > 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_palmSkins[m_palm.Count - 1]));
        }

        // Refreshes the cache and slot setup pose, then reapplies the current animation so the
        // newly added attachments show this frame.
        skeleton.UpdateCache();
        skeleton.SetSlotsToSetupPose();
        m_animState.Apply(skeleton);

        // Each palm card's atlas region goes to its own palm slot, in palm order.
        for (var i = 0;
             i < m_palm.Count;
             i++)
        {
            var attachment = skeleton.Skin.GetAttachment(m_palmSlotNames[i], m_palmAttachmentNames[i], skeleton);
            attachment.SetRegion(CardAtlasRegions.instance[m_palm[i]]);
        }

        // With card 0 selected, slots 0 to 3 show cards 3 to 0 and slots 4 and 5 fall below index
        // 0, so they are emptied and their colliders switched off.
        for (var i = 0; i < VISIBLE_CARD_COUNT; i++)
        {
            var index = m_selectedCardIndex + SELECTED_CARD_INDEX_OFFSET - i;
            if (index >= 0
                && index < m_deck.Count)
            {
                var attachment = skeleton.Skin.GetAttachment(m_cardSlotNames[i], m_cardAttachmentNames[i], skeleton);
                attachment.SetRegion(CardAtlasRegions.instance[m_deck[index]]);
                m_cardColliders[i].gameObject.SetActive(true);
            }
            else
            {
                skeleton.FindSlot(m_cardSlotNames[i]).Attachment = null;
                m_cardColliders[i].gameObject.SetActive(false);
            }
        }

        // With card 3 selected the spread shows cards 6 to 1, so deck[0] moves to the top card
        // slot and can still be tapped.
        if (m_selectedCardIndex - SELECTED_CARD_INDEX_OFFSET >= 0)
        {
            var attachment = skeleton.Skin.GetAttachment(TOP_CARD_SLOT_NAME, TOP_CARD_ATTACHMENT_NAME, skeleton);
            attachment.SetRegion(CardAtlasRegions.instance[m_deck[0]]);
            m_topCardCollider.gameObject.SetActive(true);
        }
        else
        {
            skeleton.FindSlot(TOP_CARD_SLOT_NAME).Attachment = null;
            m_topCardCollider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A palm already holding one card per seat goes straight to PalmCards after a two second
    /// pause. Otherwise it waits for m_isPlaying, reports the start phase and runs one loop pass
    /// per frame until PalmCards clears m_isPlaying.
    /// </summary>
    private IEnumerator CardSelection()
    {
        if (m_palm.Count >= m_tableData.value.seats.Length)
        {
            PlayAdvanceAnim();
            yield return m_settings.techPhaseController.CompletedPhase("start");

            yield return new WaitForSeconds(2);

            yield return PalmCards();
            yield break;
        }

        var wasDialogueShowing = false;
        while (!m_isPlaying)
        {
            yield return null;
        }

        yield return m_settings.techPhaseController.CompletedPhase("start");

        while (m_isPlaying)
        {
            // While dialogue is shown, the right button is suppressed and the frame is skipped
            // without reading input.
            if (preventRightButtonDisplayVar.value != m_dialogueDisplay.value)
            {
                preventRightButtonDisplayVar.value = m_dialogueDisplay.value;
            }

            if (m_dialogueDisplay.value)
            {
                wasDialogueShowing = true;
                yield return null;
                continue;
            }

            // After dialogue closes, waits for the stick or press used to dismiss it to be
            // released, then clears the press flags and speed so that input neither scrolls nor
            // selects.
            if (wasDialogueShowing)
            {
                if (m_controllerDeviceInput)
                {
                    if (Mathf.Abs(m_inputPosition.magnitude) > 0.15f)
                    {
                        while (true)
                        {
                            if (Mathf.Abs(m_inputPosition.magnitude) < 0.15f)
                            {
                                break;
                            }

                            yield return null;
                        }
                    }
                }
                else
                {
                    if (m_inputPress && !m_inputPressUp)
                    {
                        while (true)
                        {
                            if (m_inputPressUp)
                            {
                                break;
                            }

                            yield return null;
                        }
                    }
                }


                m_inputPressUp = false;
                m_inputPress = false;
                m_scrollSpeed = 0;
                wasDialogueShowing = false;
            }

            // The controller has no press events, so they are built here: stick x beyond 0.15 or a
            // held left/right d-pad raises press-down once, and letting go raises press-up.
            if (m_controllerDeviceInput)
            {
                if ((Mathf.Abs(m_inputPosition.x) > 0.15f || dpadEastButtonPress || dpadWestButtonPress)
                    && !m_inputPress)
                {
                    m_inputPressDown = true;
                    m_inputPress = true;
                }

                if (Mathf.Abs(m_inputPosition.x) <= 0.15f && m_inputPress && !dpadEastButtonPress &&
                    !dpadWestButtonPress)
                {
                    m_inputPressUp = true;
                }
            }

            // In pointer mode the prompt is tied to the centre collider, the one showing the
            // selected card.
            if (!m_interaction.isActive && !m_controllerDeviceInput)
            {
                m_interaction.Activate(InteractionType.Pressed, false, false, false);
                m_interaction.ProvideCollider(m_cardColliders[SELECTED_CARD_INDEX_OFFSET]);
            }

            // Decays the speed toward zero at m_scrollSpeedDecay per second without crossing zero,
            // recording its direction for the snap below.
            if (m_scrollSpeed > 0)
            {
                m_posMovement = true;
                m_scrollSpeed -= m_settings.m_scrollSpeedDecay * Time.deltaTime;
                if (m_scrollSpeed < 0)
                {
                    m_scrollSpeed = 0;
                }
            }

            if (m_scrollSpeed < 0)
            {
                m_posMovement = false;
                m_scrollSpeed += m_settings.m_scrollSpeedDecay * Time.deltaTime;
                if (m_scrollSpeed > 0)
                {
                    m_scrollSpeed = 0;
                }
            }

            // A slowing scroll snaps to a card, and because AutoScrollToCard changes the state
            // this runs once: position 7.6 moving forward goes to card 8, moving back to card 7,
            // clamped to the deck.
            var lowVelocity = Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED;
            if (m_state == State.Scrolling
                && lowVelocity)
            {
                var autoScrollToCardIndex = m_posMovement ? m_selectedCardIndex + 1 : m_selectedCardIndex;
                autoScrollToCardIndex = Mathf.Clamp(autoScrollToCardIndex, 0, m_deck.Count - 1);
                AutoScrollToCard(autoScrollToCardIndex, m_settings.m_autoScrollDuration);
            }

            // A new press records its starting position and clears the drag flag, so the swipe
            // below is measured from here.
            if (m_inputPressDown)
            {
                m_inputPressDown = false;
                m_hasDragged = false;
                m_lastMousePosition = m_inputPosition;
            }

            // Speed is recomputed every frame while the pointer is held. A drag beyond the
            // threshold gives full speed in its direction; a drag between deadzone and threshold
            // gives dx * acceleration / 2, raised to 1 or capped at m_maximumSwipeSpeed. For
            // example, 30 px with acceleration 0.1 gives 1.5 cards per second.
            if (m_inputPress && !m_controllerDeviceInput)
            {
                var swipeDistance = m_inputPosition - m_lastMousePosition;
                if (Mathf.Abs(swipeDistance.x) > m_settings.m_maxScrollSpeedThreshhold)
                {
                    m_hasDragged |= m_inputPosition != m_lastMousePosition;
                    if (m_hasDragged)
                    {
                        m_state = State.Scrolling;
                        m_hasTouchedCards = true;
                    }

                    if (swipeDistance.x > 0)
                    {
                        m_scrollSpeed = m_settings.m_maximumScrollSpeed;
                    }
                    else if (swipeDistance.x < 0)
                    {
                        m_scrollSpeed = -m_settings.m_maximumScrollSpeed;
                    }
                }
                else if (m_inputPosition != m_lastMousePosition)
                {
                    if (Mathf.Abs(swipeDistance.x) > m_settings.m_swipeDeadzone)
                    {
                        m_hasDragged |= m_inputPosition != m_lastMousePosition;
                        if (m_hasDragged)
                        {
                            m_state = State.Scrolling;
                            m_hasTouchedCards = true;
                        }

                        m_scrollSpeed = swipeDistance.x * m_settings.m_scrollAcceleration;
                        m_scrollSpeed /= 2f;
                        if (Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED)
                        {
                            if (swipeDistance.x > 0)
                            {
                                m_scrollSpeed = MINIMUM_SCROLL_SPEED;
                            }
                            else if (swipeDistance.x < 0)
                            {
                                m_scrollSpeed = -MINIMUM_SCROLL_SPEED;
                            }
                        }
                        else if (m_scrollSpeed > m_settings.m_maximumSwipeSpeed)
                        {
                            m_scrollSpeed = m_settings.m_maximumSwipeSpeed;
                        }
                        else if (m_scrollSpeed < -m_settings.m_maximumSwipeSpeed)
                        {
                            m_scrollSpeed = -m_settings.m_maximumSwipeSpeed;
                        }
                    }
                }
            }

            // D-pad wins over the stick and counts as full deflection of 1 or -1.
            if (m_inputPress && m_controllerDeviceInput)
            {
                var value = dpadEastButtonPress ? 1f :
                    dpadWestButtonPress ? -1f : m_inputPosition.x;
                // Same tiers as the pointer, applied to the stick or d-pad value; past the
                // threshold it uses the controller's own maximum speed.
                if (Mathf.Abs(value) > m_settings.m_maxScrollSpeedThreshhold)
                {
                    m_hasDragged |= m_inputPosition != m_lastMousePosition || dpadEastButtonPress
                                    || dpadWestButtonPress;
                    if (m_hasDragged)
                    {
                        m_state = State.Scrolling;
                        m_hasTouchedCards = true;
                    }

                    if (value > 0)
                    {
                        m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed;
                    }
                    else if (value < 0)
                    {
                        m_scrollSpeed = -m_settings.m_maximumControllerScrollSpeed;
                    }
                }
                else if ((m_inputPosition != m_lastMousePosition || dpadEastButtonPress || dpadWestButtonPress)
                         && Mathf.Abs(value) > m_settings.m_swipeDeadzone)
                {
                    m_hasDragged |= m_inputPosition != m_lastMousePosition || dpadEastButtonPress ||
                                    dpadWestButtonPress;
                    if (m_hasDragged)
                    {
                        m_state = State.Scrolling;
                        m_hasTouchedCards = true;
                    }

                    m_scrollSpeed = value * m_settings.m_scrollAcceleration;
                    m_scrollSpeed /= 2f;
                    if (Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED)
                    {
                        if (value > 0)
                        {
                            m_scrollSpeed = MINIMUM_SCROLL_SPEED;
                        }
                        else if (value < 0)
                        {
                            m_scrollSpeed = -MINIMUM_SCROLL_SPEED;
                        }
                    }
                    else if (m_scrollSpeed > m_settings.m_maximumSwipeSpeed)
                    {
                        m_scrollSpeed = m_settings.m_maximumSwipeSpeed;
                    }
                    else if (m_scrollSpeed < -m_settings.m_maximumSwipeSpeed)
                    {
                        m_scrollSpeed = -m_settings.m_maximumSwipeSpeed;
                    }
                }
                else if (m_controllerDeviceInput)
                {
                    // Reached when the value is neither past the threshold nor past the deadzone
                    // with movement: any change above 0.1 scales the controller speed by the
                    // value, and above 0.9 uses full speed.
                    if ((m_inputPosition != m_lastMousePosition || dpadEastButtonPress || dpadWestButtonPress)
                        && Mathf.Abs(value) > .1f)
                    {
                        m_hasDragged |= m_inputPosition != m_lastMousePosition || dpadEastButtonPress ||
                                        dpadWestButtonPress;
                        if (m_hasDragged)
                        {
                            m_state = State.Scrolling;
                            m_hasTouchedCards = true;
                        }

                        m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed * value;
                        if (Mathf.Abs(value) > 0.9f)
                        {
                            if (value > 0)
                            {
                                m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed;
                            }
                            else if (value < 0)
                            {
                                m_scrollSpeed = -m_settings.m_maximumControllerScrollSpeed;
                            }
                        }
                    }
                }
            }

            // A release without a drag is a tap: the hit collider gives the deck index, and
            // SelectCard either selects it or first scrolls it to the centre.
            if (!m_hasDragged && m_inputPressUp)
            {
                var ray = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(m_inputPosition));
                if (ray.transform != null)
                {
                    var hitObject = ray.transform.gameObject;
                    if (hitObject == m_topCardCollider.gameObject)
                    {
                        yield return SelectCard(0);
                    }
                    else
                    {
                        for (var i = 0; i < SELECTED_CARD_INDEX_OFFSET * 2; i++)
                        {
                            if (hitObject == m_cardColliders[i].gameObject)
                            {
                                var index = m_selectedCardIndex + SELECTED_CARD_INDEX_OFFSET - i;
                                yield return SelectCard(index);
                                break;
                            }
                        }
                    }
                }
            }

            // The validate button always targets the centred card.
            if (!m_hasDragged && m_validateButtonPressed)
            {
                m_validateButtonPressed = false;
                yield return SelectCard(m_selectedCardIndex);
            }

            // Releasing zeroes the speed, so a Scrolling state snaps to a card on the next pass
            // through the low-velocity check above.
            if (m_inputPressUp)
            {
                m_inputPressUp = false;
                m_inputPress = false;
                m_scrollSpeed = 0;
            }

            // The controller prompt appears after 0.25 s at rest, or after
            // m_interactionWaitToDisplay when that is shorter, and is removed as soon as the state
            // leaves Stable.
            if (m_controllerDeviceInput)
            {
                if (m_state == State.Stable && !m_interaction.isActive)
                {
                    m_hasDragged = false;
                    t += Time.deltaTime;
                    if (m_controllerDeviceInput && t >= 0.25f)
                    {
                        t = 0;
                        m_interaction.Activate(InteractionType.Pressed, false, false, false);
                        yield return null;
                        continue;
                    }

                    if (t >= m_settings.m_interactionWaitToDisplay)
                    {
                        t = 0;
                        m_interaction.Activate(InteractionType.Pressed, false, false, false);
                        yield return null;
                        continue;
                    }
                }
                else if (m_state != State.Stable && m_interaction.isActive)
                {
                    m_interaction.Deactivate();
                    m_interaction.FlushState();
                }
                else
                {
                    t = 0;
                }
            }

            // Restores the paused advance animation when another animation, such as the select
            // animation, has replaced it.
            if (!m_isPlayingAdvanceAnim)
            {
                PlayAdvanceAnim();
            }

            // Only Scrolling moves the position here; during AutoScrolling the tween moves it.
            if (m_state != State.Scrolling)
            {
                yield return null;
                continue;
            }

            // Clamps to the deck ends and drops any speed that pushes past them: deck of 10,
            // position 8.9, speed 3 and delta 0.05 gives 9.05, clamped to 9 with speed 0.
            m_deckPosition += m_scrollSpeed * Time.deltaTime;

            if (m_deckPosition <= 0)
            {
                m_deckPosition = 0;
                m_scrollSpeed = Mathf.Max(0, m_scrollSpeed);
            }
            else if (m_deckPosition >= m_deck.Count - 1)
            {
                m_deckPosition = m_deck.Count - 1;
                m_scrollSpeed = Mathf.Min(0, m_scrollSpeed);
            }

            // Update(0) raises UpdateComplete, so UpdateCards redraws at the new position in the
            // same frame.
            m_track.TrackTime = m_trackTime;
            m_skeletonAnim.Update(0);
            yield return null;
        }
    }

    /// <summary>
    /// The advance animation loops with time scale 0, so it moves only when the deck position sets
    /// its track time.
    /// </summary>
    private void PlayAdvanceAnim()
    {
        m_track = m_animState.SetAnimation(0, m_settings.m_advanceAnim, true);
        m_track.TimeScale = 0;
    }

    /// <summary>
    /// Stopping the previous coroutine and killing its tween leaves only one tween writing
    /// m_deckPosition.
    /// </summary>
    private void AutoScrollToCard(int cardIndex, float scrollDuration)
    {
        m_state = State.AutoScrolling;
        if (m_autoScrollToCardCoroutine != null)
        {
            StopCoroutine(m_autoScrollToCardCoroutine);
            m_scrollTween?.Kill();
            m_scrollTween = null;
        }

        m_autoScrollToCardCoroutine = AutoScrollToCardCoroutine(cardIndex, scrollDuration);
        StartCoroutine(m_autoScrollToCardCoroutine);
    }

    /// <summary>
    /// Tweens the position to the whole card index and derives the speed from each frame's change.
    /// The loop ends when the tween finishes or the state leaves AutoScrolling, as when a new drag
    /// starts.
    /// </summary>
    private IEnumerator AutoScrollToCardCoroutine(int cardIndex, float duration)
    {
        if (!m_isPlayingAdvanceAnim)
        {
            PlayAdvanceAnim();
        }

        var targetDeckPosition = (float)cardIndex;
        m_scrollTween = DOTween.To(() => m_deckPosition, value => m_deckPosition = value, targetDeckPosition,
            duration);

        var lastDeckPosition = m_deckPosition;
        while (m_state == State.AutoScrolling && m_scrollTween.IsActive())
        {
            m_scrollSpeed = (m_deckPosition - lastDeckPosition) / Time.deltaTime;
            lastDeckPosition = m_deckPosition;
            m_track.TrackTime = m_trackTime;
            m_skeletonAnim.Update(0);
            yield return null;
        }

        m_scrollTween.Kill();

        // Only an uninterrupted scroll lands exactly on the target and returns to Stable; if input
        // took over, the position is left where it is.
        if (m_state == State.AutoScrolling)
        {
            m_deckPosition = targetDeckPosition;
            m_scrollSpeed = 0;
            m_state = State.Stable;
        }

        m_track.TrackTime = m_trackTime;
        m_skeletonAnim.Update(0);

        m_autoScrollToCardCoroutine = null;
    }

    /// <summary>
    /// The first request for a card that is not centred, or any request while not Stable, only
    /// scrolls to it, so selecting an off-centre card needs a second tap.
    /// </summary>
    private IEnumerator SelectCard(int cardIndex)
    {
        if (m_state != State.Stable
            || m_selectedCardIndex != cardIndex)
        {
            AutoScrollToCard(cardIndex, m_settings.m_autoScrollDuration);
            yield break;
        }

        m_interaction.Deactivate();
        m_interaction.FlushState();

        var animTrack = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
        yield return new WaitForSpineAnimationComplete(animTrack);

        // After the select animation the card is marked, moved from deck to palm and stored as the
        // context card, then the hint, hand stack and counter are refreshed.
        m_deck[m_selectedCardIndex].SetState(CardState.Tracked);
        var card = m_deck.Take(m_selectedCardIndex);
        m_palm.Add(card);
        m_settings.m_contextCard.value = card;
        m_showHintButton.SetActive(m_deck.duplicateCount > 0);
        m_hintUI.UpdateHint(m_deck);
        m_handStackUI.Refresh(m_palm, true);
        m_requiredActionCountUI.UpdateActionsRemaining(m_deck.duplicateCount);
        PlayAdvanceAnim();

        // Once the palm holds one card per seat, the phase is reported and the technique moves on
        // to PalmCards.
        if (m_palm.Count >= m_tableData.value.seats.Length)
        {
            m_skeletonAnim.Update(0);
            yield return m_settings.techPhaseController.CompletedPhase("select-card");
            yield return PalmCards();
            yield break;
        }

        // When the selected index is no longer inside the deck, as after taking the last card, it
        // scrolls back to the new last card.
        if (m_selectedCardIndex >= m_deck.Count)
        {
            AutoScrollToCard(m_deck.Count - 1, m_settings.m_autoScrollDuration);
        }

        m_skeletonAnim.Update(0);
        yield return m_settings.techPhaseController.CompletedPhase("select-card");
    }

    /// <summary>
    /// Any raised event this listens to restarts the technique.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        ResetTechnique();
    }
}
