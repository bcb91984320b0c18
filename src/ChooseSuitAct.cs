/*
 * Runs a card lesson on a Spine player skeleton. Run deals a fresh deck, gathers four tens for an
 * explanation hand and five cards for a test hand, builds a display skin and maps each card onto a
 * card attachment. InitialSuitIntroduction raises each ten in turn, waiting on named phases from
 * techPhaseController, and then starts TestSequence. TestSequence asks the player to pick a card
 * of the suit with the highest count in the five-card hand. Gamepad input comes through callbacks
 * that set flag fields, which the test polls each frame; pointer input is read from Interaction
 * components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using Spine;
using UnityEngine.InputSystem;

public class ChooseSuitAct : Technique
{
    /// <summary>
    /// Both coroutines yield on CompletedPhase between animations, using keys such as "start",
    /// "highlight-clubs", "correct-hearts" and "end".
    /// </summary>
    [SerializeField]
    TechniquePhaseController techPhaseController;

    // Player
    [InspectorButton("DebugRun")]
    [Header("Skeleton")]
    [SerializeField]
    SkeletonAnimation m_playerSkeleton;

    /// <summary>
    /// Skin whose attachments Run adds on top of the player's character skin when it builds the
    /// combined display skin.
    /// </summary>
    [Header("Skins")]
    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))] string m_initSkin;

    /// <summary>
    /// Four-card clips are used by the explanation and five-card clips by the test. In each
    /// numbered Upper/Lower pair, _01 is the clip played for hand position 0, _02 for position 1,
    /// and so on.
    /// </summary>
    [Header("Animations")]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardAnim;
    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4EntryAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4ExitAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5EntryAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5ExitAnim;
    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardUpperCard_01;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardUpperCard_02;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardUpperCard_03;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardUpperCard_04;

    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardLowerCard_01;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardLowerCard_02;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardLowerCard_03;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_4CardLowerCard_04;

    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardUpperCard_01;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardUpperCard_02;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardUpperCard_03;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardUpperCard_04;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardUpperCard_05;

    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardLowerCard_01;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardLowerCard_02;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardLowerCard_03;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardLowerCard_04;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_5CardLowerCard_05;

    /// <summary>
    /// Played before each card raise, both in the explanation and in the result animation after a
    /// pick.
    /// </summary>
    [Header("Sound Effects")]
    [SerializeField]
    Fentafen.Audio.SoundEffect m_raiseCardSfx;

    /// <summary>
    /// Pointer targets for the test. Run deactivates all of them, and only the pointer branch of
    /// TestSequence activates them.
    /// </summary>
    [Header("Interactions")]
    [SerializeField]
    Interaction[] m_interaction;

    /// <summary>
    /// Gamepad markers for the current pick. While the controller branch of TestSequence runs,
    /// exactly one is active; all are turned off once the pick is confirmed.
    /// </summary>
    [Header("Controller Specific")]
    [SerializeField]
    Interaction[] m_selectionArrow;

    /// <summary>
    /// Read only by DebugRun.
    /// </summary>
    [Header("Debug")]
    [SerializeField]
    CardsVar m_debugDeck;

    /// <summary>
    /// Refilled by FreshDeck on every GetSelectionCards call. Cards from index 5 onward supply the
    /// card that breaks a two-two suit tie.
    /// </summary>
    Cards m_deck;

    /// <summary>
    /// After OrderExplanationCards, holds one ten per suit in the order Clubs, Hearts, Spades,
    /// Diamonds. The introduction highlights the suits in this same order.
    /// </summary>
    Cards m_explanationCards;
    /// <summary>
    /// The test hand. GetSelectionCards fills it from the start of the deck and then swaps one card
    /// to break a two-two tie between suits.
    /// </summary>
    Cards m_cardSelectionCards;

    /// <summary>
    /// Captured once per enable from the active input scheme. Both the handler wiring and the input
    /// branch in TestSequence follow this value, so switching device mid-sequence does not switch
    /// the input path.
    /// </summary>
    bool m_controllerInputDevice;

    /// <summary>
    /// Set to 4 during the explanation and 5 during the test. It bounds the card-to-slot loops and
    /// the arrow stepping rules.
    /// </summary>
    int m_handCardCount;

    /// <summary>
    /// A pick counts as correct when its suit matches this one. The suit's lowercase name also
    /// completes the result phase key.
    /// </summary>
    Suit m_selectionHighestSuit;

    /// <summary>
    /// The slot and attachment arrays are used in parallel. Hand card i goes to entry i, except the
    /// last hand card, which always goes to the final "TopCard" entry. With four cards, this fills
    /// entries 0, 1, 2 and TopCard.
    /// </summary>
    readonly string[] m_slotName = { "Common/cardblank0",
                            "Common/cardblank1",
                            "Common/cardblank2",
                            "Common/cardblank3",
                            "Common/cardblank4",
                            "Common/cardblank5",
                            "TopCard" };

    readonly string[] m_attachmentName = { "Card 0",
                                  "Card 1",
                                  "Card 2",
                                  "Card 3",
                                  "Card 4",
                                  "Card 5",
                                  "TopCard" };

    /// <summary>
    /// Character skin fetched in Run. Its attachments are merged with the init skin's attachments
    /// into a new display skin.
    /// </summary>
    Skin m_playerSkin;

    public override string TechniqueName
    {
        get { return "Choose Suit"; }
    }
    Spine.AnimationState m_playerAnimState {get {return m_playerSkeleton.AnimationState;}}

    GameplayInputActions m_inputActions;

    /// <summary>
    /// Last left-stick value. Only x is read, and TestSequence uses ±0.15 as the dead zone.
    /// </summary>
    Vector2 m_inputPosition;
    /// <summary>
    /// True from the started callback until canceled. TestSequence confirms a pick whenever this is
    /// true, so a button still held when the loop starts confirms on the first frame.
    /// </summary>
    bool m_validationButtonPress;

    /// <summary>
    /// Raised on performed and cleared on canceled, so each flag reads true while its direction is
    /// held. TestSequence treats east and west like pushing the stick past the dead zone.
    /// </summary>
    bool m_dpadNorthButtonPress;
    bool m_dpadSouthButtonPress;
    bool m_dpadWestButtonPress;
    bool m_dpadEastButtonPress;
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx) => m_inputPosition = ctx.ReadValue<Vector2>();
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx) => m_validationButtonPress = true;
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx) => m_validationButtonPress = false;

    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;

    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;

    /// <summary>
    /// Caches the input actions. Unity calls Awake before the first OnEnable, and _OnEnable and
    /// _OnDisable both read this field.
    /// </summary>
    void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }
    /// <summary>
    /// Both action maps are registered whatever the device. The callbacks that feed the flag fields
    /// are added only for a gamepad; pointer play reads Interaction components instead.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // The same flag guards removal in _OnDisable, so each handler added here is removed there
        // as long as the flag is not changed between the two calls.
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed += OnPointerInteractionPerformed;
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
    }

    /// <summary>
    /// Mirrors _OnEnable: it unregisters both maps and, for a gamepad session, detaches the
    /// handlers added there. The flag fields are not reset, so a value left true stays true into
    /// the next run.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnPointerInteractionPerformed;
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
    /// Named by the InspectorButton attribute on m_playerSkeleton. It calls Run(false), so the
    /// explanation plays before the test.
    /// </summary>
    public void DebugRun()
    {
        m_debugDeck.value.FreshDeck(true);
        Run(false);
    }

    /// <summary>
    /// Resets the technique and starts a sequence. With skipExplanation true it goes straight to
    /// TestSequence. With false it plays InitialSuitIntroduction, which then starts TestSequence
    /// itself.
    /// </summary>
    public void Run(bool skipExplanation)
    {
        enabled = true;

        // Stops any sequence from an earlier Run, so two coroutines never drive the same animation
        // state at once.
        StopAllCoroutines();

        // A new deck and new, empty lists are created on each Run. GetSelectionCards calls
        // FreshDeck again before it reads the deck.
        m_deck = new Cards();
        m_deck.FreshDeck(true);

        m_explanationCards = new Cards();
        m_cardSelectionCards = new Cards();

        // Loops the four-card clip on track 0. The new skin is applied against this state further
        // down.
        m_playerAnimState.SetAnimation(0, m_4CardAnim, true);

        // Must run before OrderExplanationCards, which only reorders the tens gathered here.
        GetSelectionCards();
        OrderExplanationCards();

        m_handCardCount = 4;

        for (int i = 0; i < m_interaction.Length; i++)
        {
            m_interaction[i].Deactivate();
        }

        for (int i = 0; i < m_selectionArrow.Length; i++)
        {
            m_selectionArrow[i].Deactivate();
        }

        // Builds a new skin named "displaySkin" that holds the player's character attachments plus
        // those of the init skin. SetUpCards later fetches the card attachments from this skeleton
        // skin.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_playerSkeleton.Skeleton);
        m_playerSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_playerSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);
        m_playerSkeleton.Skeleton.Skin.AddAttachments(m_playerSkeleton.Skeleton.Data.FindSkin(m_initSkin));
        // Resetting slots to the setup pose and then applying the animation state makes the new
        // skin's attachments show right away, in the current animation pose.
        m_playerSkeleton.Skeleton.SetSlotsToSetupPose();
        m_playerAnimState.Apply(m_playerSkeleton.Skeleton);

        ButtonPromptUIManager.Hide();

        // Needs the display skin in place and m_handCardCount at 4, so it comes after both.
        SetUpCards();

        // In both branches the coroutine is started only after all state above is reset.
        if (skipExplanation)
        {
            StartCoroutine(TestSequence());

        }
        else
        {
            StartCoroutine(InitialSuitIntroduction());
        }
    }

    /// <summary>
    /// Fills the explanation and test lists from one fresh deck, breaks a two-two suit tie in the
    /// test hand, and stores the suit with the highest count in m_selectionHighestSuit.
    /// </summary>
    void GetSelectionCards()
    {
        m_deck.FreshDeck(true);

        // Walks the deck in order. Every ten joins the explanation list, and cards join the
        // selection list until it holds five, so a ten among the first five cards lands in both
        // lists. The walk stops once there are five selection cards and four tens. Neither list is
        // cleared here, so cards from an earlier call remain.
        for (int i = 0; i < m_deck.Count; i++)
        {
            if (m_deck[i].value == CardValue.Ten)
            {
                m_explanationCards.Add(m_deck[i]);
            }

            if (m_cardSelectionCards.Count < 5)
            {
                m_cardSelectionCards.Add(m_deck[i]);
            }

            if (m_cardSelectionCards.Count == 5 && m_explanationCards.Count == 4)
            {
                break;
            }
        }

        // suitCounts is read by index. This method treats indexes 0, 1, 2 and 3 as Hearts, Spades,
        // Diamonds and Clubs.
        int[] suitsCount = m_cardSelectionCards.suitCounts;

        Suit highestSuit1 = Suit.None;
        Suit highestSuit2 = Suit.None;
        bool duplicate = false;

        // Looks for two different suits that each hold exactly two cards. For a five-card hand
        // over four suits, this is the only way two suits can tie for the top count. The outer
        // index gives highestSuit1 and the inner one gives highestSuit2; for example, counts [2,
        // 0, 2, 1] give Hearts and Diamonds.
        for (int i = 0; i < suitsCount.Length; i++)
        {
            for (int j = 0; j < suitsCount.Length; j++)
            {
                if (i != j)
                {
                    if (suitsCount[i] == suitsCount[j] && suitsCount[j] == 2)
                    {

                        if (i == 0)
                        {
                            highestSuit1 = Suit.Hearts;
                        }
                        else if (i == 1)
                        {
                            highestSuit1 = Suit.Spades;
                        }
                        else if (i == 2)
                        {
                            highestSuit1 = Suit.Diamonds;
                        }
                        else if (i == 3)
                        {
                            highestSuit1 = Suit.Clubs;
                        }

                        if (j == 0)
                        {
                            highestSuit2 = Suit.Hearts;
                        }
                        else if (j == 1)
                        {
                            highestSuit2 = Suit.Spades;
                        }
                        else if (j == 2)
                        {
                            highestSuit2 = Suit.Diamonds;
                        }
                        else if (j == 3)
                        {
                            highestSuit2 = Suit.Clubs;
                        }

                        duplicate = true;

                        // This break only leaves the inner loop. The duplicate check below ends
                        // the outer loop, so the first pair found is kept.
                        break;
                    }
                }

            }
            if (duplicate)
            {
                break;
            }

        }


        // Drops the first card of highestSuit2, and the loop below adds a card of highestSuit1,
        // turning a 2-2-1 hand into 3-1-1. With no tie, both suits stay Suit.None, so these loops
        // act only on cards whose suit is Suit.None.
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            if (m_cardSelectionCards[i].suit == highestSuit2)
            {
                m_cardSelectionCards.Remove(m_cardSelectionCards[i]);
                break;
            }
        }

        // Starting at 5 skips the first five deck cards, which the walk above takes for the
        // selection list when that list starts empty.
        if (m_deck.Count > 5)
        {
            for (int i = 5; i < m_deck.Count; i++)
            {
                if (m_deck[i].suit == highestSuit1)
                {
                    m_cardSelectionCards.Add(m_deck[i]);
                    break;
                }
            }
        }

        // Picks the suit with the largest count. The strict > keeps the lower index when counts
        // are equal, and all-zero counts leave index 0, Hearts. For example, [3, 1, 1, 0] gives
        // index 0 and so Hearts.
        int[] suitsCount1 = m_cardSelectionCards.suitCounts;

        int theIndexOfTheHighestSuit = 0;
        int higestSuitNumber = 0;

        for (var i = 0; i < suitsCount1.Length; ++i)
        {
            if (suitsCount1[i] > higestSuitNumber)
            {
                higestSuitNumber = suitsCount1[i];
                theIndexOfTheHighestSuit = i;
            }
        }

        if (theIndexOfTheHighestSuit == 0)
        {
            m_selectionHighestSuit = Suit.Hearts;
        }
        else if (theIndexOfTheHighestSuit == 1)
        {
            m_selectionHighestSuit = Suit.Spades;
        }
        else if (theIndexOfTheHighestSuit == 2)
        {
            m_selectionHighestSuit = Suit.Diamonds;
        }
        else if (theIndexOfTheHighestSuit == 3)
        {
            m_selectionHighestSuit = Suit.Clubs;
        }
    }

    /// <summary>
    /// Reorders the tens into Clubs, Hearts, Spades, Diamonds, the order in which
    /// InitialSuitIntroduction names the suits. If a suit appears more than once, the later card
    /// wins; a missing suit adds null in its place.
    /// </summary>
    void OrderExplanationCards()
    {
        Card c = null;


        Card s = null;
        Card h = null;
        Card d = null;

        for (int i = 0; i < m_explanationCards.Count; i++)
        {
            if (m_explanationCards[i].suit == Suit.Spades)
            {
                s = m_explanationCards[i];
            }
            else if (m_explanationCards[i].suit == Suit.Hearts)
            {
                h = m_explanationCards[i];
            }
            else if (m_explanationCards[i].suit == Suit.Clubs)
            {
                c = m_explanationCards[i];
            }
            else if (m_explanationCards[i].suit == Suit.Diamonds)
            {
                d = m_explanationCards[i];
            }
        }

        // The list is cleared only after all four suit references are captured, so the loop above
        // still sees the original cards.
        m_explanationCards.Clear();

        m_explanationCards.Add(c);
        m_explanationCards.Add(h);
        m_explanationCards.Add(s);
        m_explanationCards.Add(d);
    }

    /// <summary>
    /// Sets each of the first m_handCardCount explanation cards onto its card attachment in the
    /// current skeleton skin, taking the region from CardAtlasRegions. The list must hold at least
    /// m_handCardCount cards.
    /// </summary>
    void SetUpCards()
    {
        Skeleton skeleton = m_playerSkeleton.Skeleton;

        for (int i = 0; i < m_handCardCount; i++)
        {
            // The last card always uses the final "TopCard" slot and attachment instead of entry
            // i. With four cards, index 3 goes there and indexes 0 to 2 use cardblank0 to
            // cardblank2.
            if (i == m_handCardCount - 1)
            {
                SkinUtilities.GetAttachment(skeleton.Skin, m_slotName[m_slotName.Length - 1], m_attachmentName[m_attachmentName.Length - 1], skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]], true);
            }
            else
            {
                SkinUtilities.GetAttachment(skeleton.Skin, m_slotName[i], m_attachmentName[i], skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]], true);
            }
        }
    }

    /// <summary>
    /// Same mapping as SetUpCards, but from the test hand. With five cards, cards 0 to 3 use
    /// cardblank0 to cardblank3 and card 4 uses TopCard.
    /// </summary>
    void SetUpSelectionCards()
    {
        Skeleton skeleton = m_playerSkeleton.Skeleton;

        for (int i = 0; i < m_handCardCount; i++)
        {
            if (i == m_handCardCount - 1)
            {
                SkinUtilities.GetAttachment(skeleton.Skin, m_slotName[m_slotName.Length - 1], m_attachmentName[m_attachmentName.Length - 1], skeleton).SetRegion(CardAtlasRegions.instance[m_cardSelectionCards[i]], true);
            }
            else
            {
                SkinUtilities.GetAttachment(skeleton.Skin, m_slotName[i], m_attachmentName[i], skeleton).SetRegion(CardAtlasRegions.instance[m_cardSelectionCards[i]], true);
            }
        }

    }
    /// <summary>
    /// Plays the entry clip. Then, for each of the four hand positions, it plays the card sound,
    /// the raise clip, the matching highlight phase and the lower clip, and finishes with the exit
    /// clip. Each clip runs to completion before the next step, and the highlight keys follow the
    /// order set by OrderExplanationCards.
    /// </summary>
    IEnumerator InitialSuitIntroduction()
    {
        TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_4EntryAnim, false);
        yield return new WaitForSpineAnimationComplete(track1);

        //START AUDIO
        yield return techPhaseController.CompletedPhase("start");

        // The null-conditional call skips the sound when Ref returns null.
        ObjectExtensions.Ref(m_raiseCardSfx)?.Play();

        TrackEntry track2 = m_playerAnimState.SetAnimation(0, m_4CardUpperCard_01, false);
        yield return new WaitForSpineAnimationComplete(track2);

        //CLUB ICON AUDIO
        yield return techPhaseController.CompletedPhase("highlight-clubs");

        TrackEntry track3 = m_playerAnimState.SetAnimation(0, m_4CardLowerCard_01, false);
        yield return new WaitForSpineAnimationComplete(track3);

        ObjectExtensions.Ref(m_raiseCardSfx)?.Play();

        TrackEntry track4 = m_playerAnimState.SetAnimation(0, m_4CardUpperCard_02, false);
        yield return new WaitForSpineAnimationComplete(track4);

        //HEART ICON AUDIO
        yield return techPhaseController.CompletedPhase("highlight-hearts");

        TrackEntry track5 = m_playerAnimState.SetAnimation(0, m_4CardLowerCard_02, false);
        yield return new WaitForSpineAnimationComplete(track5);

        ObjectExtensions.Ref(m_raiseCardSfx)?.Play();

        TrackEntry track6 = m_playerAnimState.SetAnimation(0, m_4CardUpperCard_03, false);
        yield return new WaitForSpineAnimationComplete(track6);

        //SPADE ICON AUDIO
        yield return techPhaseController.CompletedPhase("highlight-spades");


        TrackEntry track7 = m_playerAnimState.SetAnimation(0, m_4CardLowerCard_03, false);
        yield return new WaitForSpineAnimationComplete(track7);

        ObjectExtensions.Ref(m_raiseCardSfx)?.Play();

        TrackEntry track8 = m_playerAnimState.SetAnimation(0, m_4CardUpperCard_04, false);
        yield return new WaitForSpineAnimationComplete(track8);

        //DIAMOND ICON AUDIO
        yield return techPhaseController.CompletedPhase("highlight-diamonds");

        TrackEntry track9 = m_playerAnimState.SetAnimation(0, m_4CardLowerCard_04, false);
        yield return new WaitForSpineAnimationComplete(track9);
        yield return techPhaseController.CompletedPhase("end-highlight");

        TrackEntry track10 = m_playerAnimState.SetAnimation(0, m_4ExitAnim, false);
        yield return new WaitForSpineAnimationComplete(track10);

        yield return techPhaseController.CompletedPhase("end-explain");

        // Started as a new coroutine rather than yielded, so this coroutine ends here while the
        // test goes on. StopAllCoroutines in ExitTechnique still stops the test.
        StartCoroutine(TestSequence());
    }

    /// <summary>
    /// Runs the test. It switches to a five-card hand, shows the selection cards and waits for the
    /// player's pick. It then plays every card of the highest suit, reports a correct- or
    /// incorrect- phase, plays the exit clip and ends the technique.
    /// </summary>
    IEnumerator TestSequence()
    {
        // Must be 5 before SetUpSelectionCards, which reads that many selection cards and puts the
        // fifth in TopCard.
        m_handCardCount = 5;

        GetSelectionCards();
        SetUpSelectionCards();

        //Play animation to get all hands out
        TrackEntry track = m_playerAnimState.SetAnimation(0, m_5EntryAnim, false);
        yield return new WaitForSpineAnimationComplete(track);

        //Play animation of hand at average angle
        track = m_playerAnimState.SetAnimation(0, m_5CardAnim, true);

        // The looping five-card clip set just above is not awaited, so these phases run while it
        // plays.
        yield return techPhaseController.CompletedPhase("start2");

        //Start test
        yield return techPhaseController.CompletedPhase("begin-test");

        // Stays 0 unless input moves it. The same index is used both for the arrows and for the
        // selection card checked after input.
        int chosenCardIndex = 0;
        bool correct = false;


        // Controller path: one arrow marks the current pick, starting at card 0.
        if (m_controllerInputDevice)
        {
            for (int i = 0; i < m_selectionArrow.Length; i++)
            {
                if (i == chosenCardIndex)
                {
                    m_selectionArrow[i].Activate(InteractionType.Pressed);
                }
                else
                {
                    m_selectionArrow[i].Deactivate();
                }
            }

            // Makes stepping edge-triggered. A held stick or D-pad moves the pick by one until
            // input returns to neutral.
            bool pressed = false;

            // Polled once per frame until the validate button is held.
            while (true)
            {

                // Stick x past 0.15 or a held east D-pad steps right. With five cards, right steps
                // run 0, 1, 2, 3 and then jump to the last arrow, mirroring how the last hand card
                // takes the final slot entry.
                if (m_inputPosition.x > 0.15f || m_dpadEastButtonPress)
                {
                    if (!pressed)
                    {
                        pressed = true;
                        if (chosenCardIndex + 1 >= m_handCardCount)
                        {
                            chosenCardIndex = 0;
                        }
                        else if (chosenCardIndex + 1 == m_handCardCount - 1)
                        {
                            chosenCardIndex = m_selectionArrow.Length - 1;
                        }
                        else
                        {
                            chosenCardIndex++;
                        }

                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                            {
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            }
                            else
                            {
                                m_selectionArrow[i].Deactivate();
                            }
                        }
                    }
                }
                else if (m_inputPosition.x < -0.15f || m_dpadWestButtonPress)
                {
                    if (!pressed)
                    {

                        pressed = true;
                        // Left steps mirror this. From 0 the pick goes to the last arrow, from the
                        // last arrow to m_handCardCount - 2 (3 with five cards), and otherwise
                        // down by one.
                        if (chosenCardIndex - 1 < 0)
                        {
                            chosenCardIndex = m_selectionArrow.Length - 1;
                        }
                        else if (chosenCardIndex == m_selectionArrow.Length - 1)
                        {
                            chosenCardIndex = m_handCardCount - 2;
                        }
                        else
                        {
                            chosenCardIndex--;
                        }
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == chosenCardIndex)
                            {
                                m_selectionArrow[i].Activate(InteractionType.Pressed);
                            }
                            else
                            {
                                m_selectionArrow[i].Deactivate();
                            }
                        }
                    }
                }
                else if (Mathf.Abs(m_inputPosition.x) < 0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
                {
                    // Re-arms stepping only when the stick is strictly inside ±0.15 and neither
                    // D-pad side is held. An x of exactly ±0.15 neither steps nor re-arms.
                    pressed = false;
                }

                // Confirms the current index and hides every arrow before leaving the loop.
                if (m_validationButtonPress)
                {
                    for (int i = 0; i < m_selectionArrow.Length; i++)
                    {
                        m_selectionArrow[i].Deactivate();
                    }
                    break;
                }
                yield return null;
            }
        }
        else if (!m_controllerInputDevice)
        {
            // Pointer path: every Interaction is activated, and the loop waits for the first one
            // that reports a release after a press.
            for (int i = 0; i < m_interaction.Length; i++)
            {
                m_interaction[i].Activate(InteractionType.None);
            }

            bool pressed = false;

            while (true)
            {

                // Scans in index order and breaks at the first hit, so the lowest index wins when
                // several report in the same frame.
                for (int i = 0; i < m_interaction.Length; i++)
                {
                    if (m_interaction[i].hasReleasedAfterHavingBeenPressed)
                    {
                        pressed = true;

                        // When the Interaction count differs from m_handCardCount, the last
                        // Interaction maps to the last hand card, matching the TopCard slot. Every
                        // other Interaction maps to its own index; for example, seven Interactions
                        // and five cards send Interaction 6 to card 4.
                        if (m_handCardCount != m_interaction.Length && i == m_interaction.Length - 1)
                        {
                            chosenCardIndex = m_handCardCount - 1;
                            break;
                        }
                        else
                        {
                            chosenCardIndex = i;
                            break;
                        }
                    }
                }

                if (pressed)
                {
                    for (int i = 0; i < m_interaction.Length; i++)
                    {
                        m_interaction[i].Deactivate();
                    }
                    break;
                }

                yield return null;
            }
        }

        // The pick is correct only when the chosen card's suit equals m_selectionHighestSuit.
        if (m_cardSelectionCards[chosenCardIndex].suit == m_selectionHighestSuit)
        {
            correct = true;
        }
        else
        {
            correct = false;
        }

        // Lowercase suit name used to build the result phase key, such as "correct-spades" or
        // "incorrect-hearts". Suit.None leaves it empty, which gives "correct-" or "incorrect-".
        string suitName = "";

        switch (m_selectionHighestSuit)
        {
            case Suit.None:
                break;
            case Suit.Clubs:
                suitName = "clubs";
                break;
            case Suit.Hearts:
                suitName = "hearts";
                break;
            case Suit.Spades:
                suitName = "spades";
                break;
            case Suit.Diamonds:
                suitName = "diamonds";
                break;
            default:
                break;
        }


        // Yielding on the started coroutine waits until every highest-suit card has been raised
        // and lowered before the result phase starts.
        yield return StartCoroutine(PlayAnimation());

        if (correct)
        {
            //AUDIO FOR CORRECT
            yield return techPhaseController.CompletedPhase("correct-" + suitName);

        }
        else
        {
            //AUDIO FOR INCORRECT

            yield return techPhaseController.CompletedPhase("incorrect-" + suitName);
        }

        // Empties the animation state's track list before the exit clip is set on track 0.
        m_playerAnimState.Tracks.Clear(true);

        //Play final part of first animation (hand lowers back to neutral position)
        track = m_playerAnimState.SetAnimation(0, m_5ExitAnim, false);
        // Waits for the hand to finish lowering before the last phase and the exit.
        yield return new WaitForSpineAnimationComplete(track);

        yield return techPhaseController.CompletedPhase("end");

        // Ends the technique after the final phase, stopping any coroutine still running on this
        // component.
        ExitTechnique();
    }


    /// <summary>
    /// Raises and then lowers, one after another on track 0, every test card whose suit is the
    /// highest suit, each with the card sound. For example, Hearts at positions 0, 2 and 4 play the
    /// _01, _03 and _05 pairs in turn.
    /// </summary>
    IEnumerator PlayAnimation()
    {
        // PLAYER ANIMATION (PLAY CORRECT ARM/CARD AND COMBO)
        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            // Only positions 0 to 4 have clips, so a matching card at a later position plays
            // nothing.
            if (m_cardSelectionCards[i].suit == m_selectionHighestSuit)
            {
                if (i == 0)
                {
                    ObjectExtensions.Ref(m_raiseCardSfx)?.Play();
                    TrackEntry track = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_01, false);
                    yield return new WaitForSpineAnimationComplete(track);

                    TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_01, false);
                    yield return new WaitForSpineAnimationComplete(track1);


                }
                else if (i == 1)
                {
                    ObjectExtensions.Ref(m_raiseCardSfx)?.Play();
                    TrackEntry track = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_02, false);
                    yield return new WaitForSpineAnimationComplete(track);

                    TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_02, false);
                    yield return new WaitForSpineAnimationComplete(track1);
                }
                else if (i == 2)
                {
                    ObjectExtensions.Ref(m_raiseCardSfx)?.Play();
                    TrackEntry track = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_03, false);
                    yield return new WaitForSpineAnimationComplete(track);

                    TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_03, false);
                    yield return new WaitForSpineAnimationComplete(track1);
                }
                else if (i == 3)
                {
                    ObjectExtensions.Ref(m_raiseCardSfx)?.Play();
                    TrackEntry track = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_04, false);
                    yield return new WaitForSpineAnimationComplete(track);

                    TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_04, false);
                    yield return new WaitForSpineAnimationComplete(track1);
                }
                else if (i == 4)
                {
                    ObjectExtensions.Ref(m_raiseCardSfx)?.Play();
                    TrackEntry track = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_05, false);
                    yield return new WaitForSpineAnimationComplete(track);

                    TrackEntry track1 = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_05, false);
                    yield return new WaitForSpineAnimationComplete(track1);
                }

            }
        }
    }

    /// <summary>
    /// Sets the upper or lower five-card clip for every highest-suit card at once, each on its own
    /// track, counting up from track 1. For example, highest-suit cards at positions 1 and 3 get
    /// their clips on tracks 1 and 2. This differs from PlayAnimation, which plays them one after
    /// another on track 0.
    /// </summary>
    TrackEntry SetAnimation(TrackEntry track, bool upper)
    {
        int track_ind = 1;

        for (int i = 0; i < m_cardSelectionCards.Count; i++)
        {
            if (m_cardSelectionCards[i].suit == m_selectionHighestSuit)
            {
                if (track_ind == 0)
                {
                    if (i == 0)
                    {
                        track = m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_01 : m_5CardLowerCard_01, false);
                    }
                    else if (i == 1)
                    {
                        track = m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_02 : m_5CardLowerCard_02, false);
                    }
                    else if (i == 2)
                    {
                        track = m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_03 : m_5CardLowerCard_03, false);
                    }
                    else if (i == 3)
                    {
                        track = m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_04 : m_5CardLowerCard_04, false);
                    }
                    else if (i == 4)
                    {
                        track = m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_05 : m_5CardLowerCard_05, false);
                    }

                    track_ind += 1;
                }
                else
                {
                    if (i == 0)
                    {
                        m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_01 : m_5CardLowerCard_01, false);
                    }
                    else if (i == 1)
                    {
                        m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_02 : m_5CardLowerCard_02, false);
                    }
                    else if (i == 2)
                    {
                        m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_03 : m_5CardLowerCard_03, false);
                    }
                    else if (i == 3)
                    {
                        m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_04 : m_5CardLowerCard_04, false);
                    }
                    else if (i == 4)
                    {
                        m_playerAnimState.SetAnimation(track_ind, upper ? m_5CardUpperCard_05 : m_5CardLowerCard_05, false);
                    }

                    track_ind += 1;
                }
            }
        }
        return track;
    }

    /// <summary>
    /// Stops every coroutine on this component, including a TestSequence started by
    /// InitialSuitIntroduction, and then disables the component.
    /// </summary>
    public void ExitTechnique()
    {
        StopAllCoroutines();
        enabled = false;
    }
}
