/*
 * Runs an interactive card lesson in three stages that follow each other through
 * animation-complete callbacks and coroutines. First, a hand skeleton scrolls through a row of
 * low-value cards: a tween moves a fractional deck position, and each skeleton update redraws the
 * visible cards from it. Then a second skeleton lays out four same-suit face cards and raises them
 * one by one. Last comes a test where the player picks the highest of four hearts with a gamepad
 * or a pointer, and feedback branches on the answer. Every pause waits on a named phase from the
 * phase controller, and ExitTechnique ends the run.
 */
using UnityEngine;
using Fentafen.Audio;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using Spine.Unity.AttachmentTools;
using DG.Tweening;

/// <summary>
/// Rappel technique n°3
/// </summary>
public class ChooseValueAct : Technique
{
    public override string TechniqueName => "Choose Value";

    /// <summary>
    /// Each coroutine step that waits on the lesson flow yields CompletedPhase with a phase name,
    /// such as "start", "low-cards" or "begin-test", and only resumes once that phase is done.
    /// </summary>
    [SerializeField]
    private TechniquePhaseController techPhaseController;

    /// <summary>
    /// The inspector button attribute sits on this field but calls DebugRun. TestSequence polls the
    /// flag's value and holds the test until it reads false.
    /// </summary>
    [InspectorButton(nameof(DebugRun))]
    [SerializeField]
    private BoolRef m_dialogueVisible = null;

    /// <summary>
    /// Must equal the length of m_slotNames and m_attachmentNames, since UpdateCards indexes both
    /// arrays with 0..VISIBLE_CARD_COUNT-1.
    /// </summary>
    private const int VISIBLE_CARD_COUNT = 6;
    /// <summary>
    /// The slot at visible index i shows card m_selectedCardIndex + 3 - i, so the selected card
    /// sits three slots from the first one.
    /// </summary>
    private const int SelectedCardIndexOffset = 3;
    private const string TopCardSlotName = "TopCard";
    private const string TopCardAttachmentName = "TopCard";

    [Header("Skeleton")]
    [SerializeField] private SkeletonAnimation m_handSkeleton   = null;
    /// <summary>
    /// Shows the four face cards in the explanation and the test. Card i of the laid-out list sits
    /// in slot i, and the last card sits in TopCard.
    /// </summary>
    [SerializeField] private SkeletonAnimation m_highValuesSkeleton   = null;

    [Header("Skins")]
    [SerializeField] [SpineSkin(dataField = "m_handSkeleton")] private string[] m_packSkins   = null;
    [SerializeField] [SpineSkin(dataField = "m_highValuesSkeleton")] private string m_initSkin     = null;

    [Header("Animations")]
    [SerializeField] [SpineAnimation(dataField = "m_handSkeleton")] private string m_entryAnim = null;
    [SerializeField] [SpineAnimation(dataField = "m_handSkeleton")] private string m_exitAnim  = null;
    /// <summary>
    /// Played looping at time scale zero. Its time is set by hand from the fractional deck
    /// position, so one loop shows the move from one card to the next.
    /// </summary>
    [SerializeField] [SpineAnimation(dataField = "m_handSkeleton")] private string m_advanceAnim   = null;
    [Space]
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardAnim   = null;
    [Space]
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4EntryAnim = null;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4ExitAnim  = null;
    [Space]
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardUpperCard_01;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardUpperCard_02;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardUpperCard_03;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardUpperCard_04;
    [Space]
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardLowerCard_01;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardLowerCard_02;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardLowerCard_03;
    [SerializeField] [SpineAnimation(dataField = "m_highValuesSkeleton")] private string m_4CardLowerCard_04;

    [Header("Sound Effects")]
    [SerializeField] private SoundEffect m_raiseCardSfx = null;

    [Header("Settings")]
    [SerializeField] [Range(0,50)] private float m_scrollSpeed  = 0f;

    [Header("Interactions")]
    [SerializeField] private Interaction[] m_interaction = null;

    [Header("Controller Specific")]
    [SerializeField] private Interaction[] m_selectionArrow = null;

    [Header("Debug")]
    [SerializeField] private CardsVar m_testDeck = null;

