/*
 * Lets the player scroll through a fanned Spine card deck and mark one card, driving the skeleton
 * from a fractional deck position instead of letting animations play on their own. Input callbacks
 * only set flags; Update reads them each frame and turns drags, stick tilts or d-pad presses into
 * a scroll speed. It adds that speed to deckPosition and, once the speed drops below the minimum,
 * hands off to a DOTween coroutine that snaps to a whole card. Every skeleton update fires
 * UpdateCards, which rebuilds the skin and puts card art into six slots around the selected card
 * plus a top-card slot. Run must be called first to supply the Cards and play the entry animation.
 * Selecting the already-centred card plays the mark animation, and CloseDeck plays the exit
 * animation, after which the component disables itself.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Event = Spine.Event;
using Random = UnityEngine.Random;

public class MarkingHiddenAct : Technique {

    /// <summary>
    /// Stable rests on a whole card and accepts selection; Scrolling is moved by scrollSpeed in
    /// Update; AutoScrolling is moved by the tween coroutine; Marking makes both Update and
    /// UpdateCards return early.
    /// </summary>
    private enum State {
        Stable,
        Scrolling,
        AutoScrolling,
        Marking
    }

    public override string TechniqueName => "MarkHidden";

    /// <summary>
    /// Must match the lengths of slotNames, attachmentNames and cardColliders, which are all
    /// indexed by the same slot number.
    /// </summary>
    private const int VisibleCardCount = 6;
    /// <summary>
    /// Slot 3 holds the selected card, and slot i shows card selectedCardIndex + 3 - i, so with
    /// card 10 selected the slots show cards 13 down to 8.
    /// </summary>
    private const int SelectedCardIndexOffset = 3;
    private const string TopCardSlotName = "TopCard";
    private const string TopCardAttachmentName = "TopCard";
    
    /// <summary>
    /// Entry i pairs with attachmentNames[i] and cardColliders[i].
    /// </summary>
    private readonly string[] slotNames = {
        "Common/cardblank0", 
        "Common/cardblank1", 
        "Common/cardblank2", 
        "Common/cardblank3", 
        "Common/cardblank4", 
        "Common/cardblank5"
    };
    
    private readonly string[] attachmentNames = {
        "Card 0",
        "Card 1",
        "Card 2",
        "Card 3",
        "Card 4",
        "Card 5"
    };

    #region Editor

    [InspectorButton("DebugAutoScrollToCard", typeof(MarkingHiddenAct), false, "Auto Scroll To Card", false, "isPlaying")]
    [InspectorButton("RunWithFreshDeck", typeof(MarkingHiddenAct), false, "Run With Fresh Deck", false, null)]
    [SerializeField] MarkingHiddenSettings m_markingHiddenSettings;

    [SerializeField, Space] int debugCardIndex;
    [SerializeField] float debugDuration;

    [SerializeField, Space] SkeletonAnimation skeletonAnim;

    EventData _bendEventData;

    /// <summary>
    /// A tap on collider i resolves to card selectedCardIndex + 3 - i; UpdateCards enables a
    /// collider only while its slot shows a card.
    /// </summary>
    [SerializeField, Space, FormerlySerializedAs("cardSprites")] Collider2D[] cardColliders;
    /// <summary>
    /// A tap on this collider always resolves to card 0.
    /// </summary>
    [SerializeField, FormerlySerializedAs("topCard")] Collider2D topCardCollider;

    [SerializeField, Space] SingleCardUIController m_singleCardUI;

    [SerializeField, Space() ] Interaction m_cardInteraction;
    [SerializeField] Interaction m_swipeInteraction;

    #endregion

    #region Fields

    /// <summary>
    /// Set once the player scrolls or marks; while false, the swipe hint may appear.
    /// </summary>
    bool m_hasTouchedCards;

    /// <summary>
    /// False until the entry animation completes and again after CloseDeck; Update does nothing
    /// while false.
    /// </summary>
    bool isPlaying;
    
    Cards cards;

    /// <summary>
    /// Looping advance-animation entry held at time scale 0 and scrubbed by hand from deckPosition.
    /// </summary>
    TrackEntry track;

    /// <summary>
    /// Measured in deck positions per second; positive moves toward the last card.
    /// </summary>
    float scrollSpeed;
    const float MinimumScrollSpeed = 1f;

    /// <summary>
    /// Kept between 0 and cards.Count - 1. The integer part is the selected card and the fraction
    /// is progress through the advance animation toward the next card.
    /// </summary>
    float deckPosition;

    /// <summary>
    /// Kept so AutoScrollToCard can stop a running snap before starting another.
    /// </summary>
    IEnumerator autoScrollToCardCoroutine;
    Tween scrollTween;

    /// <summary>
    /// Recorded only at press-down, so drag deltas are measured from where the press began, not
    /// from the previous frame.
    /// </summary>
    Vector2 lastMousePosition;
    /// <summary>
    /// Becomes true once the current press turns into a scroll, and blocks tap selection on
    /// release.
    /// </summary>
    bool hasDragged;

    /// <summary>
    /// Direction of the last nonzero scroll; it decides which neighbouring card the snap targets.
    /// </summary>
    bool m_posMovement;

    Skin m_playerSkin;

    State state;

    private AnimationState animState => skeletonAnim.AnimationState;
    private EventData bendEventData => _bendEventData ??= skeletonAnim.Skeleton.Data.FindEvent(m_markingHiddenSettings.bendEvent);
    private bool isPlayingAdvanceAnim => track?.Animation != null && track.Animation.Name == m_markingHiddenSettings.advanceAnim;
    private int selectedCardIndex => Mathf.FloorToInt(deckPosition);
    /// <summary>
    /// Example: deckPosition 7.25 with a 2 s advance animation gives a track time of 0.5 s.
    /// </summary>
    private float trackTime => (deckPosition - Mathf.Floor(deckPosition)) * track.Animation.Duration;
    private float exitT;
    /// <summary>
    /// Time spent untouched before the swipe hint is shown.
    /// </summary>
    private float swipeT;
    /// <summary>
    /// Controller-only timer before the press prompt is shown again.
    /// </summary>
    private float t;
    GameplayInputActions m_inputActions;
    Vector2 m_inputPosition;
    /// <summary>
    /// Edge flags set by the pointer callbacks and cleared in Update; with a gamepad, Update fakes
    /// them from the stick and d-pad.
    /// </summary>
    bool m_inputPressDown;
    bool m_inputPress;
    bool m_inputPressUp;
    bool m_skinSetup;
    /// <summary>
    /// Fixed at enable time, and it decides which handlers are attached and later detached.
    /// </summary>
    bool m_controllerDeviceInput;
    bool m_quitButtonPressed;
    bool m_validateButtonPressed;
    bool m_dpadNorthButtonPress;
    bool m_dpadSouthButtonPress;
    bool m_dpadWestButtonPress;
    bool m_dpadEastButtonPress;

    void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
    }
    
    void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPressDown = true;
    }
    
    void OnPointerPressPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPress = true;
    }
    
    void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPressUp = true;
    }

    void OnQuitBindingStarted(InputAction.CallbackContext ctx)
    {
        m_quitButtonPressed = true;
    }

    void OnQuitBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_quitButtonPressed = false;
    }
    
    void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = true;
    }
    
    void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = false;
    }
    
     void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = true;
    }
    
    void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = true;
    }
    
    void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = true;
    }
    
    void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = true;
    }
    void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadNorthButtonPress = false;
    }
    
    void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadSouthButtonPress = false;
    }
    
    void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadWestButtonPress = false;
    }
    
    void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_dpadEastButtonPress = false;
    }
    /// <summary>
    /// Handlers are chosen by the active scheme at this moment; _OnDisable checks the same flag, so
    /// it removes exactly the set added here.
    /// </summary>
    protected override void _OnEnable() {
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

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
            m_inputActions.Pointer.QuitBinding.started += OnQuitBindingStarted;
            m_inputActions.Pointer.QuitBinding.canceled += OnQuitBindingCanceled;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;
            
            
            // D-pad flags stay true from performed until canceled, so holding a direction keeps
            // scrolling.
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

        // Records that UpdateCards is subscribed, so Run can remove it before adding it again.
        m_skinSetup = true;
        // Starts from an empty skin, which UpdateCards clears and refills on every update.
        skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        skeletonAnim.UpdateComplete += UpdateCards;
        animState.SetAnimation(0, m_markingHiddenSettings.entryAnim, false);
    }

    protected override void _OnDisable()
    {
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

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
    /// Editor button: builds a new deck and runs the act on it.
    /// </summary>
    void RunWithFreshDeck() {
        Cards c = new Cards();
        c.FreshDeck(false);
        
        Run(c);
    }

    void DebugAutoScrollToCard() {
        AutoScrollToCard(debugCardIndex, debugDuration);
    }

    /// <summary>
    /// Resets to the first card in the Stable state. Update stays inert because isPlaying is false
    /// until the entry animation's Complete fires.
    /// </summary>
    public void Run(Cards _cards) {
        enabled = true;
        
        cards = _cards;
        deckPosition = 0;
        scrollSpeed = 0;
        state = State.Stable;

        m_singleCardUI.Initialise(new CardConstraint(CardValue.Ace, Suit.All), mysteryConstraint:true, displayConstraint:true);

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", skeletonAnim.Skeleton);
        skeletonAnim.Initialize(false);

        // Without this removal, a subscription left by _OnEnable would make UpdateCards run twice
        // per skeleton update.
        if (m_skinSetup) skeletonAnim.UpdateComplete -= UpdateCards;
        skeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        skeletonAnim.UpdateComplete += UpdateCards;
        // Only this entry carries OnEnterComplete; the entry animation started in _OnEnable is
        // replaced here.
        animState.SetAnimation(0, m_markingHiddenSettings.entryAnim, false).Complete += OnEnterComplete;
        // Posing at once makes the first rendered frame show the new skin and cards.
        skeletonAnim.Update(0f);

        isPlaying = false;
        m_hasTouchedCards = false;
    }

    /// <summary>
    /// Detaches itself so the handler runs once, then opens input and starts suspicion timing.
    /// </summary>
    void OnEnterComplete(TrackEntry trackEntry) {
        trackEntry.Complete -= OnEnterComplete;

        isPlaying = true;

        suspicionSystem.StartTiming();
    }

    /// <summary>
    /// Stops the per-update card refresh before disabling the component.
    /// </summary>
    void OnExitComplete(TrackEntry trackEntry) {
        trackEntry.Complete -= OnExitComplete;

        skeletonAnim.UpdateComplete -= UpdateCards;
        enabled = false;
    }

    /// <summary>
    /// Runs after every skeleton update. It rebuilds the skin from the player skin plus a pack skin
    /// picked by position, re-applies the frozen animation, then fills each slot with its card's
    /// atlas region. It returns early during Marking so UpdateCardsMarked alone handles the slots.
    /// </summary>
    void UpdateCards(ISkeletonAnimation animated) {
        if (state == State.Marking) return;

        Skeleton skeleton = skeletonAnim.Skeleton;

        skeleton.Skin.Clear();

        // The first pack skin is used while the selected card is 3 or less, and the last is used
        // from cards.Count - 4 upward.
        int topCardIndex = cards.Count - 1;

        int max = topCardIndex - SelectedCardIndexOffset;
        int selected = selectedCardIndex;

        string packSkinName;
        if (selected <= SelectedCardIndexOffset) {
            packSkinName = m_markingHiddenSettings.packSkins[0];
        } else if (selected >= max) {
            packSkinName = m_markingHiddenSettings.packSkins[m_markingHiddenSettings.packSkins.Length-1];
        } else {
            // The InverseLerp fraction is scaled across the middle pack skins. Example: 52 cards
            // gives max 48; with 5 pack skins index runs 0..2 and is added to 1.
            // Needs at least 3 pack skins for a middle range to exist.
            int index = Mathf.RoundToInt((m_markingHiddenSettings.packSkins.Length - 3) *
                                         Mathf.InverseLerp(SelectedCardIndexOffset + 1, max, selected));
            packSkinName = m_markingHiddenSettings.packSkins[index + 1];
        }

        skeleton.Skin.AddAttachments(m_playerSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(packSkinName));

        // After the skin is rebuilt, slots go back to the setup pose and the current animation is
        // applied again, so attachments match the new skin before card regions are set.
        skeleton.UpdateCache();
        skeletonAnim.Skeleton.SetSlotsToSetupPose();

        animState.Apply(skeleton);

        // Indices outside the deck leave a slot empty and its collider off; for example, at card 0
        // slots 4 and 5 map to -1 and -2.
        for (int i = 0; i < VisibleCardCount; i++) {
            int cardIndex = selectedCardIndex + SelectedCardIndexOffset - i;
            if (cardIndex >= 0 && cardIndex < cards.Count) {
                skeleton.Skin.GetAttachment(slotNames[i], attachmentNames[i], skeleton)
                    .SetRegion(CardAtlasRegions.instance[cards[cardIndex, false]], updateOffset: true);
                cardColliders[i].gameObject.SetActive(true);
            } else {
                skeleton.FindSlot(slotNames[i]).Attachment = null;
                cardColliders[i].gameObject.SetActive(false);
            }
        }

        // Card 0 sits in the fan only while the selected card is 2 or less (slot 5 shows selected
        // - 2), so from 3 upward it is shown in the top slot instead.
        if (selectedCardIndex - SelectedCardIndexOffset >= 0) {
            skeleton.Skin.GetAttachment(TopCardSlotName, TopCardAttachmentName, skeleton)
                .SetRegion(CardAtlasRegions.instance[cards[0, false]], updateOffset: true);
            topCardCollider.gameObject.SetActive(true);
        } else {
            skeleton.FindSlot(TopCardSlotName).Attachment = null;
            topCardCollider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Used during the mark animation. It refreshes only slots 0 to 3, which hold cards selected +
    /// 3 down to selected; it does not rebuild the skin and leaves colliders alone.
    /// </summary>
    void UpdateCardsMarked(ISkeletonAnimation animated) {
        Skeleton skeleton = skeletonAnim.Skeleton;

        for (int i = 0; i <= SelectedCardIndexOffset; i++) {
            int cardIndex = selectedCardIndex + SelectedCardIndexOffset - i;
            if (cardIndex >= 0 && cardIndex < cards.Count) {
                skeleton.Skin.GetAttachment(slotNames[i], attachmentNames[i], skeleton)
                    .SetRegion(CardAtlasRegions.instance[cards[cardIndex, false]], updateOffset: true);
            } else {
                skeleton.FindSlot(slotNames[i]).Attachment = null;
            }
        }
    }

    void Update() {
        // Marks only when resting Stable on exactly this card; any other card, or a selection
        // while moving, snaps the deck to that card.
        void HandleCardSelection(int cardIndex) {
            if (state == State.Stable && selectedCardIndex == cardIndex) {
                state = State.Marking;

                m_cardInteraction.Deactivate();

                Card card = cards[cardIndex, false];
                m_singleCardUI.UpdateCardUI(card, fade:true, limbo:false);
                // Any non-Ace card sets the failure flag, and once true it is never reset here.
                if (cards[cardIndex, false].value != CardValue.Ace)
                {
                    if (failedTechniqueVar != null && failedTechniqueVar.value == false)
                    {
                        failedTechniqueVar.value = true;
                    }
                }

                // UpdateCardsMarked and the completion and event handlers are attached to this
                // mark entry only.
                TrackEntry entry = animState.SetAnimation(0, m_markingHiddenSettings.markAnim, false);
                skeletonAnim.UpdateComplete += UpdateCardsMarked;
                entry.Complete += OnMarkingComplete;
                entry.Event += OnMarkingEvent;
            } else {
                AutoScrollToCard(cardIndex, m_markingHiddenSettings.m_autoScrollDuration);
            }
        }

        if (!isPlaying || state == State.Marking) return;

        // A stick tilt beyond 0.15 or a held east/west d-pad starts a fake press once; returning
        // to the deadzone with neither held releases it.
        if (m_controllerDeviceInput) 
        {
            if(Mathf.Abs(m_inputPosition.x) > 0.15f || m_dpadEastButtonPress || m_dpadWestButtonPress)
            {
                if(!m_inputPress)
                {
                    m_inputPressDown = m_inputPress = true;
                }
            }
            else if (Mathf.Abs(m_inputPosition.x) <= 0.15f && m_inputPress && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
            {
                m_inputPressUp = true;
            }
        }

        // Pointer mode re-activates the press prompt whenever it is inactive, aimed at slot 3, the
        // selected card.
        if (!m_cardInteraction.isActive && !m_controllerDeviceInput)
        {
            m_cardInteraction.Activate(InteractionType.Pressed);
            m_cardInteraction.ProvideCollider(cardColliders[SelectedCardIndexOffset]);
        }

        exitT += Time.deltaTime;

        // Speed eases toward zero by the decay rate and stops there instead of crossing zero; the
        // sign is saved in m_posMovement.
        if (scrollSpeed > 0) {
            m_posMovement = true;
            scrollSpeed -= m_markingHiddenSettings.m_scrollSpeedDecay * Time.deltaTime;
            if (scrollSpeed < 0) {
                scrollSpeed = 0;
            }
        }

        if (scrollSpeed < 0) {
            m_posMovement = false;
            scrollSpeed += m_markingHiddenSettings.m_scrollSpeedDecay * Time.deltaTime;
            if (scrollSpeed > 0) {
                scrollSpeed = 0;
            }
        }

        bool belowScrollSpeedThreshold = Mathf.Abs(scrollSpeed) < MinimumScrollSpeed;

        // Snaps once scrolling slows. For example, deckPosition 7.4 moving up targets card 8, and
        // moving down targets card 7 (the floor).
        if (state == State.Scrolling && belowScrollSpeedThreshold) {
            int _selectedCardIndex = m_posMovement ? this.selectedCardIndex+1 : this.selectedCardIndex;
            _selectedCardIndex = Mathf.Clamp(_selectedCardIndex, 0, cards.Count - 1);
            AutoScrollToCard(_selectedCardIndex, m_markingHiddenSettings.m_autoScrollDuration);
        }

        // A new press resets the drag and fixes the point that deltas are measured from.
        if (m_inputPressDown) {
            m_inputPressDown = false;
            hasDragged = false;
            lastMousePosition = m_inputPosition;
        }

        if (m_inputPress && !m_controllerDeviceInput) {
            Vector2 delta = m_inputPosition - lastMousePosition;
            // A large drag away from the press point scrolls at full speed in that direction.
            if (Mathf.Abs(delta.x) > m_markingHiddenSettings.m_maxScrollSpeedThreshhold) {
                hasDragged |= m_inputPosition != lastMousePosition;
                if (hasDragged) {
                    state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                if (delta.x > 0) {
                    scrollSpeed = m_markingHiddenSettings.m_maximumScrollSpeed;
                } else if (delta.x < 0) {
                    scrollSpeed = -m_markingHiddenSettings.m_maximumScrollSpeed;
                }
            } else {
                // A smaller drag scales the speed to half of delta times acceleration. For
                // example, delta 20 with acceleration 0.3 gives 3, and the result is then held
                // between MinimumScrollSpeed and the maximum swipe speed.
                if (m_inputPosition != lastMousePosition && Mathf.Abs(delta.x) > m_markingHiddenSettings.m_swipeDeadzone) {
                    hasDragged |= m_inputPosition != lastMousePosition;
                    if (hasDragged) {
                        state = State.Scrolling;
                        m_hasTouchedCards = true;
                    }
                    
                    scrollSpeed = delta.x * m_markingHiddenSettings.m_scrollAcceleration;
                    scrollSpeed /= 2f;
                    
                    if (Mathf.Abs(scrollSpeed) < MinimumScrollSpeed) {
                        if (delta.x > 0)
                        {
                            scrollSpeed = MinimumScrollSpeed;
                        }
                        else if (delta.x < 0) {
                            scrollSpeed = -MinimumScrollSpeed;
                        }

                    } else if (scrollSpeed > m_markingHiddenSettings.m_maximumSwipeSpeed) {
                        scrollSpeed = m_markingHiddenSettings.m_maximumSwipeSpeed;
                    } else if (scrollSpeed < -m_markingHiddenSettings.m_maximumSwipeSpeed) {
                        scrollSpeed = -m_markingHiddenSettings.m_maximumSwipeSpeed;
                    }
                }
            }
        }
        else if(m_inputPress && m_controllerDeviceInput)
        {
            // The d-pad gives a full ±1 and east wins over west; otherwise the stick's x value is
            // used.
            float delta = m_dpadEastButtonPress ? 1f : m_dpadWestButtonPress ? -1.0f : m_inputPosition.x;
            if(Mathf.Abs(delta) > m_markingHiddenSettings.m_maxScrollSpeedThreshhold) {
                hasDragged |= m_inputPosition != lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress;
                if (hasDragged) {
                    state = State.Scrolling;
                    m_hasTouchedCards = true;
                }

                if (delta > 0) {
                    scrollSpeed = m_markingHiddenSettings.m_maximumControllerScrollSpeed;
                } else if (delta < 0) {
                    scrollSpeed = -m_markingHiddenSettings.m_maximumControllerScrollSpeed;
                }
             }
            else {
                if (m_inputPosition != lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress) {
                    if(Mathf.Abs(delta) > m_markingHiddenSettings.m_swipeDeadzone)
                    {
                        hasDragged |= m_inputPosition != lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress;
                        if (hasDragged)
                        {
                            state = State.Scrolling;
                            m_hasTouchedCards = true;
                        }
                        
                        scrollSpeed = delta * m_markingHiddenSettings.m_scrollAcceleration;
                        scrollSpeed /= 2;

                        if (Mathf.Abs(scrollSpeed) < MinimumScrollSpeed) {
                            if (delta > 0) {
                                scrollSpeed = MinimumScrollSpeed;
                            }
                            else if (delta < 0) {
                                scrollSpeed = -MinimumScrollSpeed;
                            }

                        }
                        else if (scrollSpeed > m_markingHiddenSettings.m_maximumSwipeSpeed) {
                            scrollSpeed = m_markingHiddenSettings.m_maximumSwipeSpeed;
                        }
                        else if (scrollSpeed < -m_markingHiddenSettings.m_maximumSwipeSpeed) {
                            scrollSpeed = -m_markingHiddenSettings.m_maximumSwipeSpeed;
                        }
                    }
                    else if (Mathf.Abs(delta) > 0.1f)
                    {
                        hasDragged |= m_inputPosition != lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress;
                        if (hasDragged)
                        {
                            state = State.Scrolling;
                            m_hasTouchedCards = true;
                        }

                        scrollSpeed = m_markingHiddenSettings.m_maximumControllerScrollSpeed * delta;

                        if (Mathf.Abs(delta) > 0.9f) {
                            if (delta > 0) {
                                scrollSpeed = m_markingHiddenSettings.m_maximumControllerScrollSpeed;
                            }
                            else if (delta < 0) {
                                scrollSpeed = -m_markingHiddenSettings.m_maximumControllerScrollSpeed;
                            }
                        }
                    }

                }
            }
        }

        // A release without dragging counts as a tap; a 2D ray from the screen point finds the
        // card collider that was hit.
        if (!hasDragged && m_inputPressUp) {
            Ray ray = Camera.main.ScreenPointToRay(m_inputPosition);
            RaycastHit2D hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity);
            if (hit.transform != null) {
                GameObject clicked = hit.transform.gameObject;

                if (clicked == topCardCollider.gameObject) {
                    HandleCardSelection(0);
                } else {
                    for (int i = 0; i < VisibleCardCount; i++) {
                        if (clicked != cardColliders[i].gameObject) continue;

                        int cardIndex = selectedCardIndex + SelectedCardIndexOffset - i;
                        HandleCardSelection(cardIndex);
                        break;
                    }
                }
            }
        }
        // The validate button is consumed and selects the centred card.
        if (!hasDragged && m_validateButtonPressed)
        {
            m_validateButtonPressed = false;
            HandleCardSelection(selectedCardIndex);
        }

        // Consumed after the selection checks above so they still see the release. Zeroing the
        // speed while Scrolling makes the next frame snap.
        if (m_inputPressUp) {
            m_inputPressUp = false;
            m_inputPress = false;
            scrollSpeed = 0;
        }

        // The swipe hint appears only after the player has stayed untouched in Stable for the
        // configured wait, and it is removed once they interact.
        if (!m_hasTouchedCards && state == State.Stable && swipeT >= m_markingHiddenSettings.m_swipeInteractionWaitToDisplay && !m_swipeInteraction.isActive)
        {
            m_swipeInteraction.Activate(InteractionType.SwipedRight);
        }
        else if(m_hasTouchedCards)
        {
            m_swipeInteraction.Deactivate();
        }
        else
        {
            swipeT += Time.deltaTime;
        }

        if (m_controllerDeviceInput)
        {
            // Once t reaches 0.25 s in Stable, the press prompt is activated and the rest of this
            // frame is skipped.
            if(state == State.Stable && !m_cardInteraction.isActive)
            {
                hasDragged = false;
                t += Time.deltaTime;
                if (m_controllerDeviceInput && t >= 0.25f)
                {
                    t = 0.0f;
                    m_cardInteraction.Activate(InteractionType.Pressed);
                    return;
                }else if (t >= m_markingHiddenSettings.m_interactionWaitToDisplay)
                {
                    t = 0f;
                    m_cardInteraction.Activate(InteractionType.Pressed);
                    return;
                }
            }
            else if(state != State.Stable && m_cardInteraction.isActive)
            {
                m_cardInteraction.Deactivate();
            }
            else
            {
                t = 0.0f;
            }
        }

        // Puts the frozen advance animation back after the entry or mark animation has replaced
        // it.
        if (!isPlayingAdvanceAnim) {
            PlayAdvanceAnim();
        }

        if (state != State.Scrolling) return;
        // for the rest of this function we know we're scroling the cards

        deckPosition += scrollSpeed * Time.deltaTime;
        // At either end the position is clamped, and only speed pointing back into the deck is
        // kept.
        if (deckPosition <= 0f) {
            deckPosition = 0;
            scrollSpeed = Mathf.Max(0, scrollSpeed);
        } else if (deckPosition >= cards.Count - 1) {
            deckPosition = cards.Count - 1;
            scrollSpeed = Mathf.Min(0, scrollSpeed);
        }

        track.TrackTime = trackTime;

        // Updating with zero delta applies the new track time and fires UpdateComplete, which
        // calls UpdateCards.
        skeletonAnim.Update(0f);
    }


    /// <summary>
    /// Locks input at once through isPlaying; the component disables itself only when the exit
    /// animation completes.
    /// </summary>
    public void CloseDeck() {
        m_quitButtonPressed = false;
        m_cardInteraction.Deactivate();

        isPlaying = false;

        exitT = 0f;

        suspicionSystem.StopTiming();

        animState.SetAnimation(0, m_markingHiddenSettings.exitAnim , false).Complete += OnExitComplete;
    }

    /// <summary>
    /// Reacts to the first event of the mark entry, then detaches, so the coroutine starts only
    /// once per mark.
    /// </summary>
    void OnMarkingEvent(TrackEntry trackEntry, Event e) {
        trackEntry.Event -= OnMarkingEvent;
        StartCoroutine(DelayCardMarkEvent());
    }

    /// <summary>
    /// Returns to Stable, then either closes the deck or restores the frozen advance animation so
    /// browsing can go on.
    /// </summary>
    void OnMarkingComplete(TrackEntry trackEntry) {
        trackEntry.Complete -= OnMarkingComplete;

        skeletonAnim.UpdateComplete -= UpdateCardsMarked;

        state = State.Stable;

        m_hasTouchedCards = true;
        if (m_markingHiddenSettings.onlyMarkOne)
        {
            CloseDeck();
        }
        else
        {
           PlayAdvanceAnim();
        }
    }

    /// <summary>
    /// Time scale 0 stops the animation from advancing by itself; its time is set only through
    /// trackTime.
    /// </summary>
    void PlayAdvanceAnim() {
        track = animState.SetAnimation(0, m_markingHiddenSettings.advanceAnim, true);
        track.TimeScale = 0;
    }

    /// <summary>
    /// Switching to AutoScrolling first makes any running snap loop see a valid state, then that
    /// snap's coroutine and tween are replaced.
    /// </summary>
    void AutoScrollToCard(int cardIndex, float scrollDuration) {
        state = State.AutoScrolling;

        if (autoScrollToCardCoroutine != null) {
            StopCoroutine(autoScrollToCardCoroutine);
            scrollTween?.Kill();
            scrollTween = null;
        }

        autoScrollToCardCoroutine = AutoScrollToCardCoroutine(cardIndex, scrollDuration);
        StartCoroutine(autoScrollToCardCoroutine);
    }

    /// <summary>
    /// Tweens deckPosition to the card over the given time, scrubbing the skeleton each frame. It
    /// stops early if the state changes, for example when a new drag sets Scrolling.
    /// </summary>
    IEnumerator AutoScrollToCardCoroutine(int cardIndex, float duration) {
        if (!isPlayingAdvanceAnim) {
            PlayAdvanceAnim();
        }

        float targetDeckPosition = cardIndex;
        scrollTween = DOTween.To(() => deckPosition, value => deckPosition = value, targetDeckPosition, duration);

        float lastDeckPosition = deckPosition;
        while (state == State.AutoScrolling && scrollTween.IsActive()) {
            // Speed is taken from the tween's movement each frame, so a drag that interrupts the
            // snap starts from a matching speed.
            scrollSpeed = (deckPosition - lastDeckPosition) / Time.deltaTime;
            lastDeckPosition = deckPosition;

            track.TrackTime = trackTime;

            skeletonAnim.Update(0f);

            yield return null;
        }

        scrollTween.Kill();

        // if this script was interrupted by something or the player started scrolling, don't snap the cards
        if (state == State.AutoScrolling) {
            deckPosition = targetDeckPosition;
            scrollSpeed = 0;
            state = State.Stable;
            hasDragged = false;
        }

        track.TrackTime = trackTime;

        skeletonAnim.Update(0f);

        // Clearing the handle tells AutoScrollToCard that no snap is running.
        autoScrollToCardCoroutine = null;
    }

    /// <summary>
    /// Each pass waits for the next bend event on the animation state and marks whichever card is
    /// selected at that moment, then waits again.
    /// </summary>
    IEnumerator DelayCardMarkEvent() {
        while (true) {
            yield return new WaitForSpineEvent(animState, m_markingHiddenSettings.bendEvent, true);

            cards[selectedCardIndex, false].Mark();

        }
    }

    #endregion

}
