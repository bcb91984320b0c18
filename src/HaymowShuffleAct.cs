/*
 * Drives an interactive card-shuffle technique. Player swipes, taps or gamepad presses move cards
 * from the right hand's stack into the left hand, either as a pack, one at a time, or as "injog"
 * moves that mark positions for a second pass. Run, or a reset event, snapshots and resets the
 * deck state and hooks both Spine skeletons so their card-stack skins are rebuilt after every
 * update from m_cardShuffleIndex and the injog lists. It then starts ShuffleSequence, or
 * PreviewSequence for an automatic demo. ShuffleSequence hands over to OrderDeckShuffle once any
 * injog has been recorded, and both finish through EndTechnique, which checks the stack
 * constraints and lets FinaliseTechnique drop any remaining cards and disable the component. The
 * shuffle coroutines share the index, the injog lists and the phase flags, and each one waits for
 * a Spine transfer event before it changes the deck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

using AttachmentTools = Spine.Unity.AttachmentTools;
using Random = UnityEngine.Random;

/// <summary>
/// Implements IGameEventListener so the settings' reset and exit events, registered only while the
/// component is enabled, reach OnEventRaised.
/// </summary>
public class HaymowShuffleAct : Technique, IGameEventListener
{
    /// <summary>
    /// SWIPE_COUNT only bounds the two seat sliders in the inspector; no shuffle logic reads it.
    /// </summary>
    private const int SWIPE_COUNT = 4;

    /// <summary>
    /// The buttons name DebugRun and TestVariation as strings, so those method names must stay in
    /// step with these attributes.
    /// </summary>
    [InspectorButton("DebugRun")]
    [InspectorButton("TestVariation")]
    [SerializeField] private HaymowShuffleSettings m_settings = null;

    /// <summary>
    /// The fields in this group only feed TestVariation, which builds a seating and deck
    /// arrangement from them.
    /// </summary>
    [Header("Salon1 Variation Testing")]

    [SerializeField] [Range(0, SWIPE_COUNT)] private int comtePosition;

    [SerializeField] [Range(1, SWIPE_COUNT)] private int opponentOffsetFromComte;

    /// <summary>
    /// Chooses whether the single card stacked at the top, and the one at the bottom, of the test
    /// deck is a face card (High) or a two-to-ten card (Low).
    /// </summary>
    [SerializeField] private HighLow topRank;
    [SerializeField] private HighLow bottomRank;
    private enum HighLow { High, Low }

    [Header("Skeletons")]

    [SerializeField] private SkeletonAnimation m_leftHandSkeleton = null;
    [SerializeField] private SkeletonAnimation m_rightHandSkeleton = null;

    /// <summary>
    /// Shortcuts to each skeleton's animation state; the coroutines set animations and wait for
    /// events on these.
    /// </summary>
    private Spine.AnimationState m_leftHandAnimState { get { return m_leftHandSkeleton.AnimationState; } }
    private Spine.AnimationState m_rightHandAnimState { get { return m_rightHandSkeleton.AnimationState; } }

    [Header("Interactions")]

    [SerializeField] private ShuffleInputMap m_input = null;

    [Header("Settings")]

    [SerializeField] private HandStackUIController m_handStackUI = null;
    [SerializeField] private UICardDeckDisplay m_deckDisplay = null;

    [Space]

    [SerializeField] private bool m_previewMode = false;

    #region Variables
    /// <summary>
    /// Read once in _OnEnable, so a scheme change during a run is only picked up the next time the
    /// component is enabled.
    /// </summary>
    private bool m_controllerInputDevice = false;
    /// <summary>
    /// The live deck being shuffled, while m_originalDeck is the snapshot taken in Run and copied
    /// back by ResetTechnique.
    /// </summary>
    private CardsVar m_deck;
    private CardsVar m_originalDeck;

    /// <summary>
    /// Number of cards already run off into the left hand. A value of 0 means the left hand is
    /// empty and Count means the right hand is empty, which the skin callbacks and end checks rely
    /// on.
    /// </summary>
    private int m_cardShuffleIndex = 0;
    /// <summary>
    /// Holds Count - 1 until the first recorded injog, then that injog's shuffle index; the second
    /// pass ends at Count minus this value.
    /// </summary>
    private int m_injogPosition = 0;
    /// <summary>
    /// Shuffle index at which each recorded injog happened, in order; it always grows alongside
    /// m_injogList, so both have the same length.
    /// </summary>
    private List<int> m_injogCardPosition;
    /// <summary>
    /// Animation bucket (index into m_rightShuffleAnim) of each recorded injog; the skin callbacks
    /// and the second-pass jump read these, mostly the first entry.
    /// </summary>
    private List<int> m_injogList;

    private int m_initialCutPosition = 0;
    private int m_initialStackShuffleCardNumber = 0;

    /// <summary>
    /// Set together when OrderDeckShuffle begins the second pass; they switch the skins to the
    /// gapped layout and enable the jump to the injog boundary.
    /// </summary>
    private bool m_orderDeckTime = false;
    private bool m_afterOrdered = false;
    private bool m_cardShufflePhaseTwo = false;

    /// <summary>
    /// True only while InjogShuffle runs, so that SkinRightUpdate adds the extra card layer for the
    /// card being injogged.
    /// </summary>
    private bool m_injogAddskin = false;
    /// <summary>
    /// True while a shuffle animation plays; SkinRightUpdate hides the gap skins at index 0 while
    /// it is set.
    /// </summary>
    private bool m_animationPlay = false;
    private bool m_trackVariable = false;
    private bool m_singleShuffle = false;
    private bool m_packShuffle = false;

    /// <summary>
    /// Set by PackCardShuffle when a pack would reach the last card, which ends the first loop of
    /// ShuffleSequence.
    /// </summary>
    private bool m_firstPartEndShuffle = false;
    /// <summary>
    /// Set when a pointer swipe up asks for a single shuffle, making that shuffle a haymow; it is
    /// cleared after the shuffle.
    /// </summary>
    private bool m_rightButtonPress = false;
    /// <summary>
    /// Only decides, together with preview mode, whether the right button display is hidden.
    /// </summary>
    private bool m_contImmadiately = false;

    private StackConstraints m_stack;

    private Skin m_playerSkin;
    #endregion

    public override string TechniqueName { get { return "HaymowShuffle"; } }

    /// <summary>
    /// Only Run reads this, so it must be set before Run to choose the preview sequence.
    /// </summary>
    public bool PreviewMode
    {
        set
        {
            m_previewMode = value;
        }
    }

    /// <summary>
    /// Inspector test: marks the first four cards of a fresh test deck as tracked and runs against
    /// a hand-of-kind constraint on aces for the test table's seat count.
    /// </summary>
    private void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck(true);
        int sixCards = 4;
        for (int i = 0; i < sixCards; ++i)
            m_settings.m_testDeck.value[i].SetState(CardState.Tracked);

        HandOfKindConstraint stack = new HandOfKindConstraint(m_settings.m_testTableData.value.seats.Length, 1, 4, new CardConstraint(CardValue.Ace, Suit.All));
        Run(m_settings.m_testDeck, stack);
    }

    /// <summary>
    /// Inspector test: seats the comte and the opponent, stacks one chosen high or low card at each
    /// end of a fresh deck, tracks those two cards and runs with partial hand constraints for both
    /// players.
    /// </summary>
    private void TestVariation()
    {
        int seatCount = m_settings.m_testTableData.value.seats.Length;
        // Wraps around the table; with 4 seats, a comte at 3 and an offset of 2 give 5 % 4 = 1.
        int opponentPosition = (comtePosition + opponentOffsetFromComte) % seatCount;

        m_settings.m_testTableData.value.MoveTalkerToPosition(m_settings.comteTalker, comtePosition);
        m_settings.m_testTableData.value.MoveTalkerToPosition(m_settings.opponentTalker, opponentPosition);

        m_settings.m_testDeck.value.FreshDeck(true);
       
        CardConstraint highCard = new CardConstraint(CardValue.Face, Suit.All);
        CardConstraint lowCard = new CardConstraint(CardValue.Two | CardValue.Three | CardValue.Four | CardValue.Five | CardValue.Six | CardValue.Seven | CardValue.Eight | CardValue.Nine | CardValue.Ten, Suit.All);

        StackOfKindConstraint topCardStack = new StackOfKindConstraint(1, topRank == HighLow.High ? highCard : lowCard);
        StackOfKindConstraint bottomCardStack = new StackOfKindConstraint(1, bottomRank == HighLow.High ? highCard : lowCard);

        // The boolean selects the end of the deck: true for the top stack and false for the bottom
        // one, and Track uses the same pair.
        topCardStack.TrySatisfaction(m_settings.m_testDeck.value, true);
        bottomCardStack.TrySatisfaction(m_settings.m_testDeck.value, false);

        m_settings.m_testDeck.value.Track(1, true);
        m_settings.m_testDeck.value.Track(1, false);

        // Counts how many of the two end cards are high. For example, top High and bottom Low give
        // 1 high card for the comte and 1 low card for the opponent, while both High give 2 and 0.
        int highCardCount = (topRank == HighLow.High ? 1 : 0) + (bottomRank == HighLow.High ? 1 : 0);
        int lowCardCount = 2 - highCardCount;

        PartialHandOfKindConstraint comtePartialStack = new PartialHandOfKindConstraint(seatCount, comtePosition, highCardCount, 3, highCard);
        PartialHandOfKindConstraint opponentPartialStack = new PartialHandOfKindConstraint(seatCount, opponentPosition, lowCardCount, 3, lowCard);

        MultiStackConstraint multiStack = new MultiStackConstraint(comtePartialStack, opponentPartialStack);

        Run(m_settings.m_testDeck, multiStack);
    }

    protected override void _OnEnable()
    {
        base._OnEnable();
        // The input scheme is sampled here, and both shuffle loops branch on it for the rest of
        // the run.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        m_settings.exitTechnique.RegisterListener(this);
        m_settings.resetTechnique.RegisterListener(this);
        // Hides the right button display until Run sets it from preview mode and contImmadiately.
        preventRightButtonDisplayVar.value = true;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();
        m_settings.exitTechnique.UnregisterListener(this);
        m_settings.resetTechnique.UnregisterListener(this);
        // Deactivating the input map stops swipes from being read while the component is disabled.
        m_input.Deactivate();
    }


    /// <summary>
    /// Starts a run against the given cards and constraints. Any running coroutines are stopped
    /// first, so calling Run again restarts from the new snapshot instead of layering sequences.
    /// </summary>
    public void Run(CardsVar cards, StackConstraints constraints, bool contImmadiately = false)
    {
        enabled = true;

        StopAllCoroutines();
        m_contImmadiately = contImmadiately;

        m_deck = cards;
        m_stack = constraints;

        // The snapshot is taken before any move so that ResetTechnique can rebuild the deck; each
        // Run creates a new CardsVar instance for it.
        m_originalDeck = ScriptableObject.CreateInstance<CardsVar>();
        CopyCardsDeck(cards, m_originalDeck);

        m_afterOrdered = false;
        m_orderDeckTime = false;
        m_cardShufflePhaseTwo = false;
        m_firstPartEndShuffle = false;
        m_cardShuffleIndex = 0;
        // Count - 1 is the "no injog yet" marker that InjogShuffle checks before storing the first
        // injog position.
        m_injogPosition = m_deck.value.Count - 1;
        m_initialCutPosition = 0;
        m_deck.value.cardIndex = 0;
        m_injogList = new List<int>();
        m_injogCardPosition = new List<int>();
        m_deckDisplay.trackedDeck = true;
        m_initialStackShuffleCardNumber = 0;
        m_singleShuffle = false;
        m_packShuffle = false;
        m_deckDisplay.ClearDisplay();

        // Both skeletons start with an empty skin, and the UpdateComplete handlers rebuild the
        // visible skin after each update. Removing each handler before adding it keeps a single
        // subscription when Run or ResetTechnique runs more than once.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
        m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;
        m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
        m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;

        m_input.Activate();

        preventRightButtonDisplayVar.value = m_previewMode || m_contImmadiately;

        // Counts below 5 are reset to 0 on each run, while 5 or more carry over; for example, 3
        // becomes 0 and 6 stays 6.
        if (m_settings.injogCountVar != null)
        {
            if (m_settings.injogCountVar.value < 5)
            {
                m_settings.injogCountVar.value = 0;
            }
        }

        // Preview mode skips the hand-stack UI and deck display setup and plays random moves
        // instead of reading input.
        if (m_previewMode)
        {
            StartCoroutine(PreviewSequence());
        }
        else
        {
            m_handStackUI.Initialise(constraints);
            m_deckDisplay.SetupDisplay(m_deck);
            StartCoroutine(ShuffleSequence());
        }
    }

    /// <summary>
    /// Copies the Run snapshot back into the live deck, repeats Run's state reset with the stored
    /// constraints and restarts ShuffleSequence. Unlike Run, it always starts ShuffleSequence, even
    /// in preview mode, and it cycles the input map off and on.
    /// </summary>
    private void ResetTechnique()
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
        CopyCardsDeck(m_originalDeck, m_deck);

        m_afterOrdered = false;
        m_orderDeckTime = false;
        m_cardShufflePhaseTwo = false;
        m_firstPartEndShuffle = false;
        m_cardShuffleIndex = 0;
        m_injogPosition = m_deck.value.Count - 1;
        m_initialCutPosition = 0;
        m_deck.value.cardIndex = 0;
        m_injogList = new List<int>();
        m_injogCardPosition = new List<int>();
        m_deckDisplay.trackedDeck = true;
        m_initialStackShuffleCardNumber = 0;
        m_singleShuffle = false;
        m_packShuffle = false;

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
        m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;
        m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
        m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;
        m_input.Deactivate();
        m_input.Activate();
        
        m_handStackUI.Initialise(m_stack);
        m_deckDisplay.SetupDisplay(m_deck);
        

        StartCoroutine(ShuffleSequence());
    }

    /// <summary>
    /// Rebuilds the left hand's card-stack skin after each skeleton update. The stack is empty at
    /// index 0, full at the end, and otherwise has a number of layers proportional to shuffle
    /// progress. During the first pass, layers whose number is in m_injogList use the injog
    /// variant, and the skin arrays are read back to front (Length - 1 - i).
    /// </summary>
    void SkinLeftUpdate(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_leftHandSkeleton.Skeleton;
        int cardCount = m_deck.value.Count;

        skeleton.Skin.Clear();

        if (m_cardShuffleIndex <= 0)
        {
            AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_leftEmptySkin));
        }
        else if (m_cardShuffleIndex >= m_deck.value.Count - 1)
        {
            for (int i = 0; i < m_settings.m_cardsLeftSkin.Length; ++i)
            {
                if (m_injogList.Contains(i) && !m_orderDeckTime && !m_afterOrdered)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[m_settings.m_cardsLeftInjogSkin.Length - 1 - i]));
                }
                else
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[m_settings.m_cardsLeftSkin.Length - 1 - i]));
                }
            }
        }
        else
        {
            int bucketSize = m_settings.m_cardsLeftSkin.Length;
            // Maps the index to a layer count over the deck; with 8 left skins and 52 cards, index
            // 13 gives ceil(8 * 0.25) - 1 = 1, so layers 0 and 1 are added.
            int skinNumber = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, cardCount, m_cardShuffleIndex)) - 1;
            for (int i = 0; i <= skinNumber; ++i)
            {
                if (m_injogList.Contains(i) && !m_orderDeckTime && !m_afterOrdered)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[m_settings.m_cardsLeftInjogSkin.Length - 1 - i]));

                    // When the newest injog's layer is the top layer being drawn and the index has
                    // passed Count minus the newest injog's position, the next normal layer above
                    // it is added as well. The i <= bucketSize - 2 check keeps that extra layer
                    // inside the array.
                    if (m_deck.value.Count - m_injogCardPosition[m_injogCardPosition.Count - 1] < m_cardShuffleIndex && m_injogList[m_injogList.Count - 1] == skinNumber)
                    {
                        if (i <= bucketSize - 2)
                        {
                            AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketSize - 1 - (i + 1)]));
                        }
                    }
                }
                else
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[bucketSize - 1 - i]));
                }
            }
        }
        // Resetting the slots to setup pose and then reapplying the animation state makes the
        // newly added attachments show in the current frame's pose.
        skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(skeleton);
    }
    /// <summary>
    /// Rebuilds the right hand's skin after each update: the player's hand skin first, then card
    /// layers that shrink as the index grows, and an empty hand once every card has moved. The last
    /// three entries of m_cardsRightSkin are drawn only during the second pass with injogs
    /// recorded, where three gap layers mark the first injog.
    /// </summary>
    void SkinRightUpdate(ISkeletonAnimation animated)
    {
        Skeleton skeleton = m_rightHandSkeleton.Skeleton;
        int cardCount = m_deck.value.Count - 1;

        skeleton.Skin.Clear();

        AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, m_playerSkin);

        if (m_cardShuffleIndex <= 0)
        {
            // Draws the full stack without gaps unless the second pass is running with injogs
            // recorded.
            if (m_orderDeckTime && m_injogList.Count <= 0 || !m_orderDeckTime)
            {
                for (int i = 0; i < m_settings.m_cardsRightSkin.Length - 3; ++i)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[i]));
                }
            }
            else
            {
                // Each injog layer i marks positions i, i+1 and i+2 as gaps, and these are drawn
                // with gap skins while no animation plays.
                List<int> pos = new List<int>();
                for (int i = 0; i < m_settings.m_cardsRightSkin.Length; ++i)
                {
                    if (m_injogList.Contains(i))
                    {
                        for (int j = 0; j < 3; ++j)
                        {
                            pos.Add(i + j);
                        }
                    }
                    if (pos.Contains(i) && !m_animationPlay)
                    {
                        AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[m_settings.m_cardsRightGapSkin.Length - 4 - i]));
                    }
                    else
                    {
                        AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[m_settings.m_cardsRightSkin.Length - 1 - i]));
                    }
                }
            }
        }
        else if (m_cardShuffleIndex >= m_deck.value.Count)
        {
            //last card is moving
            AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_rightEmptySkin));
        }
        else
        {
            int bucketSize = m_settings.m_cardsRightSkin.Length - 3;
            // Example: 11 right skins give a bucketSize of 8. With 52 cards (cardCount 51) and
            // index 25, ceil(8 * 25/51) - 1 = 3, so layers 7 down to 2 are drawn. The clamp keeps
            // skinNumber - 1, the lowest layer drawn, at 0 or above.
            int skinNumber = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, cardCount, m_cardShuffleIndex)) - 1;
            skinNumber = Mathf.Clamp(skinNumber, 1, bucketSize);

            // Only the first injog's layer shapes the gapped stack in the second pass.
            bool useInjog = m_injogList.Count > 0 && m_orderDeckTime;

            List<int> pos = new List<int>();

            int injogCurrentVal = 0;

            if (useInjog)
            {
                injogCurrentVal = m_injogList[0];
                for (int i = 0; i < m_injogList.Count; ++i)
                {
                    int value = m_injogList[i];
                    for (int j = 0; j < 3; ++j)
                    {
                        pos.Add(value + j);
                    }
                }
            }

            if (!useInjog)
            {
                for (int i = 0; i <= bucketSize - 1 - (skinNumber - 1); ++i)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[bucketSize - 1 - i]));
                }
            }
            else
            {
                // With the first injog at layer v, gapCutoff is bucketSize - 1 - v, and
                // higherBucketCutOff is three more after bucketSize grows by 3. For example,
                // bucketSize 8 and v = 2 give the top layers 8 to 10, gap skins 5 to 7, then
                // normal layers 4 down to skinNumber - 1.
                int gapCutoff = bucketSize - 1 - injogCurrentVal;
                bucketSize = bucketSize + 3;
                int higherBucketCutOff = bucketSize - 1 - injogCurrentVal;
         
                //Add Higher cards
                for (int i = injogCurrentVal; i >= 0; --i)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[bucketSize - 1 - i]));
                }
                for (int i = gapCutoff; i < higherBucketCutOff; ++i)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[i]));
                }

                for (int i = gapCutoff - 1; i >= (skinNumber - 1); --i)
                {
                    AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[i]));
                }
            }
        }
        // Adds layer 0 for the card being injogged while InjogShuffle runs.
        if (m_injogAddskin)
        {
            AttachmentTools.SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[0]));
        }
        skeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// First pass: after the "start" phase, it polls input each frame and runs one move at a time,
    /// waiting for each move's coroutine before reading input again. It stops once at most one card
    /// is left in the right hand, or when a pack would reach the last card. It then goes on to
    /// OrderDeckShuffle if injogs were recorded, or ends the technique directly if none were.
    /// </summary>
    IEnumerator ShuffleSequence()
    {
        yield return m_settings.techPhaseController.CompletedPhase("start");

        // press latches one gesture so that a held swipe or button triggers a single move. It is
        // released by a tap with no D-pad held on a gamepad, or by the pointer lifting otherwise.
        bool press = false;

        suspicionSystem.StartTiming();
        preventRightButtonDisplayVar.value = m_previewMode || m_contImmadiately;
        {
            while (true)
            {
                m_packShuffle = false;
                m_singleShuffle = false;



                // On a gamepad, east injogs at once, south asks for a pack and north for a single
                // card; that single card becomes a haymow when ControllerPressNorth is held at the
                // time of the shuffle.
                if (m_controllerInputDevice)
                {
                    if (!press && (m_input.SwipeRight || m_input.ControllerDpadPressEast))
                    {
                        press = true;
                        yield return StartCoroutine(InjogShuffle());
                    }

                    if (!press && (m_input.SwipeDown || m_input.ControllerDpadPressSouth))
                    {
                        press = true;
                        m_packShuffle = true;
                    }

                    if (!press && (m_input.SwipeTop || m_input.ControllerDpadPressNorth))
                    {
                        press = true;
                        m_singleShuffle = true;
                    }

                    if (press && m_input.Tap)
                    {
                        if(!m_input.ControllerDpadPressEast && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth)
                        {
                            press = false;
                        }
                    }
                }
                else if (!m_controllerInputDevice)
                {
                    // With a pointer, a gesture counts only once the touch has ended. A tap is a
                    // single shuffle, a swipe up a haymow single, a swipe right an injog and a
                    // swipe down a pack.
                    if (!press && !m_input.PointerTouch && m_input.Tap)
                    {
                        press = true;
                        m_singleShuffle = true;
                    }
                    else if (!press && !m_input.PointerTouch && m_input.SwipeTop)
                    {
                        press = true;
                        m_rightButtonPress = true;
                        m_singleShuffle = true;
                    }
                    else if (!press && !m_input.PointerTouch && m_input.SwipeRight)
                    {
                        press = true;
                        yield return StartCoroutine(InjogShuffle());
                    }
                    else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                    {
                        press = true;
                        m_packShuffle = true;
                    }

                    if (press)
                    {
                        if (!m_input.PointerTouch)
                        {
                            press = false;
                            m_input.Reset();
                        }
                    }
                }

                if (m_packShuffle)
                {
                    yield return StartCoroutine(PackCardShuffle());
                }

                if (m_singleShuffle)
                {
                    yield return StartCoroutine(SingleCardShuffle(m_controllerInputDevice ? m_input.ControllerPressNorth : m_rightButtonPress));
                    m_rightButtonPress = false;
                }

                
                // Checking against Count - 1 leaves at most one card in the right hand, since
                // PackCardShuffle sets m_firstPartEndShuffle instead of moving a pack onto the
                // last card.
                if (m_cardShuffleIndex >= m_deck.value.Count - 1 || m_firstPartEndShuffle)
                {
                    if (m_injogList.Count > 0)
                    {
                        break;
                    }
                    else
                    {
                        EndTechnique();
                        yield break;
                    }
                }
                yield return null;
            }
        }

        // Timing stops between the passes and restarts after the "first-pass" phase.
        suspicionSystem.StopTiming();

        StartCoroutine(OrderDeckShuffle());
    }

    /// <summary>
    /// Second pass: drops the remaining cards into the left hand and sets the index back to 0. It
    /// then clears every injog mark, and every card state from the first injog position upward.
    /// Finally it runs packs and single cards, with no injogs or haymows, until the index reaches
    /// Count - m_injogPosition.
    /// </summary>
    private IEnumerator OrderDeckShuffle()
    {
        bool press = false;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
        TrackEntry rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        // The deck and index change only when the right hand's transfer-down event fires, and the
        // index returns to 0 at the left hand's transfer-up event, so the skins follow the
        // animation.
        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);
        m_cardShuffleIndex = m_deck.value.Count;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);

        m_cardShuffleIndex = 0;
        m_deck.value.cardIndex = m_cardShuffleIndex;

        for(int i =0;i< m_deck.value.Count; i++)
        {
            if(m_deck.value[i].cardState == CardState.Injog)
            {
                m_deck.value[i].SetState(CardState.None);
            }
        }
        // Relies on at least one recorded injog, which ShuffleSequence requires before starting
        // this coroutine.
        for(int i= m_injogCardPosition[0]; i < m_deck.value.Count; i++)
        {
            m_deck.value[i].SetState(CardState.None);
        }


        m_deckDisplay.UpdateDisplay(m_cardShuffleIndex, true);

        yield return new WaitForSpineAnimationComplete(rightTrack);

        m_orderDeckTime = true;
        m_afterOrdered = true;
        m_cardShufflePhaseTwo = true;
        yield return m_settings.techPhaseController.CompletedPhase("first-pass");

        suspicionSystem.StartTiming();

        {
            while (true)
            {
                m_packShuffle = false;
                m_singleShuffle = false;

                if (m_controllerInputDevice)
                {
                    if (!press && (m_input.SwipeDown || m_input.ControllerDpadPressSouth))
                    {
                        press = true;
                        m_packShuffle = true;
                    }

                    if (!press && (m_input.SwipeTop || m_input.ControllerDpadPressNorth))
                    {
                        press = true;
                        m_singleShuffle = true;
                    }

                    if (press && m_input.Tap)
                    {
                        if (!m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth)
                        {
                            press = false;
                        }
                    }
                }
                else if (!m_controllerInputDevice)
                {
                    if (!press && !m_input.PointerTouch && m_input.Tap)
                    {
                        press = true;
                        m_singleShuffle = true;
                    }

                    else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                    {
                        press = true;
                        m_packShuffle = true;
                    }

                    if (press)
                    {
                        if (!m_input.PointerTouch)
                        {
                            press = false;
                            m_input.Reset();
                        }
                    }
                }

                if (m_packShuffle)
                {
                    yield return StartCoroutine(PackCardShuffle());
                }

                if (m_singleShuffle)
                {
                    yield return StartCoroutine(SingleCardShuffle());
                }

                // With 52 cards and the first injog at index 10, m_injogPosition is 10, so the
                // pass ends once the index reaches 42.
                if (m_cardShuffleIndex >= (m_deck.value.Count - m_injogPosition))
                {
                    break;
                }
                yield return null;
            }
        }
        EndTechnique();
    }
    /// <summary>
    /// Stops every running shuffle coroutine, including a caller, and refreshes the hand UI. If the
    /// final deck does not meet the constraints, it raises the failed flag, then hands over to
    /// FinaliseTechnique. Either pass or the exit event can call it.
    /// </summary>
    public void EndTechnique()
    {
        preventRightButtonDisplayVar.value = true;
        suspicionSystem.StopTiming();
        StopAllCoroutines();
        m_handStackUI.Refresh(m_deck);

        // A null constraint set never fails, and the flag is written only when it is not already
        // true.
        if (m_stack != null && !m_stack.IsSatisfiedBy(m_deck))
        {
            if (failedTechniqueVar != null && !failedTechniqueVar.value)
            {
                failedTechniqueVar.value = true;
            }
        }
        m_input.Deactivate();
        StartCoroutine(FinaliseTechnique());
    }

    /// <summary>
    /// Moves one card, or two for a haymow, into the left hand after the transfer-down event,
    /// marking cards as discarded where needed. The right-hand animation is chosen by how far
    /// through the deck the index is.
    /// </summary>
    IEnumerator SingleCardShuffle(bool haymow = false)
    {
        int bucketSize = m_settings.m_rightShuffleAnim.Length;
        // With 4 animations, 52 cards and index 20, ceil(4 * 20/51) - 1 = 1; index 0 gives -1,
        // which the clamp turns into 0.
        int bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, haymow ? m_settings.m_leftShuffleHaymowAnim : m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex], false);
        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        // The deck's last card is marked discarded for every haymow, and for a normal move once
        // any card below the index is stacked or tracked; a tracked card becomes Discarded_Tracked
        // instead.
        bool discard = haymow;
        if (!discard)
        {
            for (int i=0; i < m_cardShuffleIndex; i++)
            {
                if (m_deck.value[i].cardState == CardState.Stacked || m_deck.value[i].cardState == CardState.Tracked)
                {
                    discard = true;
                    break;
                }
            }
        }

        if (discard)
        {
            m_deck.value[m_deck.value.Count - 1].SetState(m_deck.value[m_deck.value.Count - 1].cardState == CardState.Tracked ? CardState.Discarded_Tracked : CardState.Discarded );
        }

        // A haymow also discards the card just above the shuffle point, which needs index + 1 to
        // be within the deck.
        if (haymow)
        {
            m_deck.value[m_cardShuffleIndex + 1].SetState(m_deck.value[m_cardShuffleIndex + 1].cardState == CardState.Tracked ? CardState.Discarded_Tracked : CardState.Discarded);
        }

        // In the second pass, if the next card's bucket reaches the first injog's range, the move
        // jumps straight to the injog boundary. For example, with 4 animations and the first injog
        // in bucket 2, any end bucket of 2 or 3 jumps.
        if (m_orderDeckTime && m_injogList.Count > 0)
        {
            int endPosition = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex + 1)) - 1;
            endPosition = Mathf.Clamp(endPosition, 0, bucketSize - 1);
            if (endPosition >= bucketSize - m_injogList[0])
            {
                if (haymow)
                {
                    m_deck.value.ShuffleHaymowBackDeck(m_cardShuffleIndex, m_deck.value.Count - m_injogPosition);
                }
                else
                {
                    m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count - m_injogPosition);
                }
                m_cardShuffleIndex = m_deck.value.Count - m_injogPosition;
            }
            else
            {
                if (haymow)
                {
                    m_deck.value.ShuffleHaymowBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
                    m_cardShuffleIndex += 2;
                }
                else
                {
                    m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
                    m_cardShuffleIndex += 1;
                }
            }
        }
        else
        {
            if (haymow)
            {
                m_deck.value.ShuffleHaymowBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
                m_cardShuffleIndex += 2;
            }
            else
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
                m_cardShuffleIndex += 1;
            }
        }

        // cardIndex mirrors the shuffle index for the listeners notified by Raise.
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        // Once an injog is recorded, the hand UI stays on the injog position set by InjogShuffle.
        if (m_injogList.Count <= 0 && !m_previewMode)
        {
            UpdateDisplay();
        }

        yield return m_settings.techPhaseController.CompletedPhase(haymow ? "haymow" : "single");

        m_animationPlay = false;
    }

    /// <summary>
    /// Pushes one card into the left hand as an injog. It records the move's bucket and index
    /// (except at index 0), marks the deck's last card as injog or tracked-and-injog, advances by
    /// one and counts the move in injogCountVar.
    /// </summary>
    IEnumerator InjogShuffle()
    {
        // An injog on the very first card still moves and marks the card but is not recorded in
        // the lists.
        bool validInjog = m_cardShuffleIndex != 0;
        int bucketSize = m_settings.m_rightShuffleAnim.Length;
        int bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);
        m_injogAddskin = true;
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightInjogAnim, false);
        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        if (validInjog)
        {
            m_injogList.Add(bucketIndex);
            m_injogCardPosition.Add(m_cardShuffleIndex);
        }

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
        m_cardShuffleIndex++;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        if (validInjog)
        {
            // Only the first recorded injog sets m_injogPosition, because later ones find it
            // already changed from Count - 1.
            if (m_injogPosition == m_deck.value.Count - 1)
            {
                m_injogPosition = m_injogCardPosition[0];
            }
        }

        // Unlike single and pack moves, this refreshes the hand UI even when injogs exist.
        if (!m_previewMode)
        {
            UpdateDisplay();
        }
        m_injogAddskin = false;

        if (m_settings.injogCountVar != null)
        {
            m_settings.injogCountVar.value += 1;
        }

        yield return m_settings.techPhaseController.CompletedPhase("injog");

        m_animationPlay = false;

    }

    /// <summary>
    /// Moves a random pack of 9 to 23 cards into the left hand (integer Random.Range excludes the
    /// upper bound), trimmed so that it never passes the end of the current pass.
    /// </summary>
    IEnumerator PackCardShuffle()
    {
        int bucketSize = m_settings.m_rightShuffleAnim.Length;
        int randomPack = Random.Range(9, 24);

        if (!m_orderDeckTime)
        {
            // The first pack of the first pass holds m_stackedCardNumber plus 5 to 14 cards, so 9
            // to 18 cards with the default of 4.
            if (m_cardShuffleIndex == 0)
            {
                m_initialStackShuffleCardNumber = Random.Range(5, 15);
                randomPack = m_stackedCardNumber + m_initialStackShuffleCardNumber;
            }
        }

        // In the second pass the pack is cut back to end on the injog boundary, and otherwise on
        // Count - 1; a cut that would leave no cards is skipped.
        if (m_cardShuffleIndex + randomPack > m_deck.value.Count - m_injogPosition && m_orderDeckTime)
        {
            int difference = (m_cardShuffleIndex + randomPack) - (m_deck.value.Count - m_injogPosition);
            if (randomPack - difference > 0)
            {
                randomPack -= difference;
            }
        }
        else if (m_cardShuffleIndex + randomPack > m_deck.value.Count - 1)
        {
            int difference = (m_cardShuffleIndex + randomPack) - (m_deck.value.Count - 1);
            if (randomPack - difference > 0)
            {
                randomPack -= difference;
            }
        }

        // A pack that reaches the last card ends the first pass without animating. For example,
        // with 52 cards, index 30 and a pack of 23, the pack is cut to 21, lands on 51 and sets
        // m_firstPartEndShuffle.
        if (m_cardShuffleIndex + randomPack >= m_deck.value.Count - 1)
        {
            m_firstPartEndShuffle = true;
            yield break;
        }

        // The bucket is taken from where the pack lands, not from where it starts.
        int bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex + randomPack)) - 1;
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex], false);
        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);


        if (m_orderDeckTime && m_injogList.Count > 0)
        {
            if (bucketIndex >= bucketSize - m_injogList[0])
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count - m_injogPosition);
                m_cardShuffleIndex = m_deck.value.Count - m_injogPosition;
            }
            else
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);
                m_cardShuffleIndex += randomPack;
            }
        }
        else
        {
            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);
            m_cardShuffleIndex += randomPack;
        }


        // Tracked cards now behind the shuffle point and above the first injog position lose their
        // tracked state.
        for (int i = 0; i < m_cardShuffleIndex; ++i)
        {
            if (m_deck.value[i].cardState == CardState.Tracked && m_injogCardPosition.Count > 0 && m_injogCardPosition[0] < i)
            {
                m_deck.value[i].SetState(CardState.None);
            }
        }


        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        if (m_injogList.Count <= 0 && !m_previewMode)
        {
            UpdateDisplay();
        }
        yield return m_settings.techPhaseController.CompletedPhase("pack");

        m_animationPlay = false;
    }

    /// <summary>
    /// Plays a random move about once a second: 40% single card (half of them haymows), 40% pack
    /// and 20% injog. When the index is within 10 cards of the end, it resets the shuffle state but
    /// not the deck, so the demo keeps looping until its coroutine is stopped.
    /// </summary>
    IEnumerator PreviewSequence()
    {
        float waitTimer = 1.0f;

        {
            while (true)
            {
                float playRandom = Random.Range(0.0f, 100.0f);
                if (playRandom < 40.0f)
                {
                    float typeRandom = Random.Range(0.0f, 100.0f);
                    yield return StartCoroutine(SingleCardShuffle((typeRandom < 50.0f)));
                }
                else if (playRandom < 80.0f)
                {
                    yield return StartCoroutine(PackCardShuffle());
                }
                else
                {
                    yield return StartCoroutine(InjogShuffle());
                }
                yield return new WaitForSeconds(waitTimer);

                if (m_cardShuffleIndex >= m_deck.value.Count - 10.0f)
                {
                    m_afterOrdered = false;
                    m_orderDeckTime = false;
                    m_cardShufflePhaseTwo = false;
                    m_firstPartEndShuffle = false;
                    m_cardShuffleIndex = 0;
                    m_injogPosition = m_deck.value.Count - 1;
                    m_initialCutPosition = 0;
                    m_deck.value.cardIndex = 0;
                    m_injogList = new List<int>();
                    m_injogCardPosition = new List<int>();
                    m_deckDisplay.trackedDeck = true;
                    m_initialStackShuffleCardNumber = 0;
                    m_singleShuffle = false;
                    m_packShuffle = false;
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Points the hand-stack UI at the first injog position once one is recorded, and otherwise at
    /// the current index.
    /// </summary>
    void UpdateDisplay()
    {
        if (m_injogCardPosition.Count > 0)
        {
            m_handStackUI.RefreshWithCardIndex(m_deck, m_injogPosition);
        }
        else
        {
            m_handStackUI.RefreshWithCardIndex(m_deck, m_cardShuffleIndex);
        }
    }

    /// <summary>
    /// Replaces toCards with a freshly built deck put into fromCards' order. For each source card
    /// it finds the first card of equal value and suit, copies the source state onto it and adds
    /// Take(j)'s result to a new list, which then becomes toCards.value. Source cards with no match
    /// are left out.
    /// </summary>
    private void CopyCardsDeck(CardsVar fromCards, CardsVar toCards)
    {
        toCards.value = new Cards();
        toCards.value.FreshDeck();

        Cards temp = new Cards();

        for (int i = 0; i < fromCards.value.Count; i++)
        {
            for (int j = 0; j < toCards.value.Count; j++)
            {
                if ((fromCards.value[i].value == toCards.value[j].value) &&
                    (fromCards.value[i].suit == toCards.value[j].suit))

                {
                    toCards.value[j].SetState(fromCards.value[i].cardState);
                    temp.Add(toCards.value.Take(j));
                    break;
                }
            }
        }
        toCards.value.Clear();
        toCards.value = temp;
    }

    /// <summary>
    /// The reset event restarts the run from the snapshot, and the exit event ends it at once with
    /// the usual constraint check.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == m_settings.resetTechnique)
        {
            ResetTechnique();
        }
        else if (raisedEvent == m_settings.exitTechnique)
        {
            EndTechnique();
        }
    }


    /// <summary>
    /// Number of stacked cards added to the first pack of the first pass.
    /// </summary>
    int m_stackedCardNumber = 4;

    /// <summary>
    /// Lets the current right-hand animation finish. If cards are still in the right hand, it plays
    /// the drop so they join the left hand and the index returns to 0, then waits for the "end"
    /// phase and disables the component.
    /// </summary>
    private IEnumerator FinaliseTechnique()
    {
        if (m_rightHandAnimState.Tracks.Count > 0 && !m_rightHandAnimState.GetCurrent(0).IsComplete)
        {
            yield return new WaitForSpineAnimationComplete(m_rightHandAnimState.GetCurrent(0));
        }
        if (m_cardShuffleIndex != m_deck.value.Count)
        {
            // Clearing m_orderDeckTime here makes both skins draw the plain stack during the drop.
            m_orderDeckTime = false;
            m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
            TrackEntry rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);
            yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);
            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);
            m_cardShuffleIndex = m_deck.value.Count;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            m_deck.Raise();
            yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);
            m_cardShuffleIndex = 0;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            yield return new WaitForSpineAnimationComplete(rightTrack);
        }
        yield return null;
        yield return m_settings.techPhaseController.CompletedPhase("end");
        // Disabling the component ends the run; Run sets enabled back to true.
        enabled = false;
    }
}