    /// <summary>
    /// The entry most recently started on either skeleton. m_trackTime and m_isPlayingAdvanceAnim
    /// both read it.
    /// </summary>
    private TrackEntry  m_track = null;
    /// <summary>
    /// Parallel to m_attachmentNames: entry i of each names the slot and attachment for visible
    /// card i.
    /// </summary>
    private readonly string[] m_slotNames =
        new string[] { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5" };
    private readonly string[] m_attachmentNames =
        new string[] { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5" };
    /// <summary>
    /// The running scroll coroutine, or null. AutoScrollToCard uses it to stop a scroll that is
    /// already in progress before it starts a new one.
    /// </summary>
    private IEnumerator m_autoScrollToCardCoroutine = null;
    private Tween       m_scrollTween               = null;

    private Spine.AnimationState  m_handAnimState     => m_handSkeleton.AnimationState;
    private Spine.AnimationState  m_cardAnimState      => m_highValuesSkeleton.AnimationState;

    /// <summary>
    /// The scrolling row is rebuilt by SetupLowValueCards. GetSelectionCards and
    /// OrderExplanationCards reuse it as a fresh full deck to search in.
    /// </summary>
    private Cards       m_cards                     = new Cards();
    private Cards       m_explanationCards          = null;
    private Cards       m_cardSelectionCards        = null;

    /// <summary>
    /// Reset to None in Run. Only GetSelectionCards sets it, and it stays None if no heart face
    /// card was found.
    /// </summary>
    private CardValue   m_selectionHighestValue     = CardValue.None;

    private Skin        m_playerSkin                = null;
    private Skin        m_playerSecondSkin          = null;

    /// <summary>
    /// True only while m_track is the advance animation, so the scroll does not restart that loop
    /// when it is already playing.
    /// </summary>
    private bool        m_isPlayingAdvanceAnim      => m_track?.Animation != null && m_track.Animation.Name == m_advanceAnim;
    private int         m_handCardCount             = 0;
    /// <summary>
    /// Fractional position in the row. The integer part is the selected card and the fraction is
    /// progress toward the next card.
    /// </summary>
    private float       m_deckPosition              = 0;
    private int         m_selectedCardIndex         => Mathf.FloorToInt(m_deckPosition);
    /// <summary>
    /// Maps the fraction onto one loop of the advance animation. For example, a position of 2.25
    /// with a 0.8 s loop gives 0.2 s. This needs m_track to be non-null.
    /// </summary>
    private float       m_trackTime                 => (m_deckPosition - Mathf.Floor(m_deckPosition)) * m_track.Animation.Duration;

    private GameplayInputActions    m_inputActions          = null;
    /// <summary>
    /// Last left-joystick value. TestSequence treats |x| above 0.15 as a push to the left or right.
    /// </summary>
    private Vector2                 m_inputPosition         = Vector2.zero;
    private bool                    m_validationButtonPress = false;
    private bool                    m_controllerInputDevice = false;
    private bool                    m_dpadNorthButtonPress  = false;
    private bool                    m_dpadSouthButtonPress  = false;
    private bool                    m_dpadWestButtonPress   = false;
    private bool                    m_dpadEastButtonPress   = false;

    /// <summary>
    /// These handlers turn input callbacks into flags and a stored vector, which TestSequence then
    /// polls once per frame.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx) { m_inputPosition = ctx.ReadValue<Vector2>(); }
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx) { m_validationButtonPress = true; }
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx) { m_validationButtonPress = false; }
    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) { m_dpadNorthButtonPress = true; }
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) { m_dpadSouthButtonPress = true; }
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) { m_dpadWestButtonPress = true; }
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) { m_dpadEastButtonPress = true; }
    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) { m_dpadNorthButtonPress = false; }
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) { m_dpadSouthButtonPress = false; }
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) { m_dpadWestButtonPress = false; }
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) { m_dpadEastButtonPress = false; }
    /// <summary>
    /// Awake runs before the first OnEnable, so the cached action set exists by the time _OnEnable
    /// subscribes to it.
    /// </summary>
    private void Awake() { m_inputActions  = InputManager.Instance.GameplayInputActions; }

    protected override void _OnEnable ()
    {
        base._OnEnable();

        // Controls activation
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        // Both maps are registered whatever the scheme, but the handlers below are only attached
        // when the scheme is a gamepad.
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // The scheme is read once per enable, and _OnDisable tests the same flag. This keeps
        // subscribe and unsubscribe paired even if the scheme changes in between.
        if (m_controllerInputDevice) {
            m_inputActions.Pointer.ControllerLeftJoystick.performed += this.OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started          += this.OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled         += this.OnValidateBindingCanceled;

            // Performed sets a direction flag and canceled clears it, so each flag reflects
            // whether the button is still held.
            m_inputActions.DPad.Up.performed    += this.OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed  += this.OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed  += this.OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += this.OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled     += this.OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled   += this.OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled   += this.OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled  += this.OnDpadEastBindingCanceled;
        }
    }

    protected override void _OnDisable()
    {
        base._OnDisable();
        // Mirrors _OnEnable: it unregisters both maps and detaches handlers under the same gamepad
        // condition.
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice) {
            m_inputActions.Pointer.ControllerLeftJoystick.performed -= this.OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started          -= this.OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled         -= this.OnValidateBindingCanceled;

            m_inputActions.DPad.Up.performed    -= this.OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed  -= this.OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed  -= this.OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= this.OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled     -= this.OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled   -= this.OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled   -= this.OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled  -= this.OnDpadEastBindingCanceled;
        }
    }

    ////////////////
    // public method
    ////////////////

    /// <summary>
    /// Inspector only. launches technique with default parameters.
    /// </summary>
    public void DebugRun()
    {
        // Passing false for both arguments runs every stage: the low-card scroll, the highlighted
        // explanation, then the test.
        Run(false, false);
    }

    /// <summary>
    /// launches technique.
    /// </summary>
    /// <param name="skipExplanation">If explanation should be skipped.</param>
    /// <param name="recapOrdering">If explanation highlights should be whether skipped or not.</param>
    public void Run(bool skipExplanation, bool recapOrdering)
    {
        // Enabling triggers _OnEnable, which registers input before any coroutine starts.
        // StopAllCoroutines drops any sequence left over from an earlier Run.
        enabled = true;
        StopAllCoroutines();

        m_deckPosition = 0;
        // The explanation and test layouts both use four cards. This count drives SetUpCards,
        // SetUpSelectionCards and the gamepad wrap-around.
        m_handCardCount = 4;
        m_selectionHighestValue         = CardValue.None;

        for (int i = 0; i < m_selectionArrow.Length; i++)
            m_selectionArrow[i].Deactivate();

        for (int i = 0; i < m_interaction.Length; i++)
            m_interaction[i].Deactivate();

        // Starting the entry at time scale zero holds the face-card skeleton on its first frame
        // until HighExplanationRoutine or TestSequence sets the scale back to 1.
        m_cardAnimState.SetAnimation(0, m_4EntryAnim, false);
        m_cardAnimState.TimeScale = 0.0f;

        m_handSkeleton.Initialize(false);
        // The player skins are kept so that each redraw can add them back after clearing the
        // display skin.
        m_playerSkin            = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handSkeleton.Skeleton);
        m_playerSecondSkin      = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_highValuesSkeleton.Skeleton);
        //Create new skin to empty the display skin
        m_highValuesSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // UpdateCards, SetUpCards and SetUpSelectionCards call Clear on these per-component skins,
        // so refilling them leaves the skins looked up from skeleton data untouched.
        m_handSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));

        // Removing before adding keeps a single subscription when Run is called more than once.
        m_handSkeleton.UpdateComplete -= this.UpdateCards;
        m_handSkeleton.UpdateComplete += this.UpdateCards;

        // With skipExplanation set, the low-card scroll is skipped entirely. recapOrdering then
        // chooses between the explanation without highlights and going straight to the test.
        if (skipExplanation)
            StartCoroutine(recapOrdering ? HighExplanationRoutine(true) : TestSequence());
        else
        {
            SetupLowValueCards();

            // The entry's Complete event starts the scroll. Update(0) applies the first frame at
            // once, and because UpdateCards is subscribed, the cards are drawn before the next
            // frame.
            m_handAnimState.SetAnimation(0, m_entryAnim, false).Complete += this.OnEnterComplete;
            m_handSkeleton.Update(0);
        }
    }

    /// <summary>
    /// places the high and low value cards in the right place after mixing them all.
    /// </summary>
    private void SetupLowValueCards()
    {
        // Builds the scrolling row. It holds at most one card of each value from Two to Ten, taken
        // in the order first found in allCards.
        Cards allCards = new Cards();
        allCards.FreshDeck(true);

        // A new instance replaces any cards left from the previous run.
        m_cards = new Cards();

        //This ensures all low cards are sorted.
        //Ok because it will be at most 10 unordered cards in explanation section.
        List<CardValue> values = new List<CardValue>() {
            CardValue.Two,
            CardValue.Three,
            CardValue.Four,
            CardValue.Five,
            CardValue.Six,
            CardValue.Seven,
            CardValue.Eight,
            CardValue.Nine,
            CardValue.Ten
        };
        
        // Each pass adds the first card whose value is still wanted and removes that value. After
        // nine passes the list is empty, so any later pass adds nothing.
        for (int i = 0; i < 10; i++)
        {
            for (int j = 0; j < allCards.Count; j++)
            {
                if ( values.Contains(allCards[j].value) )
                {
                    values.Remove(allCards[j].value);
                    m_cards.Add(allCards.Take(j));
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs after every hand-skeleton update while subscribed. It rebuilds the display skin and
    /// assigns card regions around m_selectedCardIndex.
    /// </summary>
    private void UpdateCards(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_handSkeleton.Skeleton;

        // Clearing and re-adding the player skin each time stops card and pack attachments from
        // piling up between updates.
        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSkin);

        string targetSkin;

        // Marks the end of the row: Count 20 gives 16, and from there on the last pack skin is
        // used.
        int lastSkinnedIndex = m_cards.Count - 1 - SelectedCardIndexOffset;
        int cardSkinIndex    = m_selectedCardIndex;

        // Below index 4 the first pack skin is used.
        if (cardSkinIndex < 4)
            targetSkin = m_packSkins[0];
        else if (cardSkinIndex >= lastSkinnedIndex)
            targetSkin = m_packSkins[m_packSkins.Length - 1];
        else
        {
            // The InverseLerp fraction is scaled across the middle pack skins.
            int skinIndex = Mathf.RoundToInt((m_packSkins.Length - 3) * Mathf.InverseLerp(4f, lastSkinnedIndex, cardSkinIndex));
            // Example: with 5 pack skins, Count 20 and index 10, InverseLerp(4,16,10) is 0.5, and
            // 2 × 0.5 rounds to 1. The +1 then selects entry 2. The results stay between the first
            // and last entries.
            targetSkin    = m_packSkins[skinIndex + 1];
        }

        // The attachments are added first. The slots are then reset to setup pose, and the current
        // animation is applied so its attachment keys win before card regions are set below.
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(targetSkin));
        m_handSkeleton.Skeleton.SetSlotsToSetupPose();
        m_handAnimState.Apply(skeleton);

        for (int i = 0; i < VISIBLE_CARD_COUNT; i++)
        {
            // Example: at index 0, slots 0 to 3 show cards 3, 2, 1, 0, and slots 4 and 5 fall
            // below zero and are emptied.
            int cardIndex = m_selectedCardIndex + SelectedCardIndexOffset - i;

            // Out-of-range slots get a null attachment, so no card from an earlier position stays
            // visible at either end of the row.
            if (cardIndex >= 0 && cardIndex < m_cards.Count)
                skeleton.Skin.GetAttachment(m_slotNames[i], m_attachmentNames[i], skeleton).SetRegion(CardAtlasRegions.instance[m_cards[cardIndex]]);
            else
                skeleton.FindSlot(m_slotNames[i]).Attachment = null;
        }

        // Once the selection has moved three or more cards in, the top slot shows the first card
        // of the row.
        if (m_selectedCardIndex - SelectedCardIndexOffset >= 0)
            skeleton.Skin.GetAttachment(TopCardSlotName, TopCardAttachmentName, skeleton).SetRegion(CardAtlasRegions.instance[m_cards[0]]);
        else
            skeleton.FindSlot(TopCardSlotName).Attachment = null;
    }

    /// <summary>
    /// The handler detaches itself so it fires only once, then scrolls to Count - 3, where the last
    /// card reaches the selected slot's offset.
    /// </summary>
    private void OnEnterComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= this.OnEnterComplete;

        AutoScrollToCard(m_cards.Count - SelectedCardIndexOffset, m_scrollSpeed);
    }

    private void PlayAdvanceAnim()
    {
        // Time scale zero freezes the loop. The scroll coroutine drives TrackTime directly from
        // the deck position instead.
        m_track = m_handAnimState.SetAnimation(0, m_advanceAnim, true);
        m_track.TimeScale = 0f;
    }

    private void AutoScrollToCard(int cardIndex, float scrollDuration)
    {
        // Stopping the coroutine alone would leave its tween still writing m_deckPosition, so the
        // tween is killed too.
        if (m_autoScrollToCardCoroutine != null)
        {
            StopCoroutine(m_autoScrollToCardCoroutine);
            m_scrollTween?.Kill();
            m_scrollTween = null;
        }

        m_autoScrollToCardCoroutine = AutoScrollToCardCoroutine(cardIndex, scrollDuration);
        StartCoroutine(m_autoScrollToCardCoroutine);
    }

    private IEnumerator AutoScrollToCardCoroutine(int cardIndex, float duration)
    {
        // The scroll only begins once the "start" phase completes.
        yield return techPhaseController.CompletedPhase("start");

        if (!m_isPlayingAdvanceAnim)
            PlayAdvanceAnim();

        float targetDeckPosition = cardIndex;

        // The tween interpolates m_deckPosition toward the target over the given duration through
        // the getter and setter lambdas.
        m_scrollTween = DOTween.To(() => m_deckPosition, value => m_deckPosition = value, targetDeckPosition, duration);
        while (m_scrollTween.IsActive())
        {
            // Each frame, the track time is synced to the position and Update(0) is forced. This
            // raises UpdateComplete, so UpdateCards redraws the row.
            m_track.TrackTime = this.m_trackTime;
            m_handSkeleton.Update(0);
            yield return null;
        }

        // After the tween, the position snaps exactly to the target and one final redraw is done,
        // so the row ends on a whole card.
        m_scrollTween.Kill();

        m_deckPosition = targetDeckPosition;
        m_track.TrackTime = this.m_trackTime;
        m_handSkeleton.Update(0);

        // Clearing the reference marks that no scroll is running before the coroutine goes on to
        // wait on the next phase.
        m_autoScrollToCardCoroutine = null;
        yield return techPhaseController.CompletedPhase("low-cards");

        // The row closes only after the "low-cards" phase completes.
        CloseDeck();
    }

    private void CloseDeck()
    {
        // OnExitComplete runs when the exit animation finishes and moves on to the face-card
        // stage.
        m_handAnimState.SetAnimation(0, m_exitAnim, false).Complete += this.OnExitComplete;
    }

    private void OnExitComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= this.OnExitComplete;
        // Unsubscribing stops UpdateCards from rebuilding the hand skin once the row is closed.
        m_handSkeleton.UpdateComplete -= this.UpdateCards;

        SecondPartSetup();
    }

    /// <summary>
    /// Triggers explanation of the high value cards ordering.
    /// </summary>
    private void SecondPartSetup()
    {
        // Runs with highlights on. Run uses the skipping variant only when recapOrdering is set.
        StartCoroutine(HighExplanationRoutine());
    }

    /// <summary>
    /// Places cards in their skelleton layout.
    /// </summary>
    private void SetUpCards()
    {
        // Fills the face-card skeleton's skin with the four explanation cards after resetting it
        // to the player and init skins.
        Skeleton skeleton = m_highValuesSkeleton.Skeleton;

        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSecondSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_initSkin));
        skeleton.SetSlotsToSetupPose();

        // With four cards, indices 0 to 2 go to card slots 0 to 2 and index 3 goes to TopCard. So
        // Jack, Queen and King fill the slots and the Ace is on top.
        for (int i = 0; i < m_handCardCount; i++)
        {
            if (i == m_handCardCount - 1)
                skeleton.Skin.GetAttachment(TopCardSlotName, TopCardAttachmentName, skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]]);
            else
                skeleton.Skin.GetAttachment(m_slotNames[i], m_attachmentNames[i], skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]]);
        }
    }

    private void SetUpSelectionCards()
    {
        // Same layout as SetUpCards, but it uses the test cards, so card index j matches the raise
        // animation numbered j+1.
        Skeleton skeleton = m_highValuesSkeleton.Skeleton;

        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSecondSkin);
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_initSkin));
        skeleton.SetSlotsToSetupPose();

        for (int i = 0; i < m_handCardCount; i++)
        {
            if (i == m_handCardCount - 1)
                skeleton.Skin.GetAttachment(TopCardSlotName, TopCardAttachmentName, skeleton).SetRegion(CardAtlasRegions.instance[m_cardSelectionCards[i]]);
            else
                skeleton.Skin.GetAttachment(m_slotNames[i], m_attachmentNames[i], skeleton).SetRegion(CardAtlasRegions.instance[m_cardSelectionCards[i]]);
        }
    }

    /// <summary>
    /// Get the cards from the answers to the test, and which one has the highest value.
    /// </summary>
    private void GetSelectionCards()
    {
        // Picks the first four heart Aces, Kings, Queens or Jacks in m_cards, in the order they
        // appear, and stores which of them ranks highest.
        m_cards.FreshDeck(true);

        m_cardSelectionCards = new Cards();
        for (int i = 0; i < m_cards.Count; i++)
        {
            // Once four cards are collected the scan stops. Non-heart and non-face cards are
            // skipped.
            if (m_cardSelectionCards.Count < 4)
            {
                if (m_cards[i].suit == Suit.Hearts)
                {
                    if (m_cards[i].value == CardValue.Ace || m_cards[i].value == CardValue.King
                        || m_cards[i].value == CardValue.Queen || m_cards[i].value == CardValue.Jack)
                    {
                        m_cardSelectionCards.Add(m_cards[i]);
                    }
                    else
                        continue;
                }
                else
                    continue;
            }
            else
                break;
        }

        //For the test, get the answer here based on the order.
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            // The loops run from Jack to Ace and each later match overwrites the earlier one. With
            // Jack, Queen and King present, the result goes Jack, then Queen, then King, ending on
            // King.
            if (m_cardSelectionCards[i].value == CardValue.Jack)
            {
                m_selectionHighestValue = CardValue.Jack;
                break;
            }
        }
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            if (m_cardSelectionCards[i].value == CardValue.Queen)
            {
                m_selectionHighestValue = CardValue.Queen;
                break;
            }
        }
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            if (m_cardSelectionCards[i].value == CardValue.King)
            {
                m_selectionHighestValue = CardValue.King;
                break;
            }
        }
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            if (m_cardSelectionCards[i].value == CardValue.Ace)
            {
                m_selectionHighestValue = CardValue.Ace;
                break;
            }
        }
    }

    /// <summary>
    /// Sorts the high value cards in the right order for the explicaitons.
    /// </summary>
    private void OrderExplanationCards()
    {
        // Takes the suit of the first face card found in m_cards, keeps the first Ace, King, Queen
        // and Jack of that suit, and stores them in Jack, Queen, King, Ace order.
        Card ace            = null;
        Card king           = null;
        Card queen          = null;
        Card jack           = null;
        Suit selectionSuit  = Suit.None;

        m_cards.FreshDeck(true);

        for (int i = 0; i < m_cards.Count; i++)
        {
            // The suit is fixed only once, by the first card matching any of the four face values.
            if ((m_cards[i].value & (CardValue.Ace | CardValue.Jack | CardValue.Queen | CardValue.King)) != 0 && selectionSuit == Suit.None)
            {
                selectionSuit = m_cards[i].suit;
            }

            // The null checks keep the first card found for each value when there are duplicates.
            if (m_cards[i].value == CardValue.Ace && m_cards[i].suit == selectionSuit && ace == null)
                ace = m_cards[i];
            else if (m_cards[i].value == CardValue.King && m_cards[i].suit == selectionSuit && king == null)
                king = m_cards[i];
            else if (m_cards[i].value == CardValue.Queen && m_cards[i].suit == selectionSuit && queen == null)
                queen = m_cards[i];
            else if (m_cards[i].value == CardValue.Jack && m_cards[i].suit == selectionSuit && jack == null)
                jack = m_cards[i];
        }

        m_explanationCards = new Cards();
        // This order matches the highlight sequence below, where raise 01 is followed by the
        // "highlight-jack" phase, and so on up to the Ace.
        m_explanationCards.Add(jack);
        m_explanationCards.Add(queen);
        m_explanationCards.Add(king);
        m_explanationCards.Add(ace);
    }

    /// <summary>
    /// Explains the High value cards with highlights per values.
    /// </summary>
    /// <param name="skipHighlights">If highlights should be logged or not.</param>
    /// <returns></returns>
    private IEnumerator HighExplanationRoutine(bool skipHighlights = false)
    {
        // The cards are ordered and drawn before the entry animation, so the layout is set when
        // the skeleton appears.
        OrderExplanationCards();
        SetUpCards();

        // Time scale returns to 1 here, undoing the freeze from Run.
        m_track = m_cardAnimState.SetAnimation(0, m_4EntryAnim, false);
        m_cardAnimState.TimeScale = 1.0f;

        yield return new WaitForSpineAnimationComplete(m_track);

        yield return techPhaseController.CompletedPhase("begin-highlight");
        // Each card is raised and the routine waits for its phase, then lowers the card, going
        // from Jack to Ace. skipHighlights goes straight to the exit animation.
        if (!skipHighlights)
        {
            m_raiseCardSfx.Ref()?.Play();
            m_track = m_cardAnimState.SetAnimation(0, m_4CardUpperCard_01, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            yield return techPhaseController.CompletedPhase("highlight-jack");
            m_track = m_cardAnimState.SetAnimation(0, m_4CardLowerCard_01, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            m_raiseCardSfx.Ref()?.Play();
            m_track = m_cardAnimState.SetAnimation(0, m_4CardUpperCard_02, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            yield return techPhaseController.CompletedPhase("highlight-queen");
            m_track = m_cardAnimState.SetAnimation(0, m_4CardLowerCard_02, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            m_raiseCardSfx.Ref()?.Play();
            m_track = m_cardAnimState.SetAnimation(0, m_4CardUpperCard_03, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            yield return techPhaseController.CompletedPhase("highlight-king");
            m_track = m_cardAnimState.SetAnimation(0, m_4CardLowerCard_03, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            m_raiseCardSfx.Ref()?.Play();
            m_track = m_cardAnimState.SetAnimation(0, m_4CardUpperCard_04, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            yield return techPhaseController.CompletedPhase("highlight-ace");
            m_track = m_cardAnimState.SetAnimation(0, m_4CardLowerCard_04, false);
            yield return new WaitForSpineAnimationComplete(m_track);

            yield return techPhaseController.CompletedPhase("end-highlight");
        }
        // The exit animation plays in both cases before the "end-explain" phase.
        m_track = m_cardAnimState.SetAnimation(0, m_4ExitAnim, false);

        yield return new WaitForSpineAnimationComplete(m_track);

        yield return techPhaseController.CompletedPhase("end-explain");
        // The test runs as its own coroutine. Run's StopAllCoroutines or ExitTechnique stops it
        // along with the rest.
        StartCoroutine(TestSequence());
    }

    /// <summary>
    /// New sprint 4. This is the test sequence. plays animations needed
    /// and handles click interactions.
    /// </summary>
    /// <returns></returns>
    private IEnumerator TestSequence()
    {
        // The selection cards and the correct answer are prepared before the layout, which reads
        // m_cardSelectionCards.
        GetSelectionCards();
        SetUpSelectionCards();
        TrackEntry tmpTrack;

        // Time scale is set to 1 here too, because this path can be reached straight from Run
        // while the skeleton is still frozen.
        tmpTrack = m_cardAnimState.SetAnimation(0, m_4EntryAnim, false);
        m_cardAnimState.TimeScale = 1.0f;

        yield return new WaitForSpineAnimationComplete(tmpTrack);

        yield return techPhaseController.CompletedPhase("begin-test");

        int     chosenCardIndex = 0;
        bool    correct         = false;

        //Decativate interactions from previous technique in pipe.
        for (int i = 0; i < m_interaction.Length; i++)
            m_interaction[i].Deactivate();

        // Both input sets start off so that neither one reacts before the matching branch below
        // turns it on.
        for (int i = 0; i < m_selectionArrow.Length; i++)
            m_selectionArrow[i].Deactivate();

        //Wait for dialogue, done just in case the dialogue is
        //still active during the test.
        while (true)
        {
            // Input stays blocked while the dialogue flag is true, with a check once per frame.
            if (!m_dialogueVisible.value)
                break;
            yield return null;
        }

        // The gamepad flag set in _OnEnable decides whether the test uses arrow navigation or
        // pointer interactions.
        if (m_controllerInputDevice) {

            for (int i = 0; i < m_selectionArrow.Length; i++)
            {
                if (i == chosenCardIndex)
                    m_selectionArrow[i].Activate(InteractionType.Pressed);
                else
                    m_selectionArrow[i].Deactivate();
            }

            // hasChoosed latches after one move. It resets only once the stick is back inside the
            // ±0.15 band and both D-pad sides are released, so holding a direction moves one card.
            bool hasChoosed = false;
            while (true)
            {
                // The stick or the D-pad east flag moves right. A west check follows only when
                // east is not active.
                if (m_inputPosition.x > 0.15f || m_dpadEastButtonPress)
                {
                    if (!hasChoosed)
                    {
                        hasChoosed = true;
                        // With four hand cards: from 2, the next index 3 is the last hand card, so
                        // it jumps to the last arrow. From the last position it wraps to 0.
                        if (chosenCardIndex + 1 >= m_handCardCount)
                            chosenCardIndex = 0;
                        else if (chosenCardIndex + 1 == m_handCardCount - 1)
                            chosenCardIndex = m_selectionArrow.Length - 1;
                        else
                            chosenCardIndex++;

                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            else
                                m_selectionArrow[i].Deactivate();
                        }
                    }
                }
                else if (m_inputPosition.x < -0.15f || m_dpadWestButtonPress)
                {
                    if (!hasChoosed)
                    {
                        hasChoosed = true;
                        // From 0 it wraps to the last arrow. From the last arrow it goes to
                        // m_handCardCount - 2, which is the mirror of the rightward jump.
                        if (chosenCardIndex - 1 < 0)
                            chosenCardIndex = m_selectionArrow.Length - 1;
                        else if (chosenCardIndex == m_selectionArrow.Length - 1)
                            chosenCardIndex = m_handCardCount - 2;
                        else
                            chosenCardIndex--;

                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            else
                                m_selectionArrow[i].Deactivate();
                        }
                    }
                }
                else
                {
                    // At exactly ±0.15 neither move branch fires and the latch is also not
                    // released.
                    if (Mathf.Abs(m_inputPosition.x) < 0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
                        hasChoosed = false;
                }

                // The validate flag ends selection with chosenCardIndex as the answer. The arrows
                // are cleared first.
                if (m_validationButtonPress)
                {
                    for (int i = 0; i < m_selectionArrow.Length; i++)
                        m_selectionArrow[i].Deactivate();
                    break;
                }
                yield return null;
            }
        }

        else if (m_controllerInputDevice == false)
        {
            // The pointer branch turns every interaction on and polls each one per frame for a
            // completed press and release.
            for (int i = 0; i < m_interaction.Length; i++)
                m_interaction[i].Activate(InteractionType.None);

            bool hasChosen = false;
            while (true)
            {
                for (int i = 0; i < m_interaction.Length; i++) {
                    // The first interaction in index order that reports a release wins.
                    if (m_interaction[i].hasReleasedAfterHavingBeenPressed) {

                        hasChosen = true;

                        //Take care of sprint 3's 3 cards.
                        if (m_handCardCount != m_interaction.Length && i == m_interaction.Length - 1) {
                            // When the counts differ, the last interaction maps to the last hand
                            // card. For example, with 5 interactions and 4 cards, index 4 gives
                            // card 3.
                            chosenCardIndex = m_handCardCount - 1;
                            break;
                        }
                        chosenCardIndex = i;
                        break;
                    }
                }

                if (hasChosen)
                {
                    for (int i = 0; i < m_interaction.Length; i++)
                        m_interaction[i].Deactivate();
                    break;
                }
                yield return 0;
            }
        }

        // The answer is judged by value only: any chosen card whose value equals the stored
        // highest value counts as correct.
        correct = m_cardSelectionCards[chosenCardIndex].value == m_selectionHighestValue;

        string valueName = "";
        // If no highest value was found, valueName stays empty and the phase names end in a bare
        // "correct-" or "incorrect-".
        switch (m_selectionHighestValue)
        {
            case CardValue.Ace:
                valueName = "ace";
                break;
            case CardValue.King:
                valueName = "king";
                break;
            case CardValue.Queen:
                valueName = "queen";
                break;
            case CardValue.Jack:
                valueName = "jack";
                break;
            default:
                break;
        }


        TrackEntry cardsTrack = null;
        m_raiseCardSfx.Ref()?.Play();

        // Raises every card of the highest value and waits on the entry returned for the first
        // one.
        cardsTrack = SetAnimation(cardsTrack, true);
        yield return new WaitForSpineAnimationComplete(cardsTrack);

        //Feedback reaction
        if (correct)
        {
            // The phase name combines the result and the value. For example, picking the Queen
            // when the King is highest gives "incorrect-king".
            yield return techPhaseController.CompletedPhase("correct-" + valueName);
        }
        else
        {
            yield return techPhaseController.CompletedPhase("incorrect-" + valueName);
        }

        // Lowers the same cards, on the same tracks.
        cardsTrack = SetAnimation(cardsTrack, false);
        yield return new WaitForSpineAnimationComplete(cardsTrack);

        // Emptying the track list keeps leftover highlight entries on higher tracks from applying
        // on top of the exit animation.
        m_cardAnimState.Tracks.Clear();

        tmpTrack = m_cardAnimState.SetAnimation(0, m_4ExitAnim, false);

        yield return new WaitForSpineAnimationComplete(tmpTrack);

        yield return techPhaseController.CompletedPhase("end");

        // Ends the technique once the "end" phase completes.
        ExitTechnique();
    }

    /// <summary>
    /// Plays the raise (upper) or lower animation for each selection card whose value equals the
    /// highest value. Matches go on tracks 1, 2 and so on, in card order, and card index j selects
    /// the animation numbered j+1.
    /// </summary>
    private TrackEntry SetAnimation(TrackEntry track, bool upper)
    {
        int i = 1;
        for (int j = 0; j < m_cardSelectionCards.Count; j++)
        {
            if (m_cardSelectionCards[j].value == m_selectionHighestValue)
            {
                // Only the first match's entry is kept, so the caller waits on that card. Later
                // matches play on higher tracks without being returned.
                if (i == 1)
                {
                    if (j == 0)
                        track = m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_01 : m_4CardLowerCard_01, false);

                    else if (j == 1)
                        track = m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_02 : m_4CardLowerCard_02, false);
                    else if (j == 2)
                        track = m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_03 : m_4CardLowerCard_03, false);
                    else if (j == 3)
                        track = m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_04 : m_4CardLowerCard_04, false);

                    i++;
                }
                else
                {
                    // These matches are started on later tracks but not awaited.
                    if (j == 0)
                        m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_01 : m_4CardLowerCard_01, false);

                    else if (j == 1)
                        m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_02 : m_4CardLowerCard_02, false);
                    else if (j == 2)
                        m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_03 : m_4CardLowerCard_03, false);
                    else if (j == 3)
                        m_cardAnimState.SetAnimation(i, upper ? m_4CardUpperCard_04 : m_4CardLowerCard_04, false);
                    i++;
                }
            }
        }
        // When no card matches, the incoming track is returned unchanged.
        return track;
    }

    /// <summary>
    /// Stops every running sequence, then disables the component. This reverses the enabled = true
    /// set in Run.
    /// </summary>
    public void ExitTechnique()
    {
        StopAllCoroutines();
        enabled = false;
    }
}
