/*
 * Runs an interactive shuffle in which each player gesture moves one card, a block of cards, or a
 * marked (injog/outjog) card from the front of the deck to the back through ShuffleBackDeck, while
 * two Spine hand skeletons play matching animations. Run or ResetTechnique clear all state and
 * start ShuffleSequence, the first pass. That pass either ends the run through EndTechnique, or
 * hands over to OrderDeckShuffle, which squares the deck and runs a second pass before calling
 * EndTechnique. EndTechnique checks the stack constraints and starts EndingShuffleSequence for the
 * final cut. All of these share m_cardShuffleIndex (cards moved so far), the parallel jog
 * bucket/position lists and m_firstPartShuffle. The two skin callbacks read that state after every
 * skeleton update to redraw the card piles in each hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using TMPro;
using Random = UnityEngine.Random;

public class ExpertShuffleAct : Technique, IGameEventListener
{
    private const int SWIPE_COUNT = 4;
    public override string TechniqueName => "ExpertShuffle";

    #region Serialized Fields

    /// <summary>
    /// Settings asset read by nearly every method: animation and skin names, Spine event names, the
    /// phase controller, tutorial prompt and shared counters; the attribute links an inspector
    /// button to DebugRun.
    /// </summary>
    [SerializeField, InspectorButton("DebugRun")]
    private ExpertShuffleSettings m_settings;

    [SerializeField, Header("Skeletons")]
    private SkeletonAnimation m_leftHandSkeleton;
    [SerializeField]
    private SkeletonAnimation m_rightHandSkeleton;

    [SerializeField, Header("Interactions")]
    private ShuffleInputMap m_input;

    [SerializeField, Header("Settings")]
    private HandStackUIController m_handStackUI;
    [SerializeField]
    private UICardDeckDisplay m_deckDisplay;
    [SerializeField]
    private bool m_hideButtons;

    #endregion

    #region Instance Fields

    /// <summary>
    /// Read once in _OnEnable; chooses between the d-pad/swipe branch and the pointer branch in
    /// both input loops.
    /// </summary>
    private bool m_controllerInputDevice;
    /// <summary>
    /// Live deck that every move mutates; m_originalDeck is the snapshot taken in Run and copied
    /// back by ResetTechnique.
    /// </summary>
    private CardsVar m_deck;
    private CardsVar m_originalDeck;
    /// <summary>
    /// Count of cards moved from the front so far in the current pass. It is mirrored into the
    /// deck's cardIndex after each move and drives the animation bucket choice and both skin
    /// callbacks.
    /// </summary>
    private int m_cardShuffleIndex;
    /// <summary>
    /// Both start at Count - 1, which serves as a "not set yet" value: the first-pass jog methods
    /// overwrite them only while they still equal Count - 1.
    /// </summary>
    private int m_injogPosition;
    private int m_outjogPosition;

    /// <summary>
    /// Shuffle index at the moment of each recorded injog. It runs parallel to m_injogList, which
    /// holds the animation bucket for the same jog; the two are always appended together, so the
    /// same slot refers to the same jog in both.
    /// </summary>
    private List<int> m_injogCardPosition;
    private List<int> m_outjogCardPosition;
    private List<int> m_injogList;
    private List<int> m_outjogList;
    /// <summary>
    /// Animation buckets of first-pass outjogs, with no duplicates; SkinRightUpdate draws gap skins
    /// at these buckets once the deck has been squared.
    /// </summary>
    private List<int> m_gapList;
    /// <summary>
    /// The deck's first two cards at start, kept only when they carry the Tracked flag and null
    /// otherwise; they drive slot focus and the tutorial prompts.
    /// </summary>
    private Card m_initialTopCard;
    private Card m_initialSecondCard;
    /// <summary>
    /// Injog position from the limited first cut; PackCardShuffle treats passing its mirrored
    /// position in the second pass as losing the stack.
    /// </summary>
    private int m_initialCutPosition;

    private int m_initialStackShuffleCardNumber;
    /// <summary>
    /// Number of cards marked Stacked during the first pass only; ShuffleSequence needs it above
    /// zero, together with an outjog, to enter the second pass, and the final cut uses it to choose
    /// its cut point.
    /// </summary>
    private int m_stackedCardNumber;

    /// <summary>
    /// False during the first pass; set after OrderDeckShuffle squares the deck, and cleared again
    /// in EndingShuffleSequence before its final cut.
    /// </summary>
    private bool m_firstPartShuffle;
    /// <summary>
    /// Set only by EndingShuffleSequence; makes RefreshHandStackUI evaluate from m_injogPosition.
    /// </summary>
    private bool m_endingTechnique;
    /// <summary>
    /// Set by PackCardShuffle when a block would reach the last card; either pass loop ends on it
    /// and ShuffleSequence clears it.
    /// </summary>
    private bool m_shuffleSectionOverlap;
    /// <summary>
    /// True while an injog or outjog animation plays, including outjogs; SkinRightUpdate then adds
    /// the first right-hand skin to show the jogged card.
    /// </summary>
    private bool m_injogAddskin;
    private bool m_outjogAddskin;
    /// <summary>
    /// True while any move animates; at shuffle index zero in the second pass it suppresses the gap
    /// skins.
    /// </summary>
    private bool m_animationPlay;
    /// <summary>
    /// Per-frame requests set by the input code and consumed at the end of the same loop iteration.
    /// </summary>
    private bool m_singleShuffle;
    private bool m_packShuffle;
    /// <summary>
    /// Whether a tracked stack may still be built. It is set by the limited first cut and by a
    /// second-pass block that starts at or before the mirrored outjog position with no jog yet
    /// made. Recorded jogs and block moves that lose the stack clear it, and while it is false
    /// SingleCardShuffle marks no new Stacked cards.
    /// </summary>
    private bool m_validMove;

    private StackConstraints m_stack;

    private Skin m_playerSkin;

    #endregion

    #region Properties

    /// <summary>
    /// Write-only; takes effect the next time _OnEnable or Run copies it into
    /// preventRightButtonDisplayVar.
    /// </summary>
    public bool HideButtons
    {
        set => m_hideButtons = value;
    }

    /// <summary>
    /// Shorthands so the coroutines can set animations without repeating the skeleton lookup.
    /// </summary>
    private AnimationState m_leftHandAnimState => m_leftHandSkeleton.AnimationState;
    private AnimationState m_rightHandAnimState => m_rightHandSkeleton.AnimationState;

    #endregion

    #region Custom editor test method

    /// <summary>
    /// Inspector test: builds a fresh test deck, lets one ace constraint arrange it, tracks cards
    /// in it, then runs the technique against a second ace constraint built with different
    /// arguments.
    /// </summary>
    void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck(true);

        var ace = new CardConstraint(CardValue.Ace);

        var stack = new HandOfKindConstraint(1, 0, 2, ace);
        stack.TrySatisfaction(m_settings.m_testDeck.value, true);
        m_settings.m_testDeck.value.Track(2, true);
        stack = new HandOfKindConstraint(5, 4, 2, ace);

        Run(m_settings.m_testDeck, stack);
    }

    #endregion

    #region Initialisation

    /// <summary>
    /// Registers for the hint toggle and reset events so OnEventRaised can react while the
    /// component is enabled.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();

        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        m_settings.isShowingHintUI.RegisterListener(this);
        m_settings.m_resetTechnique.RegisterListener(this);

        preventRightButtonDisplayVar.value = m_hideButtons;
    }

    /// <summary>
    /// Unregisters the same two events registered on enable and turns input off, so no gesture or
    /// reset reaches a disabled technique.
    /// </summary>
    protected override void _OnDisable()
    {
        m_settings.isShowingHintUI.UnregisterListener(this);
        m_settings.m_resetTechnique.UnregisterListener(this);
        base._OnDisable();
        m_input.Deactivate();
    }

    /// <summary>
    /// Entry point. It snapshots the deck, resets every counter and list, sets up both UIs and the
    /// skin callbacks, then starts the first pass; any coroutine from an earlier run is stopped
    /// first.
    /// </summary>
    public void Run(CardsVar cards, StackConstraints stack, FocussedPlayer focussedPlayer = FocussedPlayer.None)
    {
        enabled = true;
        StopAllCoroutines();

        // A count of five or more survives a new run; anything lower restarts from zero.
        if (m_settings.injogCountVar != null)
        {
            if (m_settings.injogCountVar.value < 5)
            {
                m_settings.injogCountVar.value = 0;
            }
        }

        preventRightButtonDisplayVar.value = m_hideButtons;

        m_stack = stack;
        m_deck = cards;

        // The copy lets ResetTechnique put the deck back exactly as it was given, states included.
        m_originalDeck = ScriptableObject.CreateInstance<CardsVar>();
        CopyCardsDeck(cards, m_originalDeck);

        m_endingTechnique = false;
        m_firstPartShuffle = false;
        m_cardShuffleIndex = 0;
        // Count - 1 marks the jog positions as unset (see the field comment).
        m_injogPosition = m_deck.value.Count - 1;
        m_outjogPosition = m_deck.value.Count - 1;
        m_initialCutPosition = 0;
        m_deck.value.cardIndex = 0;

        m_injogList = new List<int>();
        m_injogCardPosition = new List<int>();
        m_outjogList = new List<int>();
        m_outjogCardPosition = new List<int>();
        m_gapList = new List<int>();

        m_deckDisplay.trackedDeck = true;
        m_initialStackShuffleCardNumber = 0;
        m_stackedCardNumber = 0;
        m_singleShuffle = false;
        m_packShuffle = false;
        m_validMove = false;
        m_shuffleSectionOverlap = false;

        // The deck needs at least two cards here. A card is kept only if its state includes the
        // Tracked flag, otherwise the field is null and the later focus and tutorial logic skips
        // it.
        m_initialTopCard = m_deck.value[0, true];
        m_initialTopCard = (m_initialTopCard.cardState & CardState.Tracked) != CardState.None ? m_initialTopCard : null;
        m_initialSecondCard = m_deck.value[1, true];
        m_initialSecondCard = (m_initialSecondCard.cardState & CardState.Tracked) != CardState.None ? m_initialSecondCard : null;
        var displayMode = m_settings.isShowingHintUI ? ConstraintDisplayMode.Normal : ConstraintDisplayMode.Mystery;

        m_handStackUI.Initialise(stack, false, displayMode, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true, false);

        if (m_initialTopCard != null)
        {
            // Focuses the slot one past the injog window used in RefreshHandStackUI; with 4 seats
            // this is slot 2 × 3 = 6.
            m_handStackUI.SetFocussedSlots(new int[] { 2*(m_settings.m_activeTable.value.seats.Length-1) });
        }

        m_deckDisplay.SetupDisplay(m_deck, true, false);

        // The player's character skin is added back to the right hand on every update in
        // SkinRightUpdate.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);
 

        // Each hand gets an empty skin that the UpdateComplete handlers clear and refill every
        // frame. Removing the handler before adding it keeps a repeated Run from attaching it
        // twice.
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
        m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;

        m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
        m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;

        m_input.Activate();

        // The input must be active before the loop starts polling gestures.
        StartCoroutine(ShuffleSequence());
    }

    /// <summary>
    /// Restarts the current run from the snapshot taken in Run, so Run must have been called
    /// before. It repeats Run's resets but keeps m_stack and the skin handlers already attached,
    /// and re-activates input.
    /// </summary>
    public void ResetTechnique()
    {
        StopAllCoroutines();

        if (m_settings.injogCountVar != null)
        {
            if (m_settings.injogCountVar.value < 5)
            {
                m_settings.injogCountVar.value = 0;
            }
        }

        m_deckDisplay.ClearDisplay();

        // Restores order and card states from the snapshot into the live CardsVar, so listeners
        // keep the same reference.
        CopyCardsDeck(m_originalDeck, m_deck);

        m_endingTechnique = false;
        m_firstPartShuffle = false;
        m_cardShuffleIndex = 0;
        m_injogPosition = m_deck.value.Count - 1;
        m_outjogPosition = m_deck.value.Count - 1;
        m_initialCutPosition = 0;
        m_deck.value.cardIndex = 0;

        m_injogList = new List<int>();
        m_injogCardPosition = new List<int>();
        m_outjogList = new List<int>();
        m_outjogCardPosition = new List<int>();
        m_gapList = new List<int>();
        
        m_initialStackShuffleCardNumber = 0;
        m_stackedCardNumber = 0;
        m_singleShuffle = false;
        m_packShuffle = false;
        m_validMove = false;
        m_shuffleSectionOverlap = false;

        m_initialTopCard = m_deck.value[0, true];
        m_initialTopCard = (m_initialTopCard.cardState & CardState.Tracked) != CardState.None ? m_initialTopCard : null;
        m_initialSecondCard = m_deck.value[1, true];
        m_initialSecondCard = (m_initialSecondCard.cardState & CardState.Tracked) != CardState.None ? m_initialSecondCard : null;
        var displayMode = m_settings.isShowingHintUI ? ConstraintDisplayMode.Normal : ConstraintDisplayMode.Mystery;

        m_handStackUI.Initialise(m_stack, false, displayMode, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true, false);

        if (m_initialTopCard != null)
        {
            m_handStackUI.SetFocussedSlots(new int[] { 2 * (m_settings.m_activeTable.value.seats.Length - 1) });
        }

        m_deckDisplay.SetupDisplay(m_deck, true, false);

        // Deactivating before activating clears any gesture still pending from before the reset.
        m_input.Deactivate();
        m_input.Activate();

        StartCoroutine(ShuffleSequence());
    }

    #endregion

    #region Skin Control

    /// <summary>
    /// Rebuilds toCards as a fresh deck reordered to match fromCards. For each source card, a
    /// linear search finds the card with the same value and suit in the fresh deck, copies the
    /// state over and appends the card returned by Take to the new list. Source cards with no match
    /// are left out of the result, and the cost is quadratic in deck size.
    /// </summary>
    private void CopyCardsDeck(CardsVar fromCards, CardsVar toCards)
    {
        toCards.value = new Cards();

        toCards.value.FreshDeck(false);

        Cards sortedCards = new Cards();
        for (int fi = 0; fi < fromCards.value.Count; ++fi)
        {
            for (int ti = 0; ti < toCards.value.Count; ++ti)
            {
                if (fromCards.value[fi].value == toCards.value[ti].value
                    && fromCards.value[fi].suit == toCards.value[ti].suit)
                {
                    toCards.value[ti].SetState(fromCards.value[fi].cardState);
                    sortedCards.Add(toCards.value.Take(ti));
                    break;
                }
            }
        }

        toCards.value.Clear();
        toCards.value = sortedCards;
    }

    /// <summary>
    /// Redraws the left hand (cards already moved) after each skeleton update. Nothing is shown at
    /// index zero; the full pile is shown near the end, and otherwise only the buckets up to the
    /// proportional fill. Each bucket gets a plain, injog, outjog or combined variant; skin arrays
    /// are read from the end, so bucket 0 uses the last name.
    /// </summary>
    void SkinLeftUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_leftHandSkeleton.Skeleton;
        var cardCount = m_deck.value.Count;
        skeleton.Skin.Clear();

        if (m_cardShuffleIndex <= 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftEmptySkin));
        }
        else if (m_cardShuffleIndex >= m_deck.value.Count - 1)
        {
            // Near the end every bucket is drawn, with the variant chosen from the jog lists only.
            for (int i = 0; i < m_settings.m_cardsLeftSkin.Length; ++i)
            {
                if (m_injogList.Contains(i) && m_outjogList.Contains(i))
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogOutjogSkin[m_settings.m_cardsLeftInjogOutjogSkin.Length - 1 - i]));
                    continue;
                }
                if (m_injogList.Contains(i))
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[m_settings.m_cardsLeftInjogSkin.Length - 1 - i]));
                    continue;
                }
                if (m_outjogList.Contains(i))
                {

                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftOutjogSkin[m_settings.m_cardsLeftOutjogSkin.Length - 1 - i]));
                    continue;
                }
                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[m_settings.m_cardsLeftSkin.Length - 1 - i]));
            }
        }
        else
        {
            var bucketLimit = m_settings.m_cardsLeftSkin.Length;
            // Fill bucket from progress: with 8 skins, 52 cards and index 13, InverseLerp gives
            // 0.25, 8 × 0.25 = 2, CeilToInt gives 2, minus 1 gives 1, so buckets 0 and 1 are
            // drawn.
            var index = Mathf.CeilToInt(bucketLimit * Mathf.InverseLerp(0f, cardCount, m_cardShuffleIndex)) - 1;

            for (var i = 0; i <= index; ++i)
            {
                if (m_injogList.Contains(i) && m_outjogList.Contains(i))
                {
                    // Looks for the first recorded position equal to the bucket number i; when
                    // none matches, entry 0 is used, which exists because Contains(i) proved the
                    // parallel list is non-empty.
                    int injogCardIndex = 0;
                    int outjogCardIndex = 0;
                    for (int ci = 0; ci < m_injogCardPosition.Count; ++ci)
                    {
                        if (m_injogCardPosition[ci] == i)
                        {
                            injogCardIndex = ci;
                            break;
                        }
                    }
                    for (int ci = 0; ci < m_outjogCardPosition.Count; ++ci)
                    {
                        if (m_outjogCardPosition[ci] == i)
                        {
                            outjogCardIndex = ci;
                            break;
                        }
                    }

                    // Lower buckets always use the injog-then-outjog skin; on the top bucket the
                    // order follows which of the two matched positions is larger.
                    if(i != index)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogOutjogSkin[m_settings.m_cardsLeftInjogOutjogSkin.Length - 1 - i]));
                    }
                    else if(i == index)
                    {
                        if (m_injogCardPosition[injogCardIndex] > m_outjogCardPosition[outjogCardIndex])
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogOutjogSkin[m_settings.m_cardsLeftInjogOutjogSkin.Length - 1 - i]));
                        }
                        else
                        {
                            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftOutjogInjogSkin[m_settings.m_cardsLeftOutjogInjogSkin.Length - 1 - i]));
                        }
                    }
                    

                    // When the jog on the top bucket is already behind the shuffle index, the next
                    // bucket's plain skin is added too. The i <= bucketLimit - 2 test keeps i + 1
                    // inside the plain skin array.
                    int maxPosition = m_injogCardPosition[injogCardIndex] > m_outjogCardPosition[outjogCardIndex] ? m_injogCardPosition[injogCardIndex] : m_outjogCardPosition[outjogCardIndex];
                    if(maxPosition < m_cardShuffleIndex && i == m_injogList[injogCardIndex] && m_injogList[injogCardIndex] == index && i <= bucketLimit - 2)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketLimit - 1 - (i + 1)]));
                    }

                    continue;
                }
                else if (m_injogList.Contains(i))
                {
                    int injogCardIndex = 0;
                    for (int ci = 0; ci < m_injogCardPosition.Count; ++ci)
                    {
                        if (m_injogCardPosition[ci] == i)
                        {
                            injogCardIndex = ci;
                            break;
                        }
                    }

                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[m_settings.m_cardsLeftInjogSkin.Length - 1 - i]));
                    // Same one-bucket extension as the combined case, for an injog alone.
                    if (m_injogCardPosition[injogCardIndex] < m_cardShuffleIndex && i == m_injogList[injogCardIndex] && m_injogList[injogCardIndex] == index && i <= bucketLimit - 2)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketLimit - 1 - (i + 1)]));
                    }


                    continue;
                }
                if (m_outjogList.Contains(i))
                {
                    int outjogCardIndex = 0;
                    for (int ci = 0; ci < m_outjogCardPosition.Count; ++ci)
                    {
                        if (m_outjogCardPosition[ci] == i)
                        {
                            outjogCardIndex = ci;
                            break;
                        }
                    }

                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftOutjogSkin[m_settings.m_cardsLeftOutjogSkin.Length - 1 - i]));
                    // Same one-bucket extension, for an outjog alone.
                    if (m_outjogCardPosition[outjogCardIndex] < m_cardShuffleIndex && i == m_outjogList[outjogCardIndex] && m_outjogList[outjogCardIndex] == index && i <= bucketLimit - 2)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketLimit - 1 - (i + 1)]));
                    }


                    continue;
                }
                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketLimit - 1 - i]));
            }
        }

        

        // Resetting slots and re-applying the animation state makes the new attachments visible in
        // this frame rather than the next.
        skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Redraws the right hand (cards still to move) after each skeleton update, on top of the
    /// player skin. Its scale uses Count - 1 and leaves the last three right skins out of the
    /// proportional buckets, unlike the left hand.
    /// </summary>
    void SkinRightUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_rightHandSkeleton.Skeleton;
        var cardCount = m_deck.value.Count - 1;
        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSkin);

        //set baseline cards attachments during only the first pass
        if (m_cardShuffleIndex <= 0)
        {
            // At the start of the first pass the full pile is shown as every right skin except the
            // last three.
            if (!m_firstPartShuffle)
            {

                for (int i = 0; i < m_settings.m_cardsRightSkin.Length - 3; ++i)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[i]));
                }
            }
            else
            {
                // At the start of the second pass the gap skins stand in for the plain ones at the
                // buckets of first-pass outjogs. This needs at least two gaps: the first gap
                // bucket marks one bucket and every later one marks that bucket and the next.
                var cardGapList = new List<int>();

                for (int i = 0; i < m_settings.m_cardsRightSkin.Length; ++i)
                {
                    if(m_gapList.Contains(i) && m_gapList.Count > 1)
                    {
                        if(m_gapList[0] == i)
                        {
                            cardGapList.Add(i);
                        }
                        else
                        {
                            for(int j = 0; j < 2; j++)
                            {
                                cardGapList.Add(i + j);
                            }
                        }
                        
                    }
                    for (int k = 0; k < cardGapList.Count; k++)
                    {
                        Debug.Log(cardGapList[k]);
                    }

                    // While a move animates, the plain skin is drawn even where a gap would be.
                    if (cardGapList.Contains(i) && !m_animationPlay)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[m_settings.m_cardsRightGapSkin.Length - 1 - i]));
                    }
                    else
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[m_settings.m_cardsRightSkin.Length - 1 - i]));
                    }
                }
            }

        }
        //set all cards attachments once the final animation has played
        else if (m_cardShuffleIndex >= m_deck.value.Count)
        {
            // Once the whole deck has been moved (after a drop or the final cut), the right hand
            // is empty.
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightEmptySkin));
        }
        else
        {
            // Example with 11 right skins and 52 cards at index 26: bucketLimit is 8,
            // InverseLerp(0, 51, 26) ≈ 0.51, 8 × 0.51 ≈ 4.08, CeilToInt gives 5, minus 1 gives 4,
            // and the clamp keeps it within 1..8.
            var bucketLimit = m_settings.m_cardsRightSkin.Length - 3;

            var index = Mathf.CeilToInt(bucketLimit * Mathf.InverseLerp(0f, cardCount, m_cardShuffleIndex)) - 1;
            index = Mathf.Clamp(index, 1, bucketLimit);

            //add attachments to remain in the cardList while animation is being played
            bool stackIsHeld = m_stackedCardNumber > 0 && m_firstPartShuffle;
            // Gaps are drawn in the middle of a pass only in the second pass, once stacked cards
            // exist, and with at least two recorded gaps. The first entry adds bucket 0 itself;
            // later entries add their bucket and the one after.
            List<int> cardGapList = new List<int>();

            if (stackIsHeld && m_gapList.Count > 1)
            {
                for(int i = 0; i < m_gapList.Count; i++)
                {
                    if(i == 0)
                    {
                        cardGapList.Add(i);
                    }
                    else
                    {
                        for(int j = 0; j < 2; j++)
                        {
                            cardGapList.Add(m_gapList[i] + j);
                        }
                    }
                }
            }
            //remove values after the shuffle index to get most upto date version of the active deck
            if (!stackIsHeld)
            {
                // Draws the skins from bucketLimit - 1 down to index - 1; with bucketLimit 8 and
                // index 4 that is skins 7, 6, 5, 4 and 3, so the pile shrinks as the index grows.
                for (int i = 0; i <= bucketLimit - 1 - (index - 1); i++)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[bucketLimit-1-i]));
                }
            }
            else
            {

                // With a held stack, index + 3 pieces are drawn, each either a gap skin or a plain
                // skin whose number the clamp keeps from going below zero.
                for (int i = 0; i < index + 3; ++i)
                {
                    if (cardGapList.Contains(i))
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[bucketLimit - 1 - i]));
                    }
                    else
                    {
                        var currentBucket = Mathf.Clamp(bucketLimit - 1 - i, 0, m_settings.m_cardsRightSkin.Length); 
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[currentBucket]));
                    }
                }
            }
            
        }
        //add an injog addition attachment to the gap between cards
        if (m_injogAddskin == true)
        {
            // During injog and outjog animations an extra piece shows the card sticking out of the
            // pile.
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[0]));
        }

        skeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(skeleton);
    }

    #endregion

    #region Shuffle Sequence

    /// <summary>
    /// First pass. Polls input once per frame, runs at most one move per gesture and waits for each
    /// move's coroutine before polling again. Timing starts only after the "start" phase completes,
    /// and the pass ends near the deck's end or on an overlapping block move.
    /// </summary>
    IEnumerator ShuffleSequence()
    {

        
        // Queues empty animations on track 0 so both hands start from a neutral pose.
        m_leftHandAnimState.AddEmptyAnimation(0, 0f, 0);
        m_rightHandAnimState.AddEmptyAnimation(0, 0f, 0);

        yield return m_settings.techPhaseController.CompletedPhase("start");
        suspicionSystem.StartTiming();


        // Latch so one held gesture triggers a single move. With a controller it is released by a
        // tap while no d-pad direction is held. With a pointer it is released as soon as the
        // pointer is up, and Reset clears the gesture flags.
        bool press = false;

        while (true)
        {
            m_packShuffle = false;
            m_singleShuffle = false;

            if (m_controllerInputDevice)
            {
                //controller input method
                if (!press)
                {
                    if (m_input.SwipeRight || m_input.ControllerDpadPressEast)
                    {
                        press = true;
                        // Only the first right gesture after a recorded injog makes an injog;
                        // after that, right gestures act as single-card moves. An injog made at
                        // index zero is not recorded, so it does not block another one.
                        if (m_injogCardPosition.Count == 0)
                        {
                            if(m_settings.m_tutorialPrompt.value == "outjog")
                            {
                                // Any move dismisses an "outjog" tutorial prompt that
                                // RefreshHandStackUI may have shown.
                                m_settings.m_tutorialPrompt.value = "";
                            }
                            yield return StartCoroutine(InjogShuffle());
                        }
                        else
                        {
                            m_singleShuffle = true;
                        }
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeLeft || m_input.ControllerDpadPressWest)
                    {
                        press = true;
                        if (m_outjogCardPosition.Count == 0)
                        {

                            if (m_settings.m_tutorialPrompt.value == "outjog")
                            {
                                m_settings.m_tutorialPrompt.value = "";
                            }
                            yield return StartCoroutine(OutjogShuffle());
                        }
                        else
                        {
                            m_singleShuffle = true;
                        }
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeDown || m_input.ControllerDpadPressSouth)
                    {
                        press = true;
                        m_packShuffle = true;
                    }
                   
                }
                if (!press)
                {
                    if (m_input.SwipeTop || m_input.ControllerDpadPressNorth)
                    {
                        press = true;
                        m_singleShuffle = true;
                    }
                }
                // The controller latch releases only on a plain tap, so a d-pad direction still
                // held cannot fire again.
                if (press && m_input.Tap && !m_input.ControllerDpadPressEast && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth && !m_input.ControllerDpadPressWest)
                {
                    press = false;
                }
                
            }
            else
            {
                //normal input method
                if (!press && !m_input.PointerTouch && m_input.Tap)
                {
                    // A tap alone is a single-card move; PointerTouch must be false, so gestures
                    // are taken after release.
                    press = true;
                    m_singleShuffle = true;
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeRight)
                {
                    press = true;

                    if (m_injogCardPosition.Count == 0)
                    {

                        if (m_settings.m_tutorialPrompt.value == "outjog")
                        {
                            m_settings.m_tutorialPrompt.value = "";
                        }
                        yield return StartCoroutine(InjogShuffle());
                    }
                    else
                    {
                        m_singleShuffle = true;
                    }
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeLeft)
                {
                    press = true;
                    if (m_outjogCardPosition.Count == 0)
                    {
                        if (m_settings.m_tutorialPrompt.value == "outjog")
                        {
                            m_settings.m_tutorialPrompt.value = "";

                        }
                        yield return StartCoroutine(OutjogShuffle());
                    }
                    else
                    {
                        m_singleShuffle = true;
                    }
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                {
                    press = true;
                    m_packShuffle = true;
                }
                // Pointer gestures are read after release, so the latch is cleared in the same
                // frame and Reset stops the same swipe being read twice.
                if (press && !m_input.PointerTouch)
                {
                    press = false;
                    m_input.Reset(); // Note: PointerTouch doesn't reset on pointer up :(
                }
            }

            // Block and single moves run after the gesture checks, so each iteration does at most
            // one of them along with any jog started above.
            if (m_packShuffle)
            {
                if(m_settings.m_tutorialPrompt.value == "outjog")
                {
                    m_settings.m_tutorialPrompt.value = "";
                }
                yield return StartCoroutine(PackCardShuffle());
            }
            if (m_singleShuffle)
            {
                if (m_settings.m_tutorialPrompt.value == "outjog")
                {
                    m_settings.m_tutorialPrompt.value = "";
                }
                yield return StartCoroutine(SingleCardShuffle());
            }

            //routine ending method
            if (m_cardShuffleIndex >= m_deck.value.Count - 2 || m_shuffleSectionOverlap == true)
            {
                // Going on to the second pass needs an outjog recorded and at least one stacked
                // card; otherwise the run ends as failed, and yield break stops this coroutine
                // after EndTechnique.
                m_shuffleSectionOverlap = false;
                if (m_outjogList.Count > 0 && m_stackedCardNumber != 0)
                {
                    
                    break;
                }
                else
                {
                    EndTechnique(true);
                    yield break;
                }
                
            }

            yield return null;
        }

        // Reached only through the break above.
        StartCoroutine(OrderDeckShuffle());
    }

    /// <summary>
    /// Drops the rest of the deck, pauses on the "first-pass" phase, squares the pile and clears
    /// jog marks. It then focuses the slot the initial top card should reach and runs the
    /// second-pass input loop, which ends through EndTechnique.
    /// </summary>
    IEnumerator OrderDeckShuffle()
    {
        bool press = false;

        var leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
        var rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        // The remaining cards are moved at the drop event; setting the index to Count makes the
        // right-hand skin empty.
        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);

        m_cardShuffleIndex = m_deck.value.Count;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        // A time scale of zero freezes both hands mid-animation until the phase controller lets
        // the sequence go on.
        leftTrack.TimeScale = rightTrack.TimeScale = 0;

        yield return m_settings.techPhaseController.CompletedPhase("first-pass");

        leftTrack.TimeScale = rightTrack.TimeScale = 1;

        yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);

        m_cardShuffleIndex = 0;
        m_deck.value.cardIndex = m_cardShuffleIndex;

        // Clears plain jog marks and turns TrackedAndInjog back into Tracked. The two checks can
        // run in sequence on one card, because a card cleared by the first no longer matches the
        // second.
        for (int i = 0; i < m_deck.value.Count; ++i)
        {
            
            if (m_deck.value[i].cardState == CardState.Injog)
            {
                m_deck.value[i].SetState(CardState.None);
            }

            if (m_deck.value[i].cardState == CardState.Outjog)
            {
                m_deck.value[i].SetState(CardState.None);
            }
            else if (m_deck.value[i].cardState == CardState.TrackedAndInjog)
            {
                m_deck.value[i].SetState(CardState.Tracked);
            }
        }
        // From the first outjog position to the end, every card loses its state, tracked cards
        // included. The break condition in ShuffleSequence ensures an outjog position exists.
        for(int i = m_outjogCardPosition[0]; i < m_deck.value.Count; ++i)
        {
            m_deck.value[i].SetState(CardState.None);
        }

        m_deckDisplay.UpdateDisplay(m_cardShuffleIndex, true);

        yield return new WaitForSpineAnimationComplete(rightTrack);

        yield return m_settings.techPhaseController.CompletedPhase("square");

        // Second-pass state starts here. The jog lists are cleared, but m_injogPosition and
        // m_outjogPosition keep their first-pass values, which PackCardShuffle mirrors.
        m_firstPartShuffle = true;
        m_injogList.Clear();
        m_outjogList.Clear();
        m_injogCardPosition.Clear();
        m_outjogCardPosition.Clear();

        // For each seat with a non-trivial constraint that the second card satisfies, it walks the
        // seats after it and focuses slot oi - 1 for each non-trivial seat the top card satisfies,
        // stopping at the first one it fails. The last call wins. Example with 2 seats, both
        // non-trivial: hi = 0 checks seat 1 (slot 0), then seat 0 (slot 1).
        int focussedSlot = -1;

        if (m_initialTopCard != null && m_initialSecondCard != null)
        {
            int seatCount = m_settings.m_activeTable.value.seats.Length;
            for (int hi = 0; hi < seatCount; ++hi)
            {
                if (m_stack.GetConstraint(hi).IsNonTrivial)
                {
                    if (!m_stack.GetConstraint(hi).IsSatisfiedByCard(m_initialSecondCard))
                        break;

                    for (int oi = 1; oi <= seatCount; ++oi)
                    {
                        var targetHi = (hi + oi) % seatCount;
                        if (m_stack.GetConstraint(targetHi).IsNonTrivial)
                        {

                            if (!m_stack.GetConstraint(targetHi).IsSatisfiedByCard(m_initialTopCard))
                                break;
                            //hi to oi - 1 inclusive
                            focussedSlot = oi - 1;

                            m_handStackUI.SetFocussedSlots(new int[] { focussedSlot });
                        }
                    }

                }
            }
        }


        bool hasUpdatedFocus = false;
        while (true)
        {
            // One-shot: when the initial top card reaches the focussed slot, the prompt switches
            // to "shuffle" and the focus is cleared.
            if (focussedSlot >= 0 && m_deck.value[focussedSlot, true] == m_initialTopCard && !hasUpdatedFocus)
            {
                hasUpdatedFocus = true;
                m_settings.m_tutorialPrompt.value = "shuffle";
                m_handStackUI.ClearFocussedSlots();
                RefreshHandStackUI();
            }

            m_packShuffle = false;
            m_singleShuffle = false;

            if (m_controllerInputDevice)
            {
                //controller input method
                if (!press)
                {
                    // Unlike the first pass, in the second pass right and left gestures always
                    // make an injog or an outjog.
                    if (m_input.SwipeRight || m_input.ControllerDpadPressEast)
                    {

                        if (m_settings.m_tutorialPrompt.value == "shuffle")
                        {
                            m_settings.m_tutorialPrompt.value = "";
                        }
                        press = true;
                        yield return StartCoroutine(InjogShuffle());
                       
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeLeft || m_input.ControllerDpadPressWest)
                    {
                        if (m_settings.m_tutorialPrompt.value == "shuffle")
                        {
                            m_settings.m_tutorialPrompt.value = "";
                        }
                        press = true;
                        yield return StartCoroutine(OutjogShuffle());
                        
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeDown || m_input.ControllerDpadPressSouth)
                    {
                        press = true;
                        m_packShuffle = true;
                    }
                    
                }
                if (!press)
                {
                    if (m_input.SwipeTop || m_input.ControllerDpadPressNorth)
                    {
                        press = true;
                        m_singleShuffle = true;
                    }
                }
                if (press && m_input.Tap && !m_input.ControllerDpadPressEast && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth && !m_input.ControllerDpadPressWest)
                {
                    press = false;
                }
            }
            else
            {
                //normal input method
                if (!press && !m_input.PointerTouch && m_input.Tap)
                {
                    press = true;
                    m_singleShuffle = true;
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeRight)
                {
                    if (m_settings.m_tutorialPrompt.value == "shuffle")
                    {
                        m_settings.m_tutorialPrompt.value = "";
                    }
                    press = true;
                    yield return StartCoroutine(InjogShuffle());
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeLeft)
                {
                    if (m_settings.m_tutorialPrompt.value == "shuffle")
                    {
                        m_settings.m_tutorialPrompt.value = "";
                    }
                    press = true;
                    yield return StartCoroutine(OutjogShuffle());
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                {

                    press = true;
                    m_packShuffle = true;

                }
                if (press && !m_input.PointerTouch)
                {
                    press = false;
                    m_input.Reset(); // Note: PointerTouch doesn't reset on pointer up :(
                }
            }

            if (m_packShuffle)
            {
                if (m_settings.m_tutorialPrompt.value == "shuffle")
                {
                    m_settings.m_tutorialPrompt.value = "";
                }
                yield return StartCoroutine(PackCardShuffle());
                // After a block move that brings the initial second card to the top, the
                // satisfying slots are focused instead.
                if (m_initialSecondCard != null && m_deck.value[0, true] == m_initialSecondCard)
                {
                    m_handStackUI.ClearFocussedSlots();
                    m_handStackUI.FocusSatisfyingSlots(true);
                    RefreshHandStackUI();
                }
            }
            if (m_singleShuffle)
            {

                if (m_settings.m_tutorialPrompt.value == "shuffle")
                {
                    m_settings.m_tutorialPrompt.value = "";
                }

                yield return StartCoroutine(SingleCardShuffle());
            }

            // The second pass ends on the same conditions as the first, but always proceeds to the
            // end phase.
            if (m_cardShuffleIndex >= m_deck.value.Count - 2 || m_shuffleSectionOverlap == true)
            {
                break;
            }

            yield return null;
        }

        yield return m_settings.techPhaseController.CompletedPhase("second-pass");

        // The run counts as failed if no injog was recorded during the second pass.
        EndTechnique(m_injogList.Count == 0);
    }

    /// <summary>
    /// Ends the run. Failure is flagged when failRun is set or when the final order fails the stack
    /// constraints, and the flag is only ever set here, never cleared. It stops all coroutines and
    /// starts EndingShuffleSequence; both callers return right after this call.
    /// </summary>
    public void EndTechnique(bool failRun = false)
    {
        StopAllCoroutines();
        preventRightButtonDisplayVar.value = true;
        suspicionSystem.StopTiming();

   
        if (failRun)
        {
            if ((failedTechniqueVar != null) && (!failedTechniqueVar.value))
            {
                failedTechniqueVar.value = true;
            }
            // A failed run shows blank cards from the current index instead of tracking the deck.
            m_deckDisplay.trackedDeck = false;

            m_deckDisplay.ShowAllBlankCards(m_cardShuffleIndex, true);

        }

        // The constraint check runs even on a run that did not fail, so a run can still be flagged
        // as failed by the final card order.
        if (!m_stack.IsSatisfiedBy(m_deck.value, CardState.None))
        {
            if ((failedTechniqueVar != null) && (!failedTechniqueVar.value))
            {
                failedTechniqueVar.value = true;
            }
        }

        m_input.Deactivate();

        StartCoroutine(EndingShuffleSequence());


    }

    #endregion

    #region Shuffle Types

    /// <summary>
    /// Moves one card to the back, then updates stacks. First, new Stacked marks are added after
    /// each tracked card, if m_validMove allows it. Then stacks whose window has fallen fully
    /// behind the index with no Tracked or jogged card in it are cleared.
    /// </summary>
    IEnumerator SingleCardShuffle()
    {

        var handCycleIndex = m_settings.m_rightShuffleAnim.Length;
        // Example with 6 right animations, 52 cards and index 20: InverseLerp(0, 51, 20) ≈ 0.39, 6
        // × 0.39 ≈ 2.35, CeilToInt gives 3, minus 1 gives 2; the second pass plays one bucket
        // earlier.
        var bucket = Mathf.CeilToInt(handCycleIndex * Mathf.InverseLerp(0f, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;
        bucket = Mathf.Clamp(bucket, 0, handCycleIndex - 1);

        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[(m_firstPartShuffle) ? Mathf.Clamp(bucket - 1, 0, handCycleIndex) : bucket], false);

        // The deck change waits for the transfer-down event so it lines up with the hand
        // animation.
        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);

        ++m_cardShuffleIndex;
        m_deck.value.cardIndex = m_cardShuffleIndex;

        //reset the tracked card stack
        for (int i = 0; i < m_cardShuffleIndex; ++i)
        {
            // For each tracked card behind the index, the cards after it inside a window of
            // m_resetCardCount become Stacked. This stops at the deck end, the shuffle index, the
            // first outjog or a false m_validMove, and skips cards that already have a state.
            // Example: count 3, tracked card at 5, index 8: j = 5 is skipped, 6 and 7 become
            // Stacked, and 8 stops the loop.
            if (m_deck.value[i].cardState == CardState.Tracked || m_deck.value[i].cardState == CardState.TrackedAndInjog)
            {
                for (int j = i; j < i + m_settings.m_resetCardCount.value; ++j)
                {
                    if (j >= m_deck.value.Count)
                    {
                        break;
                    }
                    if(j >= m_cardShuffleIndex)
                    {
                        break;
                    }

                    if (m_outjogCardPosition.Count > 0 && m_outjogCardPosition[0] <= j)
                    {
                        break;
                    }

                    if (m_deck.value[j].cardState != CardState.None)
                    {
                        continue;
                    }

                    if (m_validMove != true)
                    {
                        break;
                    }

                    m_deck.value[j].SetState(CardState.Stacked);

                    if (m_firstPartShuffle == false)
                    {
                        m_stackedCardNumber++;
                    }

                }
            }
        }
        //remove the tracked card stack if invalid from reversed list
        List<int> stackedCards = new List<int>();
        // Walks back from the newest card. A tracked card's stack survives while its window
        // i+1..i+count still reaches the index or holds a Tracked or Outjog card (also Injog in
        // the second pass); otherwise the collected cards are reset. Example: count 3, tracked at
        // 5, cards 6 to 8 Stacked: the stack is kept up to index 8 and cleared once the index
        // reaches 9.
        for (int i = m_cardShuffleIndex - 1; i >= 0; --i)
        {

            if (m_deck.value[i].cardState == CardState.Tracked || m_deck.value[i].cardState == CardState.TrackedAndInjog)
            {
                var isInvalidStack = true;
                stackedCards.Add(i);

                for (int j = i + 1; j <= i + m_settings.m_resetCardCount.value; ++j)
                {
                    if (m_firstPartShuffle == false)
                    {
                        if (j >= m_cardShuffleIndex)
                        {
                            isInvalidStack = false;
                            break;
                        }
                        if (m_deck.value[j].cardState == CardState.Tracked || m_deck.value[j].cardState == CardState.Outjog)
                        {
                            isInvalidStack = false;
                            break;
                        }
                    }
                    else if (m_firstPartShuffle == true)
                    {
                        if (j >= m_cardShuffleIndex)
                        {
                            isInvalidStack = false;
                            break;
                        }
                        if (m_deck.value[j].cardState == CardState.Tracked || m_deck.value[j].cardState == CardState.Outjog || m_deck.value[j].cardState == CardState.Injog)
                        {
                            isInvalidStack = false;
                            break;
                        }
                    }
                    // Collects Stacked cards from the window, or every window card when the
                    // tracked card itself carries a jog mark.
                    if (m_deck.value[j].cardState == CardState.Stacked || m_deck.value[j].cardState == CardState.Stacked || m_deck.value[i].cardState == CardState.TrackedAndInjog|| m_deck.value[i].cardState == CardState.TrackedAndOutjog)
                    {
                        stackedCards.Add(j);
                    }
                }
                if (isInvalidStack)
                {
                    // Resetting strips only the stack part: Stacked and Tracked become None, while
                    // the combined states fall back to their plain jog mark.
                    for (int k = 0; k < stackedCards.Count; ++k)
                    {
                        if (m_deck.value[stackedCards[k]].cardState == CardState.Stacked || m_deck.value[stackedCards[k]].cardState == CardState.Tracked)
                        {
                            m_deck.value[stackedCards[k]].SetState(CardState.None);
                        }
                        else if (m_deck.value[stackedCards[k]].cardState == CardState.TrackedAndInjog)
                        {
                            m_deck.value[stackedCards[k]].SetState(CardState.Injog);
                        }
                        else if (m_deck.value[stackedCards[k]].cardState == CardState.TrackedAndOutjog)
                        {
                            m_deck.value[stackedCards[k]].SetState(CardState.Outjog);
                        }
                    }
                }
                if (m_outjogCardPosition.Count > 0 && m_outjogCardPosition[0] < i)
                {
                    // A tracked card past the first outjog also loses its state once its whole
                    // window is behind the index.
                    if (i + m_settings.m_resetCardCount.value <= m_cardShuffleIndex)
                    {
                        //reset the tracked card immediately after the gap is removed
                        m_deck.value[i].SetState(CardState.None);
                    }

                }
                stackedCards.Clear();
            }
        }

        // Listeners are notified only once, after every state change for this move.
        m_deck.Raise();



        RefreshHandStackUI();
        m_animationPlay = false;
        yield return m_settings.techPhaseController.CompletedPhase("single");

    }

    /// <summary>
    /// Marks the deck's last card with an injog state, keeping its tracked part, then moves one
    /// card. At a non-zero index it records the bucket and position, and updates m_injogPosition
    /// from the first recorded injog.
    /// </summary>
    IEnumerator InjogShuffle()
    {
        // An injog at index zero still animates and changes card state, but is not recorded in the
        // lists.
        var validInjog = m_cardShuffleIndex != 0;

        var handCycleIndex = m_settings.m_rightShuffleAnim.Length;
        // This bucket scales by Count rather than Count - 1, so it can differ by one from
        // SingleCardShuffle's bucket at the same index.
        var bucket = Mathf.CeilToInt(handCycleIndex * Mathf.InverseLerp(0f, m_deck.value.Count, m_cardShuffleIndex)) - 1;
        bucket = Mathf.Clamp(bucket, 0, handCycleIndex - 1);

        m_injogAddskin = true;
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightInjogAnim, false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        if (validInjog)
        {
            m_injogList.Add(bucket);
            m_injogCardPosition.Add(m_cardShuffleIndex);
        }


        // A Tracked last card becomes TrackedAndInjog; any other state is replaced by Injog.
        if (m_deck.value[m_deck.value.Count - 1].cardState == CardState.Tracked)
        {
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.None);
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.TrackedAndInjog);
        }
        else
        {
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.Injog);
        }
        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);

        ++m_cardShuffleIndex;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();


        // In the first pass only the first recorded injog sets the position, because the Count - 1
        // test fails afterwards. In the second pass every valid injog re-reads the first entry and
        // blocks further stacking.
        if (validInjog && (m_injogPosition == m_deck.value.Count - 1) && (!m_firstPartShuffle))
        {
            m_injogPosition = m_injogCardPosition[0];
        }
        else if (validInjog && m_firstPartShuffle)
        {
            m_injogPosition = m_injogCardPosition[0];
            m_validMove = false;
        }

        m_injogAddskin = false;
        m_animationPlay = false;
        RefreshHandStackUI();



        // Counts every injog gesture, including unrecorded ones at index zero.
        if (m_settings.injogCountVar != null)
        {
            m_settings.injogCountVar.value++;
        }

        yield return m_settings.techPhaseController.CompletedPhase("injog");
    }

    /// <summary>
    /// Moves a block of cards to the back. By default the block holds 12 to 17 cards. In the second
    /// pass, the block lands the index just past the mirrored first-pass outjog or injog position.
    /// Losing the stack clears tracked and stacked marks across the deck.
    /// </summary>
    IEnumerator PackCardShuffle()
    {
        var handCycleIndex = m_settings.m_rightShuffleAnim.Length;
        var randomPack = Random.Range(12, 18);

        var stackLost = false;

        // Mirrored positions: with 52 cards and a first-pass outjog at 20, validOutjogPosition is
        // 51 - 20 = 31.
        var validOutjogPosition = m_deck.value.Count - 1 - m_outjogPosition;
        var validInjogPosition = m_deck.value.Count - 1 - m_injogPosition;

        // Second pass before the mirrored outjog: the block ends one past it (index 10 gives 32 -
        // 10 = 22 cards). With a jog already made in this pass the stack is lost; otherwise the
        // move allows stacking.
        if (m_firstPartShuffle && m_cardShuffleIndex <= validOutjogPosition)
        {
            randomPack = validOutjogPosition + 1 - m_cardShuffleIndex;
            if (m_outjogCardPosition.Count > 0 || m_injogCardPosition.Count > 0)
            {
                stackLost = true;
            }
            else
            {
                m_validMove = true;
            }
        }
        else if (m_firstPartShuffle && m_cardShuffleIndex <= validInjogPosition)
        {
            // Before the mirrored injog, the block ends two past that position.
            randomPack = validInjogPosition + 2 - m_cardShuffleIndex;

        }
        else if (m_firstPartShuffle && m_validMove && m_cardShuffleIndex > (m_deck.value.Count - 1) - m_initialCutPosition)
        {
            m_validMove = false;
            stackLost = true;
        }

        // The limited first cut applies only to a block move at index 0 or 1 in the first pass.
        var cutShuffleLimiter = (m_cardShuffleIndex == 0 || m_cardShuffleIndex == 1) && (!m_firstPartShuffle);
        // The first block of the first pass takes its size from the configured initial range
        // instead of the default.
        if(!m_firstPartShuffle && m_cardShuffleIndex == 0)
        {
            m_initialStackShuffleCardNumber = m_settings.m_initialShuffleSize.Random();
            randomPack = m_initialStackShuffleCardNumber;
        }

        // Trimming a block that would pass the last card always leaves index + pack equal to Count
        // - 1. The check below then ends the pass instead of moving. Example with 52 cards, index
        // 45 and pack 12: the overlap is 57 - 51 = 6, the pack becomes 6 and the pass ends.
        if (m_cardShuffleIndex + randomPack > m_deck.value.Count - 1)
        {
            var cardOverlap = m_cardShuffleIndex + randomPack - (m_deck.value.Count - 1);
            if (randomPack - cardOverlap > 0)
            {
                randomPack -= cardOverlap;
            }
        }

        if (m_cardShuffleIndex + randomPack >= m_deck.value.Count - 1)
        {
            m_shuffleSectionOverlap = true;
            yield break;
        }

        // The animation bucket comes from where the block will land, scaled by Count.
        var outjogBucket = Mathf.CeilToInt(handCycleIndex * Mathf.InverseLerp(0f, m_deck.value.Count, m_cardShuffleIndex + randomPack)) - 1;
        outjogBucket = Mathf.Clamp(outjogBucket, 0, handCycleIndex - 1);
        //setting up the first injog - limited case
        if (cutShuffleLimiter && (m_deck.value[m_deck.value.Count - 1].cardState == CardState.Tracked))
        {
            // Limited first cut with a tracked last card: that card is marked as injogged at the
            // landing position, which also becomes m_injogPosition and the first cut position, and
            // stacking is allowed.
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.None);
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.TrackedAndInjog);
            m_injogList.Add(outjogBucket);
            m_injogCardPosition.Add(m_cardShuffleIndex + randomPack);
            m_injogPosition = m_injogCardPosition[0];
            m_initialCutPosition = m_injogPosition;
            m_validMove = true; 
        }

        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[outjogBucket], false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);
   
        m_cardShuffleIndex += randomPack;

        // In the first pass, stacking stays allowed only for the block that lands exactly on
        // m_injogPosition, as the limited cut does; any later block clears it. In both passes a
        // lost stack strips every Tracked and Stacked mark in the deck.
        if((m_validMove && m_cardShuffleIndex != m_injogPosition && m_firstPartShuffle != true) || stackLost == true)
        {
            m_validMove = false;
            foreach (Card _card in m_deck.value)
            {
                if ((_card.cardState == CardState.Tracked)|| (_card.cardState == CardState.Stacked))
                {
                    _card.SetState(CardState.None);

                }
                else if (_card.cardState == CardState.TrackedAndInjog)
                {
                    _card.SetState(CardState.Injog);

                }
                else if (_card.cardState == CardState.TrackedAndOutjog)
                {
                    _card.SetState(CardState.Outjog);

                }
            }
        }

       

        // The index is published after the state reset, so one Raise carries both.
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        RefreshHandStackUI();

        m_animationPlay = false;

        yield return m_settings.techPhaseController.CompletedPhase("pack");
    }

    /// <summary>
    /// Outjog version of InjogShuffle: same marking, recording and index-zero rule. It reuses
    /// m_injogAddskin for the extra skin piece and also records first-pass gap buckets.
    /// </summary>
    IEnumerator OutjogShuffle()
    {
        var validOutjog = m_cardShuffleIndex != 0;

        var handCycleIndex = m_settings.m_rightShuffleAnim.Length;
        var bucket = Mathf.CeilToInt(handCycleIndex * Mathf.InverseLerp(0f, m_deck.value.Count, m_cardShuffleIndex)) - 1;
        bucket = Mathf.Clamp(bucket, 0, handCycleIndex - 1);

        m_injogAddskin = true;
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightOutjogAnim, false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        if (validOutjog)
        {
            m_outjogList.Add(bucket);
            m_outjogCardPosition.Add(m_cardShuffleIndex);
        }

        


        if (m_deck.value[m_deck.value.Count - 1].cardState == CardState.Tracked)
        {
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.None);
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.TrackedAndOutjog);
        }
        else
        {
            m_deck.value[m_deck.value.Count - 1].SetState(CardState.Outjog);
        }
        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);

        ++m_cardShuffleIndex;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();
        

        if (validOutjog && (m_outjogPosition == m_deck.value.Count - 1) && (!m_firstPartShuffle))
        {
            m_outjogPosition = m_outjogCardPosition[0];

            // Gap buckets feed SkinRightUpdate's second-pass drawing and are added only once each.
            if (!m_gapList.Contains(bucket))
            {
                m_gapList.Add(bucket);
            }
            m_validMove = false;
        }
        else if (validOutjog && m_firstPartShuffle)
        {
            m_outjogPosition = m_outjogCardPosition[0];
            m_outjogPosition = m_outjogCardPosition[0];
            m_validMove = false;

        }

        m_injogAddskin = false;
        m_animationPlay = false;
        RefreshHandStackUI();

        // Every outjog in the second pass, or any first-pass outjog after the first recorded one,
        // adds the configured suspicion penalty.
        if (m_firstPartShuffle || m_outjogCardPosition.Count > 1)
        {
            suspicionSystem.Mistake(m_settings.extraOutjogSuspicionPenalty);
        }

        yield return m_settings.techPhaseController.CompletedPhase("outjog");
    }

    #endregion

    #region Ending Sequence

    /// <summary>
    /// Ending. It waits for the "begin-end" phase and the current hand animation. If cards remain,
    /// it drops them and then cuts the deck, either at the earliest jog position when stacked cards
    /// exist or at a random depth. It finishes the "end" phase and disables the component.
    /// </summary>
    IEnumerator EndingShuffleSequence()
    {
        yield return m_settings.techPhaseController.CompletedPhase("begin-end");

        m_endingTechnique = true;

        // Waits so the final cut does not replace a hand animation that is still playing.
        if (m_rightHandAnimState.Tracks.Count > 0 && !m_rightHandAnimState.GetCurrent(0).IsComplete)
        {
            yield return new WaitForSpineAnimationComplete(m_rightHandAnimState.GetCurrent(0));
        }

        if (m_cardShuffleIndex != m_deck.value.Count)
        {
            m_firstPartShuffle = false; // Always exit the cannonical order state.

            m_leftHandAnimState.SetAnimation(0, m_settings.m_leftFinalCutAnim, false);
            var rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightFinalCutAnim, false);

            yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);

            m_cardShuffleIndex = m_deck.value.Count;
            m_deck.value.cardIndex = m_cardShuffleIndex;

            m_deck.Raise();
            RefreshHandStackUI();

            yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);
            int randomCut;

            // With stacked cards, the cut point is 3 before the earliest recorded jog. Example:
            // injog at 20, outjog at 30, so randomCut is 17 and CutBackDeck receives 20.
            if (m_injogCardPosition.Count > 0 && m_outjogCardPosition.Count > 0 && m_stackedCardNumber > 0)
            {

                if(m_injogCardPosition[0] < m_outjogCardPosition[0])
                {
                    randomCut = m_injogCardPosition[0] - 3;
                }
                else
                {
                    randomCut = m_outjogCardPosition[0] - 3;
                }
            }
            else if ((m_injogCardPosition.Count > 0) && (m_outjogCardPosition.Count == 0) && m_stackedCardNumber > 0)
            {
                randomCut = m_injogCardPosition[0] - 3;
            }
            else if ((m_outjogCardPosition.Count > 0) && (m_injogCardPosition.Count == 0) && m_stackedCardNumber > 0)
            {
                randomCut = m_outjogCardPosition[0] - 3;
            }
            else
            {
                // Without a stack, the cut point is 18 to 39, passed to CutBackDeck as 21 to 42.
                randomCut = Random.Range(18, 40);
            }
            //reset all game info for each card after a fully random pile
            for (int i = 0; i < m_deck.value.Count; ++i)
            {
                // Same jog clean-up as after the first-pass drop; TrackedAndOutjog is left
                // unchanged here too.
                if (m_deck.value[i].cardState == CardState.Injog)
                {
                    m_deck.value[i].SetState(CardState.None);
                }

                if (m_deck.value[i].cardState == CardState.Outjog)
                {
                    m_deck.value[i].SetState(CardState.None);
                }
                else if (m_deck.value[i].cardState == CardState.TrackedAndInjog)
                {
                    m_deck.value[i].SetState(CardState.Tracked);
                }
            }

            m_deck.value.CutBackDeck(randomCut + 3);

            // The index is shown at the cut point until the right animation completes, then set to
            // the full count so both hands show the finished deck.
            m_cardShuffleIndex = randomCut;
            m_deck.value.cardIndex = m_cardShuffleIndex;

            m_deck.Raise();

            yield return new WaitForSpineAnimationComplete(rightTrack);

            m_cardShuffleIndex = m_deck.value.Count;
            m_deck.value.cardIndex = m_cardShuffleIndex;

            m_deck.Raise();
           

         
        }

        // Waiting one frame lets the skin callbacks draw the final state before the "end" phase.
        yield return null;

        yield return m_settings.techPhaseController.CompletedPhase("end");

        Debug.Log("##### IS SATISFIED?!?!?!?!?! " + m_stack.IsSatisfiedBy(m_deck.value, CardState.None));

        enabled = false;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Chooses the deck range or start index the hand-stack UI evaluates for the current phase. The
    /// first pass shows the range between the injog and the shuffle index or outjog, and may raise
    /// the "outjog" tutorial prompt. The second pass offsets by the first-pass positions until a
    /// jog is made, then evaluates from the earliest jog position.
    /// </summary>
    private void RefreshHandStackUI()
    {
        if (m_endingTechnique)
        {
            m_handStackUI.RefreshWithCardIndex(m_deck, m_injogPosition);
            return;
        }
        if (!m_firstPartShuffle)
        {

            // The upper end stops at the first-pass outjog once one is recorded; until then the
            // Count - 1 value lets the shuffle index decide.
            var upper = Mathf.Min(m_cardShuffleIndex, m_outjogPosition);

            // The range starts one card before the recorded injog once the index has reached it,
            // and at 0 before that.
            int focussedSlot = (m_injogPosition <= m_cardShuffleIndex) ? m_injogPosition - 1 : 0;

            int injogWindow = 2 * (m_settings.m_activeTable.value.seats.Length - 1);
            int satisfyingHand = upper - focussedSlot;

            // Prompts "outjog" when the range is one longer than the injog window and the outjog
            // position is still ahead. Example with 4 seats: the window is 6, so an injog at 10
            // gives start 9, and an upper end of 16 gives 7 = 6 + 1.
            bool updateTutorial = (satisfyingHand == (injogWindow + 1));
            bool outjogRemains = (m_outjogPosition > m_cardShuffleIndex);

            if ((m_initialTopCard != null) && (m_initialSecondCard != null) && (updateTutorial && outjogRemains))
            {
                m_settings.m_tutorialPrompt.value = "outjog";
                m_handStackUI.ClearFocussedSlots();
            }



            m_handStackUI.RefreshRange(m_deck, focussedSlot, upper);

            return;
        }

        if (m_injogCardPosition.Count <= 0 && m_outjogCardPosition.Count <= 0)
        {

            // Second pass before any jog: the range is offset by the first-pass positions while
            // the offset stays inside the deck, otherwise evaluation starts from the shuffle
            // index.
            if (m_cardShuffleIndex + m_injogPosition <= m_deck.value.Count)
            {
                m_handStackUI.RefreshRange(m_deck, m_cardShuffleIndex + m_injogPosition - 1, Mathf.Min(m_cardShuffleIndex + m_outjogPosition, m_deck.value.Count));
            }
            else
            {
                m_handStackUI.RefreshWithCardIndex(m_deck.value, m_cardShuffleIndex);
            }
            return;
        }

        if (m_outjogCardPosition.Count == 0)
        {
            m_handStackUI.RefreshWithCardIndex(m_deck.value, m_injogPosition);
            return;
        }
        if (m_injogCardPosition.Count == 0)
        {
            m_handStackUI.RefreshWithCardIndex(m_deck.value, m_outjogPosition);
            return;
        }

        // With both jog kinds recorded, evaluation starts at the earlier of the two positions.
        m_handStackUI.RefreshWithCardIndex(m_deck.value, Mathf.Min(m_injogPosition, m_outjogPosition));

    }

    /// <summary>
    /// Hint toggles switch the constraint display and redraw; a reset event restarts the run from
    /// the snapshot through ResetTechnique.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == m_settings.isShowingHintUI)
        {
            m_handStackUI.ConstraintDisplayMode = m_settings.isShowingHintUI ? ConstraintDisplayMode.Normal : ConstraintDisplayMode.Mystery;
            RefreshHandStackUI();
        }
        else if (raisedEvent == m_settings.m_resetTechnique)
        {
            
            ResetTechnique();
        }
    }

    #endregion
}
