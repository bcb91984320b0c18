/*
 * Drives a swipeable card-deck animation in which the player scrolls through a deck, shown six
 * cards at a time, and picks cards that are then moved to the bottom of the deck. A float deck
 * position holds the scroll state: its whole part is the selected card index and its fractional
 * part scrubs a paused Spine "advance" animation. Every skeleton update triggers UpdateCards,
 * which rebuilds the skin and maps deck cards onto the card slots around that index. Update turns
 * pointer or gamepad input into a scroll speed that decays over time, then hands off to a tweened
 * auto-scroll that snaps to a whole card. Run must be called to start a session, and the exit or
 * reset game events end or restart it through CloseDeck or ResetTechnique.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.InputSystem;

public class StackHiddenAct : Technique, IGameEventListener
{
    /// <summary>
    /// Number of card slots drawn on the skeleton, each paired with an entry in m_cardColliders,
    /// m_cardSlotNames and m_cardAttachmentNames.
    /// </summary>
    private const int VISIBLE_CARD_COUNT = 6;
    /// <summary>
    /// Slot index that shows the selected card: slot i shows deck card selectedIndex + 3 - i, so
    /// slots 0 to 2 hold the three higher indices and slots 4 and 5 the two lower ones.
    /// </summary>
    private const int SELECTED_CARD_INDEX_OFFSET = 3;
    /// <summary>
    /// Below this absolute scroll speed, a free scroll is handed over to an auto-scroll that snaps
    /// to a whole card.
    /// </summary>
    private const float MINIMUM_SCROLL_SPEED = 1f;
    private const string TOP_CARD_SLOT_NAME = "TopCard";
    private const string TOP_CARD_ATTACHMENT_NAME = "TopCard";

    [SerializeField]
    private StringVar m_objectiveText;

    /// <summary>
    /// The inspector button calls RunWithFreshDeck so the technique can be tried without a caller.
    /// </summary>
    [InspectorButton("RunWithFreshDeck", typeof(StackHiddenAct), false, "Run With Fresh Deck", false, null)]
    [SerializeField]
    private StackHiddenSettings m_stackHiddenSettings;

    [Space]
    [SerializeField]
    private SkeletonAnimation m_skeletonAnim;

    [Header("Colliders")]
    [SerializeField]
    private Collider2D[] m_cardColliders;

    [SerializeField]
    private Collider2D m_topCardCollider;

    [Header("Game Settings")]
    [SerializeField]
    private bool m_previewMode;

    [SerializeField]
    private bool m_hideUI;

    [Space]
    [SerializeField]
    private Interaction m_cardInteraction;

    [SerializeField]
    private HandStackUIController m_handStackUI;

    /// <summary>
    /// Gates Update: false until the entry animation has completed, and cleared while closing or
    /// resetting.
    /// </summary>
    private bool m_isPlaying;
    private Cards m_deck;

    /// <summary>
    /// Track entry of the looping advance animation; its TimeScale is 0 so only TrackTime, set from
    /// m_trackTime, moves it.
    /// </summary>
    private TrackEntry m_track;
    /// <summary>
    /// Running auto-scroll coroutine, kept so a new auto-scroll can stop it and kill its tween
    /// first.
    /// </summary>
    private IEnumerator m_autoScrollToCardCoroutine;
    /// <summary>
    /// Direction of the last free scroll, set while the speed decays; true when it was positive, so
    /// snapping goes to the next card.
    /// </summary>
    private bool m_posMovement;
    /// <summary>
    /// Deck positions per second; positive moves towards higher card indices, and it decays towards
    /// zero each frame.
    /// </summary>
    private float m_scrollSpeed;
    /// <summary>
    /// Scroll position in card units, kept in [0, deck count - 1] while scrolling; floor gives the
    /// selected card and the fraction gives the animation time.
    /// </summary>
    private float m_deckPosition;
    private Tween m_scrollTween;
    /// <summary>
    /// Input position when the current press began; pointer drag motion is measured from here, not
    /// from the previous frame.
    /// </summary>
    private Vector2 m_lastMousePosition;
    /// <summary>
    /// Set once a press moves enough to scroll, so releasing that press is not taken as a tap on a
    /// card.
    /// </summary>
    private bool m_hasDragged;

    private int m_cardChosenCount;
    private bool m_hasTouchedCards;
    private float exitT;
    private float swipeT;
    /// <summary>
    /// Time the controller has spent in the Stable state with the interaction inactive, used to
    /// delay showing the interaction.
    /// </summary>
    private float t;

    private State m_state;

    private GameplayInputActions m_inputActions;
    /// <summary>
    /// Pointer screen position for mouse and touch, or stick value in the range -1 to 1 when a
    /// gamepad is the active scheme.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// Press flags are set by input callbacks or gamepad emulation and consumed in Update: down
    /// resets drag tracking, press drives scrolling, up ends the press.
    /// </summary>
    private bool m_inputPressDown;
    private bool m_inputPress;
    private bool m_inputPressUp;
    private bool m_controllerDeviceInput;
    private bool m_validateButtonPressed;
    private List<Card> m_selectedCards;
    private StackConstraints m_stackConstraints;
    private int m_focusSlotIndex;

    /// <summary>
    /// Slot names used by UpdateCards, indexed in the same order as m_cardColliders.
    /// </summary>
    private readonly string[] m_cardSlotNames = new[] { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5" };
    private readonly string[] m_cardAttachmentNames = new[] { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5" };

    private Skin m_playerSkin;

    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    public override string TechniqueName { get { return "StackHidden"; } }

    public bool PreviewMode { set { m_previewMode = value; } }
    public bool HideUi { set { m_hideUI = value; } }

    private Spine.AnimationState m_animState => m_skeletonAnim.AnimationState;

    /// <summary>
    /// The 52-card setting chooses between two lists of pack skins, each ordered from the start of
    /// the deck to its end.
    /// </summary>
    private string[] m_packSkinsInUse => m_stackHiddenSettings.m_use52 ? m_stackHiddenSettings.m_packSkins : m_stackHiddenSettings.m_otherPackSkins;

    /// <summary>
    /// True only while track 0 is playing the advance animation; the select, entry and exit
    /// animations replace it and must be followed by PlayAdvancedAnim.
    /// </summary>
    private bool m_isPlayingAdvanceAnim => m_track != null && m_track.Animation != null && m_track.Animation.Name == m_stackHiddenSettings.m_advanceAnim;

    /// <summary>
    /// For example, a deck position of 7.6 selects card 7.
    /// </summary>
    private int m_selectedCardIndex => Mathf.FloorToInt(m_deckPosition);

    /// <summary>
    /// Stable waits for input, Scrolling moves by m_scrollSpeed, AutoScrolling follows a tween to a
    /// whole card, and Selecting blocks Update until the select animation completes.
    /// </summary>
    enum State
    {
        Stable,
        Scrolling,
        AutoScrolling,
        Selecting
    }

    void Awake()
    {
        // The action asset is cached here because _OnEnable and _OnDisable subscribe to and
        // unsubscribe from its actions.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        // Also used by the controller binding, where it receives the stick value rather than a
        // screen position.
        m_inputPosition = ctx.ReadValue<Vector2>();
    }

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
    /// Subscribes to the exit and reset events and to input actions, then poses the skeleton at the
    /// start of the entry animation.
    /// </summary>
    protected override void _OnEnable()
    {
        m_stackHiddenSettings.exitTechnique.RegisterListener(this);
        m_stackHiddenSettings.resetTechnique.RegisterListener(this);

        // The scheme is read only here, and the same flag picks which handlers _OnDisable removes,
        // so the two always match.
        m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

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

        preventRightButtonDisplayVar.value = true;
        m_skeletonAnim.Initialize(false);
        m_animState.SetAnimation(0, m_stackHiddenSettings.m_entryAnim, false);
        // Updating by zero seconds applies the first frame of the entry animation without
        // advancing it.
        m_skeletonAnim.Update(0f);
    }

    protected override void _OnDisable()
    {
        m_stackHiddenSettings.exitTechnique.UnregisterListener(this);
        m_stackHiddenSettings.resetTechnique.UnregisterListener(this);

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        // Uses the flag stored at enable time so the same set of handlers that was added is
        // removed.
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
    /// Builds a 52- or 32-card deck from the settings, with a constraint built from the seat count
    /// and an Ace card constraint, and runs the technique with it.
    /// </summary>
    private void RunWithFreshDeck()
    {
        Cards cards = new Cards();
        if (m_stackHiddenSettings.m_use52) cards.FreshDeck(true); else cards.Fresh32Deck(true);

        HandOfKindConstraint constraint = new HandOfKindConstraint(m_stackHiddenSettings.m_tableDataRef.value.seats.Length, 1, 1, new CardConstraint(CardValue.Ace));

        Run(cards, constraint);
    }

    /// <summary>
    /// Starts a session on the given deck: resets scroll and selection state, sets up the UI and
    /// skins, and plays the entry animation. The exit card count comes from the constraint's stack
    /// depth.
    /// </summary>
    public void Run(Cards deck, StackConstraints stackConstraints)
    {
        enabled = true;

        m_objectiveText.value = "";

        m_deck = deck;

        m_stackConstraints = stackConstraints;

        m_selectedCards = new List<Card>();

        m_stackHiddenSettings.m_exitCardNumber = stackConstraints.StackDepth;

        m_deckPosition = 0f;
        m_scrollSpeed = 0f;
        m_cardChosenCount = 0;
        m_state = State.Stable;

        if (!m_previewMode)
        {
            // The hand stack UI is only used outside preview mode.
            m_handStackUI.Initialise(m_stackConstraints);
        }

        // The player's character skin is stored so UpdateCards can merge it into the display skin
        // on every rebuild.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_skeletonAnim.Skeleton);
        // The skeleton gets an empty skin that UpdateCards clears and refills each update.
        m_skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        m_skeletonAnim.UpdateComplete += UpdateCards;
        m_isPlaying = false;
        m_hasTouchedCards = false;

        // The right button stays hidden in preview mode, when the UI is hidden, or when only one
        // card has to be stacked.
        preventRightButtonDisplayVar.value = (m_previewMode || m_hideUI) || stackConstraints.StackDepth == 1;

        TrackEntry entry = m_animState.SetAnimation(0, m_stackHiddenSettings.m_entryAnim, false);
        if (!m_previewMode)
        {
            entry.Complete += OnEntryComplete;
        }
        else
        {
            // Preview mode skips input and scrolls from the start to the last card over half a
            // second per card, for example 26 seconds for 52 cards.
            AutoScrollToCard(m_deck.Count - 1, (m_deck.Count / 2f));
        }
    }

    /// <summary>
    /// Restarts the session on the same deck and constraints: selection state and UI are cleared at
    /// once, and the coroutine plays exit and entry animations around a reshuffle.
    /// </summary>
    private void ResetTechnique()
    {
        m_isPlaying = false;

        m_cardChosenCount = 0;
        m_state = State.Stable;

        m_selectedCards = new List<Card>();

        m_cardInteraction.Deactivate();

        m_handStackUI.Initialise(m_stackConstraints);

        // UpdateCards is unhooked so the exit animation plays without card slots being rebuilt;
        // the routine hooks it back after the entry animation.
        m_skeletonAnim.UpdateComplete -= UpdateCards;

        StartCoroutine(ResetTechniqueRoutine());
    }

    IEnumerator ResetTechniqueRoutine()
    {
        TrackEntry trackEntry = m_animState.SetAnimation(0, m_stackHiddenSettings.m_exitAnim, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);

        for (int i = 0; i < m_deck.Count; i++)
        {
            // Clears states such as the Tracked state set on selected cards before the deck is
            // shuffled.
            m_deck[i].SetState(CardState.None);
        }

        m_deck.Shuffle();

        m_deckPosition = 0f;
        m_scrollSpeed = 0f;
        m_skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        trackEntry = m_animState.SetAnimation(0, m_stackHiddenSettings.m_entryAnim, false);

        yield return new WaitForSpineAnimationComplete(trackEntry);

        m_skeletonAnim.UpdateComplete += UpdateCards;

        // Input handling resumes only after both animations have finished.
        m_isPlaying = true;
    }

    /// <summary>
    /// Runs once after the entry animation in Run: it unsubscribes itself, enables Update and
    /// starts suspicion timing.
    /// </summary>
    private void OnEntryComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= OnEntryComplete;
        m_isPlaying = true;

        m_objectiveText.value = "swipe";

        suspicionSystem.StartTiming();
    }

    /// <summary>
    /// Called after each skeleton update; rebuilds the display skin and assigns deck cards to the
    /// six card slots and the top card slot around the selected index.
    /// </summary>
    private void UpdateCards(ISkeletonAnimation animation)
    {
        var skeleton = m_skeletonAnim.Skeleton;
        // The skin is cleared and rebuilt each call so pack skin attachments from the previous
        // position do not remain.
        skeleton.Skin.Clear();

        const int offset = VISIBLE_CARD_COUNT - SELECTED_CARD_INDEX_OFFSET;
        // Highest selected index that still shows three cards above it, for example 48 for a
        // 52-card deck.
        int maxIndex = m_deck.Count - 1 - offset;
        int selectedCardIndex = m_selectedCardIndex;

        // if card index out of bounds of default skin, get one from skin pack
        string skinName;
        // Near each end of the deck the first or last pack skin is used; between them the index is
        // mapped linearly onto the remaining skins.
        if (selectedCardIndex < SELECTED_CARD_INDEX_OFFSET + 1)
        {
            skinName = m_packSkinsInUse[0];
        }
        else if (selectedCardIndex >= maxIndex)
        {
            skinName = m_packSkinsInUse[m_packSkinsInUse.Length - 1];
        }
        else
        {
            // For example, with 52 cards, five skins and selected card 15: InverseLerp(4, 48, 15)
            // is 0.25, 3 * 0.25 rounds to 1, so skin 2 is used.
            var i = Mathf.RoundToInt((m_packSkinsInUse.Length - 2) * Mathf.InverseLerp(SELECTED_CARD_INDEX_OFFSET + 1, maxIndex, selectedCardIndex));
            skinName = m_packSkinsInUse[i + 1];
        }

        skeleton.Skin.AddAttachments(m_playerSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(skinName));
        skeleton.UpdateCache();
        skeleton.SetSlotsToSetupPose();

        // Re-applying the animation state after the skin swap and setup pose restores the current
        // animation frame onto the new attachments.
        m_animState.Apply(skeleton);

        for (int i = 0; i < VISIBLE_CARD_COUNT; i++)
        {
            // Slot 0 gets selected + 3 and slot 5 gets selected - 2; indices outside the deck
            // leave the slot empty and disable its collider.
            int cardIndex = selectedCardIndex + offset - i;

            if (cardIndex >= 0 && cardIndex < m_deck.Count)
            {
                var card = m_deck[cardIndex];
                var attachment = skeleton.Skin.GetAttachment(m_cardSlotNames[i], m_cardAttachmentNames[i], skeleton);
                var region = CardAtlasRegions.instance[card];
                // The attachment region is replaced by the atlas region looked up for the card.
                attachment.SetRegion(region, true);

                m_cardColliders[i].gameObject.SetActive(true);
            }
            else
            {
                skeleton.FindSlot(m_cardSlotNames[i]).Attachment = null;
                m_cardColliders[i].gameObject.SetActive(false);
            }
        }

        // Once the selected index reaches 3, the top card slot shows deck card 0.
        if (m_selectedCardIndex - offset >= 0)
        {
            var topAttachment = skeleton.Skin.GetAttachment(TOP_CARD_SLOT_NAME, TOP_CARD_ATTACHMENT_NAME, skeleton);
            var card = m_deck[0];
            var region = CardAtlasRegions.instance[card];
            topAttachment.SetRegion(region, true);

            m_topCardCollider.gameObject.SetActive(true);
        }
        else
        {
            skeleton.FindSlot(TOP_CARD_SLOT_NAME).Attachment = null;
            m_topCardCollider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Per-frame loop: turns input into scroll speed, handles taps and the validate button, shows
    /// the interaction prompt, and moves the deck position while Scrolling.
    /// </summary>
    void Update()
    {
        // Selecting the card that is already centred while Stable plays the select animation; any
        // other card index is scrolled to first, so a second tap is needed to select it.
        void HandleCardSelection(int cardIndex)
        {
            if (m_state == State.Stable && m_selectedCardIndex == cardIndex)
            {
                m_state = State.Selecting;
                m_cardInteraction.Deactivate();
                TrackEntry selectTrackEntry = m_animState.SetAnimation(0, m_stackHiddenSettings.m_selectAnim, false);
                selectTrackEntry.Complete += OnSelectingComplete;
            }
            else
            {
                AutoScrollToCard(cardIndex, m_stackHiddenSettings.m_autoScrollDuration);
            }
        }

        // Selecting returns early, so scrolling and input wait until OnSelectingComplete sets the
        // state back to Stable.
        if (!m_isPlaying || m_state == State.Selecting)
        {
            return;
        }

        // The deck closes automatically only when the exit card number is 1; for larger numbers
        // closing is left to the exit event.
        if (m_cardChosenCount >= m_stackHiddenSettings.m_exitCardNumber && m_stackHiddenSettings.m_exitCardNumber == 1)
        {
            CloseDeck();
            return;
        }

        if (m_controllerDeviceInput)
        {
            // With a gamepad, a stick beyond 0.15 or a held left or right d-pad button acts like a
            // pointer press, and returning to neutral acts like a release.
            if ((Mathf.Abs(m_inputPosition.x) > 0.15f) || m_dpadEastButtonPress || m_dpadWestButtonPress)
            {
                if (!m_inputPress)
                {
                    m_objectiveText.value = "";
                    m_inputPressDown = true;
                    m_inputPress = true;
                }
            }
            else if (Mathf.Abs(m_inputPosition.x) <= 0.15f && m_inputPress && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
            {
                m_inputPressUp = true;
            }
        }

        // With pointer input the interaction is bound to the collider of the centred card slot.
        if (!m_cardInteraction.isActive && !m_controllerDeviceInput)
        {
            m_cardInteraction.Activate(InteractionType.Pressed);
            m_cardInteraction.ProvideCollider(m_cardColliders[SELECTED_CARD_INDEX_OFFSET]);
        }

        exitT += 1 * Time.deltaTime;

        // The speed decays linearly towards zero by m_scrollSpeedDecay per second, for example 10
        // falls to 8 with a decay of 20 and a 0.1 s frame, and is clamped so it does not change
        // sign.
        if (m_scrollSpeed > 0)
        {
            m_objectiveText.value = "";

            m_posMovement = true;
            m_scrollSpeed -= m_stackHiddenSettings.m_scrollSpeedDecay * Time.deltaTime;

            if (m_scrollSpeed < 0)
            {
                m_scrollSpeed = 0;
            }
        }

        if (m_scrollSpeed < 0)
        {
            m_objectiveText.value = "";

            m_posMovement = false;
            m_scrollSpeed += m_stackHiddenSettings.m_scrollSpeedDecay * Time.deltaTime;

            if (m_scrollSpeed > 0)
            {
                m_scrollSpeed = 0;
            }
        }

        // Once a free scroll has slowed below the minimum, it snaps forward to the next card or
        // back to the current one, following the last direction.
        if (m_state == State.Scrolling && Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED)
        {
            int cardIndex = m_posMovement ? m_selectedCardIndex + 1 : m_selectedCardIndex;
            cardIndex = Mathf.Clamp(cardIndex, 0, m_deck.Count - 1);
            AutoScrollToCard(cardIndex, m_stackHiddenSettings.m_autoScrollDuration);
        }

        if (m_inputPressDown)
        {
            m_inputPressDown = false;

            m_hasDragged = false;
            m_lastMousePosition = m_inputPosition;
        }

        // Motion beyond m_maxScrollSpeedThreshhold gives full speed in its direction; smaller
        // motion beyond the deadzone gives half of motion times acceleration, at least 1 and at
        // most m_maximumSwipeSpeed in magnitude.
        if (m_inputPress && !m_controllerDeviceInput)
        {
            var motion = m_inputPosition - m_lastMousePosition;

            if (Mathf.Abs(motion.x) > m_stackHiddenSettings.m_maxScrollSpeedThreshhold)
            {
                m_hasDragged |= m_inputPosition != m_lastMousePosition;

                if (m_hasDragged)
                {
                    m_state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                if (motion.x > 0)
                {
                    m_scrollSpeed = m_stackHiddenSettings.m_maximumScrollSpeed;
                }
                else if (motion.x < 0)
                {
                    m_scrollSpeed = -m_stackHiddenSettings.m_maximumScrollSpeed;
                }
            }
            else if (m_inputPosition != m_lastMousePosition && Mathf.Abs(motion.x) > m_stackHiddenSettings.m_swipeDeadzone)
            {
                m_hasDragged |= m_inputPosition != m_lastMousePosition;

                if (m_hasDragged)
                {
                    m_state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                // For example, motion.x of 4 with acceleration 3 gives 6, which is kept if it lies
                // between 1 and the maximum swipe speed.
                m_scrollSpeed = (motion.x) * m_stackHiddenSettings.m_scrollAcceleration;
                m_scrollSpeed *= 0.5f;

                if (Mathf.Abs(m_scrollSpeed) < 1)
                {
                    if (motion.x > 0)
                    {
                        m_scrollSpeed = 1;
                    }
                    else if (motion.x < 0)
                    {
                        m_scrollSpeed = -1;
                    }
                }
                else if (m_scrollSpeed > m_stackHiddenSettings.m_maximumSwipeSpeed)
                {
                    m_scrollSpeed = m_stackHiddenSettings.m_maximumSwipeSpeed;
                }
                else if (m_scrollSpeed < -m_stackHiddenSettings.m_maximumSwipeSpeed)
                {
                    m_scrollSpeed = -m_stackHiddenSettings.m_maximumSwipeSpeed;
                }
            }
        }
        else if (m_inputPress && m_controllerDeviceInput)
        {
            // A held d-pad direction counts as a full stick deflection of 1 or -1.
            var value = m_dpadEastButtonPress ? 1.0f : m_dpadWestButtonPress ? -1.0f : m_inputPosition.x;

            if (Mathf.Abs(value) > m_stackHiddenSettings.m_maxScrollSpeedThreshhold)
            {
                m_hasDragged |= (m_inputPosition != m_lastMousePosition) || m_dpadEastButtonPress || m_dpadWestButtonPress;

                if (m_hasDragged)
                {
                    m_state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                if (value > 0)
                {
                    m_scrollSpeed = m_stackHiddenSettings.m_maximumControllerScrollSpeed;
                }
                else if (value < 0)
                {
                    m_scrollSpeed = -m_stackHiddenSettings.m_maximumControllerScrollSpeed;
                }
            }
            else if ((m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress) && Mathf.Abs(value) > m_stackHiddenSettings.m_swipeDeadzone)
            {
                m_hasDragged |= (m_inputPosition != m_lastMousePosition) || m_dpadEastButtonPress || m_dpadWestButtonPress;

                if (m_hasDragged)
                {
                    m_state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                m_scrollSpeed = (value) * m_stackHiddenSettings.m_scrollAcceleration;
                m_scrollSpeed *= 0.5f;

                if (Mathf.Abs(m_scrollSpeed) < 1)
                {
                    if (value > 0)
                    {
                        m_scrollSpeed = 1;
                    }
                    else if (value < 0)
                    {
                        m_scrollSpeed = -1;
                    }
                }
                else if (m_scrollSpeed > m_stackHiddenSettings.m_maximumSwipeSpeed)
                {
                    m_scrollSpeed = m_stackHiddenSettings.m_maximumSwipeSpeed;
                }
                else if (m_scrollSpeed < -m_stackHiddenSettings.m_maximumSwipeSpeed)
                {
                    m_scrollSpeed = -m_stackHiddenSettings.m_maximumSwipeSpeed;
                }
            }
            else if (m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress)
            {
                // For stick values between 0.1 and the deadzone, speed scales with deflection, and
                // deflections beyond 0.9 are raised to the full controller speed.
                if (Mathf.Abs(value) > 0.1f)
                {
                    m_hasDragged |= (m_inputPosition != m_lastMousePosition) || m_dpadEastButtonPress || m_dpadWestButtonPress;

                    if (m_hasDragged)
                    {
                        m_state = State.Scrolling;
                        m_hasTouchedCards = true;
                    }

                    m_scrollSpeed = m_stackHiddenSettings.m_maximumControllerScrollSpeed * value;

                    if (Mathf.Abs(value) > 0.9f)
                    {
                        if (value > 0)
                        {
                            m_scrollSpeed = m_stackHiddenSettings.m_maximumControllerScrollSpeed;
                        }
                        else if (value < 0)
                        {
                            m_scrollSpeed = -m_stackHiddenSettings.m_maximumControllerScrollSpeed;
                        }
                    }
                }
            }
        }

        // A release without a drag counts as a tap: a ray from the main camera at the pointer
        // position finds which card collider was hit.
        if (!m_hasDragged && m_inputPressUp)
        {
            var ray = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(m_inputPosition));

            if (ray.transform != null)
            {
                var gameObject = ray.transform.gameObject;

                if (gameObject == m_topCardCollider.gameObject)
                {
                    var topIndex = 0;

                    HandleCardSelection(topIndex);
                }
                else
                {
                    for (int i = 0; i < VISIBLE_CARD_COUNT; i++)
                    {
                        if (gameObject == m_cardColliders[i].gameObject)
                        {
                            // The collider index is turned into a deck index with the same
                            // selected + 3 - i mapping used by UpdateCards.
                            int cardIndex = m_selectedCardIndex + SELECTED_CARD_INDEX_OFFSET - i;
                            HandleCardSelection(cardIndex);
                            break;
                        }
                    }
                }
            }
        }

        if (!m_hasDragged && m_validateButtonPressed)
        {
            m_validateButtonPressed = false;
            HandleCardSelection(m_selectedCardIndex);
        }

        // Releasing also zeroes the speed, so a Scrolling state snaps to a card on the next frame
        // through the minimum-speed check.
        if (m_inputPressUp)
        {
            m_inputPressUp = false;
            m_inputPress = false;
            m_scrollSpeed = 0;
        }

        swipeT += 1 * Time.deltaTime;

        // With a gamepad, the interaction is shown after 0.25 s in the Stable state and hidden
        // again whenever the state leaves Stable.
        if (m_controllerDeviceInput)
        {
            if (m_state == State.Stable && !m_cardInteraction.isActive)
            {
                m_hasDragged = false;

                t += 1 * Time.deltaTime;

                if (m_controllerDeviceInput && t >= 0.25f)
                {
                    t = 0;
                    m_cardInteraction.Activate(InteractionType.Pressed);
                    return;
                }
                else if (t >= m_stackHiddenSettings.m_interactionWaitToDisplay)
                {
                    t = 0;
                    m_cardInteraction.Activate(InteractionType.Pressed);
                    return;
                }
            }
            else if (m_state != State.Stable && m_cardInteraction.isActive)
            {
                m_cardInteraction.Deactivate();
            }
            else
            {
                t = 0;
            }
        }

        // Restores the paused advance animation after the select or entry animation has replaced
        // it.
        if (!m_isPlayingAdvanceAnim)
        {
            PlayAdvancedAnim();
        }

        if (m_state != State.Scrolling)
        {
            return;
        }

        m_deckPosition += m_scrollSpeed * Time.deltaTime;

        // At either end the position is clamped and only speed pointing back into the deck is
        // kept.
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

        // Scrubbing the track and updating by zero seconds poses the skeleton and fires
        // UpdateCards for the new position.
        m_track.TrackTime = m_trackTime;
        m_skeletonAnim.Update(0f);
    }

    /// <summary>
    /// Fractional part of the deck position scaled to the advance animation length, for example
    /// position 7.25 with a 0.4 s animation gives 0.1 s.
    /// </summary>
    private float m_trackTime => ((m_deckPosition - Mathf.Floor(m_deckPosition)) * m_track.Animation.Duration);

    /// <summary>
    /// Ends the session: stops timing and input handling at once, then the routine scrolls near the
    /// end of the deck and plays the exit animation.
    /// </summary>
    public void CloseDeck()
    {
        preventRightButtonDisplayVar.value = true;

        suspicionSystem.StopTiming();

        m_cardInteraction.Deactivate();
        exitT = 0;
        m_cardChosenCount = 0;
        m_isPlaying = false;

        StartCoroutine(CloseDeckRoutine());
    }

    IEnumerator CloseDeckRoutine()
    {
        // The duration is the distance to the second-to-last card divided by the maximum swipe
        // speed, for example 20 cards at 40 per second takes 0.5 s.
        float time = Mathf.Abs(m_deck.Count - 2 - m_selectedCardIndex) / m_stackHiddenSettings.m_maximumSwipeSpeed;

        AutoScrollToCard(m_deck.Count - 2, time);

        yield return new WaitForSeconds(time + m_stackHiddenSettings.m_finalShowDeckTime);

        m_selectedCards.Clear();
        TrackEntry exitTrackEntry = m_animState.SetAnimation(0, m_stackHiddenSettings.m_exitAnim, false);
        exitTrackEntry.Complete += OnCloseDeckComplete;
    }

    /// <summary>
    /// After the exit animation, stops card rendering, marks the technique failed if the deck does
    /// not satisfy the constraints, and disables the component.
    /// </summary>
    private void OnCloseDeckComplete(TrackEntry entry)
    {
        entry.Complete -= OnCloseDeckComplete;

        m_skeletonAnim.UpdateComplete -= UpdateCards;

        if(m_stackConstraints != null)
        {
            if(!m_stackConstraints.IsSatisfiedBy(m_deck))
            {
                // The failed flag is only ever set to true here, never cleared.
                if (failedTechniqueVar != null && !failedTechniqueVar.value)
                {
                    failedTechniqueVar.value = true;
                }
            }
        }

        enabled = false;
    }

    /// <summary>
    /// Runs when the select animation ends: marks the centred card Tracked, records it once, and
    /// moves it to the end of the deck.
    /// </summary>
    private void OnSelectingComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= OnSelectingComplete;
        m_state = State.Stable;
        m_hasDragged = false;
        m_hasTouchedCards = true;

        var selectedCard = m_deck[m_selectedCardIndex];
        m_deck[m_selectedCardIndex].SetState(CardState.Tracked);

        if (!m_selectedCards.Contains(selectedCard))
        {
            m_selectedCards.Add(selectedCard);
            m_cardChosenCount++;
        }

        // Each later card shifts down one place and the selected card goes last, for example deck
        // A B C D with B selected becomes A C D B.
        for (int i = m_selectedCardIndex; i < m_deck.Count; i++)
        {
            if (i + 1 <= m_deck.Count - 1)
            {
                m_deck[i] = m_deck[i + 1];
            }
            else
            {
                m_deck[i] = selectedCard;
            }
        }

        // The UI is refreshed with the deck after the move.
        m_handStackUI.Refresh(m_deck, true);

        PlayAdvancedAnim();

        if (m_selectedCardIndex >= m_deck.Count)
        {
            AutoScrollToCard(m_deck.Count - 1, m_stackHiddenSettings.m_autoScrollDuration);
        }
        
        m_skeletonAnim.Update(0f);
    }

    /// <summary>
    /// Restarts the advance animation on track 0 with TimeScale 0, so its time comes only from the
    /// deck position.
    /// </summary>
    private void PlayAdvancedAnim()
    {
        m_track = m_animState.SetAnimation(0, m_stackHiddenSettings.m_advanceAnim, true);
        m_track.TimeScale = 0;
    }

    /// <summary>
    /// Only one auto-scroll runs at a time: a running one is stopped and its tween killed before
    /// the new one starts.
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
    /// Tweens the deck position to a whole card index and poses the skeleton each frame; the loop
    /// stops early if the state leaves AutoScrolling, for example when a drag sets Scrolling.
    /// </summary>
    private IEnumerator AutoScrollToCardCoroutine(int cardIndex, float duration)
    {
        if (!m_isPlayingAdvanceAnim)
        {
            PlayAdvancedAnim();
        }

        var targetDeckPosition = (float)cardIndex;
        m_scrollTween = DOTween.To(() => m_deckPosition, (value) => m_deckPosition = value, targetDeckPosition, duration);
        var lastDeckPosition = m_deckPosition;

        while (m_state == State.AutoScrolling && m_scrollTween.IsActive())
        {
            // Speed is taken from the tweened movement so the snapping logic and direction flag
            // see a consistent value during the tween.
            m_scrollSpeed = (m_deckPosition - lastDeckPosition) / Time.deltaTime;
            lastDeckPosition = m_deckPosition;

            if (m_track.Animation != null)
            {
                m_track.TrackTime = m_trackTime;
            }
            m_skeletonAnim.Update(0f);

            yield return null;
        }

        m_scrollTween.Kill();

        // The target position and Stable state are set only if nothing else changed the state, so
        // an interrupting drag keeps its own position.
        if (m_state == State.AutoScrolling)
        {
            m_deckPosition = targetDeckPosition;
            m_scrollSpeed = 0;
            m_state = State.Stable;
        }

        if (m_track.Animation != null)
        {
            m_track.TrackTime = m_trackTime;
        }
        m_skeletonAnim.Update(0f);

        // Clearing the reference tells the next AutoScrollToCard that no coroutine needs stopping.
        m_autoScrollToCardCoroutine = null;
    }

    /// <summary>
    /// The exit event closes the deck and the reset event restarts the session; other events are
    /// ignored.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == m_stackHiddenSettings.exitTechnique)
        {
            CloseDeck();
        }
        else if (raisedEvent == m_stackHiddenSettings.resetTechnique)
        {
            ResetTechnique();
        }
    }
}
