/*
 * Runs a card-shuffling technique in which two Spine-animated hands move cards from a tracked
 * deck: first a pass where the player may injog a card, then, if an injog was made, an ordering
 * pass that must cut down to that injog. Run resets the shared state and starts ShuffleSequence,
 * or OrderDeckShuffle directly when SkipToOrder is set. Each gesture starts PackCardShuffle,
 * SingleCardShuffle or InjogShuffle; these wait for the hand animation's transfer-down event
 * before moving cards and advancing m_cardShuffleIndex. SkinLeftUpdate and SkinRightUpdate rebuild
 * each hand's skin after every skeleton update from that index and the recorded injog buckets, so
 * the visible stacks follow the deck. EndTechnique checks the stack constraints, records a failure
 * and hands off to FinishSequence, which squares the deck and disables the component.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using Event = Spine.Event;
using AnimationState = Spine.AnimationState;

public class SingleStackCardAct : Technique
{
    const int SWIPE_COUNT = 4;

    /// <summary>
    /// The button attribute refers to DebugRun by name, so that method's name and this attribute
    /// must change together.
    /// </summary>
    [InspectorButton("DebugRun", typeof(SingleStackCardAct))]
    [SerializeField] private SingleStackCardSettings m_settings;
    [Header("Skeletons")]
    [SerializeField] SkeletonAnimation m_leftHandSkeleton;
    [SerializeField] SkeletonAnimation m_rightHandSkeleton;
    [Header("Interactions")]
    [SerializeField] ShuffleInputMap m_input;
    [Header("Settings")]
    [SerializeField] bool m_tutorial;
    /// <summary>
    /// Read only by DebugRun; a normal Run takes its player count as a parameter and stores it in
    /// m_playerCount.
    /// </summary>
    [SerializeField] int m_numberOfPlayers;
    [SerializeField] HandStackUIController handStackUI;
    [SerializeField] UICardDeckDisplay m_shuffleDeck;
    [SerializeField] bool m_limboVersion;
    [SerializeField] bool m_skipToOrder;

    private StackConstraints m_stackConstraints;
    private bool m_controllerInputDevice;
    private CardsVar m_deck;
    private int m_playerCount;
    /// <summary>
    /// Number of cards already moved off the right-hand pack in the current pass. It picks the
    /// animation buckets, drives both hand skins and decides when each pass stops. It returns to 0
    /// after each drop animation and is set to the deck count while the remaining cards are
    /// shuffled back.
    /// </summary>
    private int m_cardShuffleIndex;
    /// <summary>
    /// Holds Count - 1 until the first injog, and InjogShuffle treats that value as "not yet set".
    /// Afterwards it is the shuffle index at that injog minus one, and the ordering pass targets
    /// Count - 1 - m_injogPosition.
    /// </summary>
    private int m_injogPosition;
    private List<int> m_injogCardPosition;
    /// <summary>
    /// Animation bucket recorded for each injog, in order. Entry 0, the first injog, decides where
    /// ordering cuts jump to the injog target and where the gap skins are drawn.
    /// </summary>
    private List<int> m_injogList;
    /// <summary>
    /// Shuffle index after the first cut of the first pass; UpdateDisplay adds the per-player
    /// allowance to it.
    /// </summary>
    private int m_initialCutPosition;
    /// <summary>
    /// True while cards are cut toward the injog in the ordering pass. It switches the right hand
    /// to gap skins and makes the cut helpers clamp or jump to the injog target. FinishSequence
    /// clears it for its final drop.
    /// </summary>
    private bool m_orderDeckTime;
    /// <summary>
    /// Set together with m_orderDeckTime but not cleared by FinishSequence, so the left hand keeps
    /// drawing plain skins instead of injog skins for the rest of the run.
    /// </summary>
    private bool m_afterOrdered;
    private bool m_cardShufflePhaseTwo;
    /// <summary>
    /// True only during InjogShuffle's animation; SkinRightUpdate then adds the first right-hand
    /// card skin on top of the stack.
    /// </summary>
    private bool m_injogAddskin;
    /// <summary>
    /// True while a shuffle animation plays; the full-pack view in SkinRightUpdate hides the injog
    /// gap skins meanwhile.
    /// </summary>
    private bool m_animationPlay;
    /// <summary>
    /// Set by PackCardShuffle when a first-pass cut would reach the bottom card. ShuffleSequence
    /// then ends the pass instead of animating that cut.
    /// </summary>
    private bool m_firstPartEndShuffle;
    /// <summary>
    /// Set only when the ordering pass reaches the injog target; EndTechnique skips its fallback
    /// refresh of the stack UI when this is true.
    /// </summary>
    private bool m_techniqueSuccessfullyCompleted;
    /// <summary>
    /// Player skin fetched at each Run and re-added to the right hand on every skin rebuild, so it
    /// survives the Clear.
    /// </summary>
    private Skin m_playerSkin;

    public override string TechniqueName => "SingleStackCard";
    public bool TutorialRun { get => m_tutorial; set => m_tutorial = value; }
    public bool LimboVersion { get => m_limboVersion; set => m_limboVersion = value; }
    public bool SkipToOrder { get => m_skipToOrder; set => m_skipToOrder = value; }

    /// <summary>
    /// Looked up through the skeleton on every access rather than cached.
    /// </summary>
    AnimationState m_leftHandAnimState => m_leftHandSkeleton.AnimationState;
    AnimationState m_rightHandAnimState => m_rightHandSkeleton.AnimationState;

    /// <summary>
    /// Builds a fresh test deck, swaps the first Ace found into the last slot and marks that card
    /// Tracked. It then runs the technique with a face-card partial-hand constraint sized for
    /// m_numberOfPlayers. If the deck holds no Ace, nothing is swapped and the existing last card
    /// is tracked instead.
    /// </summary>
    void DebugRun()
    {
        m_settings.m_testDeck.value.FreshDeck();

        //move an ace to the last card for debugging hand of x faces

        for (int i = 0; i < m_settings.m_testDeck.value.Count; i++)
        {
            if (m_settings.m_testDeck.value[i].value == CardValue.Ace)
            {
                Card temp = m_settings.m_testDeck.value[m_settings.m_testDeck.value.Count - 1];
                m_settings.m_testDeck.value[m_settings.m_testDeck.value.Count - 1] = m_settings.m_testDeck.value[i];
                m_settings.m_testDeck.value[i] = temp;
                break;
            }
        }

        m_settings.m_testDeck.value[m_settings.m_testDeck.value.Count - 1].SetState(CardState.Tracked);

        CardConstraint cardConstraint = new CardConstraint(CardValue.Face, Suit.All);
        PartialHandOfKindConstraint handConstraint = new PartialHandOfKindConstraint(m_numberOfPlayers, 1, 1, 2, cardConstraint);

        Run(m_settings.m_testDeck, m_numberOfPlayers, handConstraint);
    }

    protected override void _OnEnable()
    {
        base._OnEnable();

        // The input scheme is sampled only when the component is enabled. Every input branch in
        // the coroutines reads this cached flag, so switching device mid-run does not change which
        // gestures are read.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        // Input is released whenever the component is disabled, including when FinishSequence
        // turns the component off.
        m_input.Deactivate();
    }

    /// <summary>
    /// Entry point for a run. Enabling the component and stopping coroutines first means a repeated
    /// call cancels any pass still running before state is reset. With SkipToOrder set, the passed
    /// deck, player count and constraints are not stored: UI setup and the ordering pass use
    /// whatever m_deck, m_injogList and m_injogPosition still hold, while stolen cards are still
    /// appended to the passed deck.
    /// </summary>
    public void Run(CardsVar cards, int numberOfPlayers, StackConstraints stackConstraints, CardsRef stolenCards = null)
    {

        this.enabled = true;
        StopAllCoroutines();

        //add any forced cards to the deck //we go in the code to add the stolen in-case of skip to ordering.
        if (stolenCards != null && stolenCards.value.Count > 0)
        {
            for (int i = 0; i < stolenCards.value.Count; i++)
            {
                // The post-decrement cancels the loop's increment, so Take is called with index 0
                // on every pass. The loop ends only once stolenCards' Count reaches zero.
                cards.value.Add(stolenCards.value.Take(i--));
            }
        }

        if (!SkipToOrder)
        {
            m_deck = cards;
            m_playerCount = numberOfPlayers;
            m_stackConstraints = stackConstraints;
            m_afterOrdered = false;
            m_orderDeckTime = false;
            m_shuffleDeck.trackedDeck = true;
            m_cardShufflePhaseTwo = false;
            m_firstPartEndShuffle = false;
            m_cardShuffleIndex = 0;
            //incase it was shuffeled from the start
            m_deck.value.cardIndex = 0;

            // For 52 cards this is 51; the first injog replaces it.
            m_injogPosition = m_deck.value.Count - 1;
            //start cutting at the bottom for  a 52 deck
            m_initialCutPosition = 0;
            m_techniqueSuccessfullyCompleted = false;

            m_injogList = new List<int>();
            m_injogCardPosition = new List<int>();
        }

        handStackUI.Initialise(m_stackConstraints, false, ConstraintDisplayMode.Normal, LimboVersion);
        m_shuffleDeck.SetupDisplay(m_deck, false, LimboVersion);

        // Add player skin to existing skin
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // The handlers are removed before they are added, so repeat runs keep one of each.
        m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
        m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;
        m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
        m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;


        m_input.Activate();

        // Counts below five are reset to zero at each Run, while five or more carry over between
        // runs.
        if (m_settings.injogCountVar != null && m_settings.injogCountVar.value < 5)
            m_settings.injogCountVar.value = 0;

        if (!SkipToOrder)
        {
            StartCoroutine(ShuffleSequence());
        }
        else
        {
            StartCoroutine(OrderDeckShuffle());
        }
    }

    /// <summary>
    /// Rebuilds the left hand's skin after each skeleton update from how many cards it has
    /// received. At index 0 it shows the empty skin; once the index reaches Count - 1 it shows
    /// every stack skin; otherwise it shows a number of stack skins proportional to the index, plus
    /// m_cardsLeftSkin52.
    /// </summary>
    void SkinLeftUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_leftHandSkeleton.Skeleton;
        int currentDeckCount = m_deck.value.Count;

        skeleton.Skin.Clear();
        if (m_cardShuffleIndex <= 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftEmptySkin));
        }
        else if (m_cardShuffleIndex >= m_deck.value.Count - 1)
        {
            for (int i = 0; i < m_settings.m_cardsLeftSkin.Length; i++)
            {
                if (m_injogList.Contains(i) && !m_orderDeckTime && !m_afterOrdered)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[(m_settings.m_cardsLeftInjogSkin.Length - 1) - i]));
                    continue;
                }

                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[(m_settings.m_cardsLeftSkin.Length - 1) - i]));
            }
        }
        else
        {
            var bucketCount = m_settings.m_cardsLeftSkin.Length;
            // With ten left skins, 52 cards and index 13: InverseLerp gives 0.25, times ten is
            // 2.5, the ceiling is 3, and minus one gives bucket 2, so skins 9, 8 and 7 are added.
            var bucketIndex = Mathf.CeilToInt(bucketCount * Mathf.InverseLerp(0, currentDeckCount, m_cardShuffleIndex)) - 1;

            for (int i = 0; i <= bucketIndex; i++)
            {
                // A bucket that matches a recorded injog draws the injog skin instead, but only
                // before ordering starts. When the first injog is the top bucket shown and the
                // index is past Count - m_injogPosition, the plain skin one bucket lower is drawn
                // as well.
                if (m_injogList.Contains(i) && !m_orderDeckTime && !m_afterOrdered)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftInjogSkin[(m_settings.m_cardsLeftInjogSkin.Length - 1) - i]));

                    //for the split view
                    if (m_deck.value.Count - m_injogPosition < m_cardShuffleIndex && m_injogList[0] == bucketIndex)
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[(bucketCount - 1) - (i + 1)]));

                    continue;
                }

                skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[(bucketCount - 1) - i]));
            }

            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin52));
        }
        // Refilling the skin leaves slot attachments stale. Resetting slots to the setup pose and
        // re-applying the animation state puts the current animation's keyed attachments back on
        // top of the new skin.
        skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Rebuilds the skin of the hand that gives cards. The player skin goes on first; then a full
    /// pack at index 0, only the empty skin once every card is gone, and in between a stack that
    /// shrinks as the index grows. The last three entries of m_cardsRightSkin are left out of the
    /// plain stack, so it uses Length - 3 buckets. In the ordering pass with an injog recorded,
    /// three gap skins are drawn at the first injog's bucket.
    /// </summary>
    void SkinRightUpdate(ISkeletonAnimation animated)
    {
        var skeleton = m_rightHandSkeleton.Skeleton;
        // Unlike the left hand, the fraction here is taken over Count - 1.
        int currentDeckCount = m_deck.value.Count - 1;

        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSkin);
        if (m_cardShuffleIndex <= 0)
        {
            // Outside the ordering pass, or in it with no injog recorded, the plain full pack is
            // drawn from the first Length - 3 skins.
            if (!m_orderDeckTime || (m_injogList.Count <= 0 && m_orderDeckTime))
            {
                for (int i = 0; i < m_settings.m_cardsRightSkin.Length - 3; i++)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[i]));
                }
            }
            else
            {
                // Each injog bucket marks itself and the next two indices as gap positions.
                // Because i only grows, those later indices are then drawn from
                // m_cardsRightGapSkin, except while a shuffle animation plays.
                List<int> tempInjogList = new List<int>();

                for (int i = 0; i < m_settings.m_cardsRightSkin.Length; i++)
                {
                    if (m_injogList.Contains(i))
                    {
                        for (int j = 0; j < 3; j++)
                        {
                            tempInjogList.Add(i + j);
                        }
                    }

                    if (tempInjogList.Contains(i) && !m_animationPlay)
                    {
                        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[(m_settings.m_cardsRightGapSkin.Length - ((3 + 1))) - i]));
                        continue;
                    }

                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[(m_settings.m_cardsRightSkin.Length - 1) - i]));
                }
            }
        }
        else if (m_cardShuffleIndex >= m_deck.value.Count)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightEmptySkin));
        }
        else
        {
            var bucketCount = m_settings.m_cardsRightSkin.Length - 3;
            // With thirteen right skins (ten buckets), 52 cards and index 13: 13/51 is about
            // 0.255, times ten is 2.55, the ceiling is 3, and minus one gives 2, so the plain loop
            // below adds skins 9 down to 1.
            var bucketIndex = Mathf.CeilToInt(bucketCount * Mathf.InverseLerp(0, currentDeckCount, m_cardShuffleIndex)) - 1;

            //We can also only have half of our cards showing every shufffle can't have 0
            bucketIndex = Mathf.Clamp(bucketIndex, 1, bucketCount);

            // injogTime means the ordering pass with at least one injog; only then is the stack
            // split around the first injog's bucket. The lower clamp above keeps skin index
            // bucketIndex - 1 at zero or more.
            bool injogTime = m_injogList.Count > 0 && m_orderDeckTime;

            List<int> tempInjogList = new List<int>();
            int highestGap = 0;

            if (injogTime)
            {
                highestGap = m_injogList[0];

                for (int i = 0; i < m_injogList.Count; i++)
                {
                    int injogIndex = m_injogList[i];
                    for (int j = 0; j < 3; j++)
                    {
                        tempInjogList.Add(injogIndex + j);
                    }
                }
            }

            if (!injogTime)
            {
                for (int i = 0; i <= (bucketCount - 1) - (bucketIndex - 1); i++)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[(bucketCount - 1) - i]));
                }
            }
            else
            {
                // The gap starts at (bucketCount - 1) - highestGap using the plain bucket count.
                // After the three reserved entries are added back, the end of the range is three
                // higher, so exactly three gap skins are drawn. Example with ten buckets and first
                // injog bucket 2: the gap covers 7, 8 and 9, skins 10 to 12 go above it, and skins
                // 6 down to bucketIndex - 1 go below.
                var injogBucketcount = (bucketCount - 1) - highestGap;

                bucketCount += 3;

                var injogBuckettCount = (bucketCount - 1) - highestGap;

                for (int i = highestGap; i >= 0; i--)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[(bucketCount - 1) - i]));
                }

                for (int i = injogBucketcount; i < injogBuckettCount; i++)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightGapSkin[i]));
                }

                for (int i = injogBucketcount - 1; i >= (bucketIndex - 1); i--)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[i]));
                }

                if (!m_orderDeckTime)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin52));
                }
            }
        }

        // InjogShuffle sets this flag for the length of its animation, adding skin 0 on top of the
        // stack chosen above.
        if (m_injogAddskin)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[0]));
        }

        skeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(skeleton);
    }

    /// <summary>
    /// First pass. After the "run" phase completes and suspicion timing starts, it waits for a
    /// first gesture, performs that cut and records the resulting index as m_initialCutPosition. It
    /// then reads gestures once per frame until the index reaches Count - 1 or a pack cut flags the
    /// end. If a card was injogged, it hands over to OrderDeckShuffle; otherwise the technique ends
    /// here.
    /// </summary>
    IEnumerator ShuffleSequence()
    {
        yield return m_settings.techPhaseController.CompletedPhase("run");
        suspicionSystem.StartTiming();

        bool press = false;

        if (m_controllerInputDevice)
        {
            bool packShuffle = false;
            bool singleShuffle = false;
            // Gamepad: a downward swipe or D-pad south picks a pack cut, and up or north picks a
            // single card. Both checks run, so both flags can be set in the same frame, and then
            // both cuts play, pack first.
            while (!(m_input.SwipeDown || m_input.SwipeTop || m_input.ControllerDpadPressNorth || m_input.ControllerDpadPressSouth))
            {
                yield return null;
            }

            if (m_input.SwipeDown || m_input.ControllerDpadPressSouth)
            {
                press = true;
                packShuffle = true;
            }
            if (m_input.SwipeTop || m_input.ControllerDpadPressNorth)
            {
                press = true;
                singleShuffle = true;
            }

            if (packShuffle)
            {
                yield return StartCoroutine(PackCardShuffle());
                m_initialCutPosition = m_cardShuffleIndex;
                UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("pack-shuffle");
            }

            if (singleShuffle)
            {
                yield return StartCoroutine(SingleCardShuffle());
                m_initialCutPosition = m_cardShuffleIndex;
                UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("single-card-shuffle");
            }
        }
        else if (!m_controllerInputDevice)
        {
            // Touch: a downward swipe runs the pack cut and a tap runs the single-card cut, each
            // only while PointerTouch is false. Here singleShuffle leads to PackCardShuffle and
            // packShuffle to SingleCardShuffle, which gives each gesture the same action as in the
            // other branches.
            bool singleShuffle = false;
            bool packShuffle = false;
            // Wait for input
            while (true)
            {
                if (m_input.SwipeDown && !m_input.PointerTouch)
                {
                    singleShuffle = true;
                    break;
                }

                if (m_input.Tap && !m_input.PointerTouch)
                {
                    packShuffle = true;
                    break;
                }

                yield return null;
            }

            if (singleShuffle)
            {
                yield return StartCoroutine(PackCardShuffle());
                m_initialCutPosition = m_cardShuffleIndex;
                UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("pack-shuffle");
            }
            if (packShuffle)
            {
                yield return StartCoroutine(SingleCardShuffle());
                m_initialCutPosition = m_cardShuffleIndex;
                UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("single-card-shuffle");
            }
        }

        m_input.Reset();

        while (true)
        {
            bool packShuffle = false;
            bool singleShuffle = false;

            // press carries over from the first cut, so on a gamepad no new cut starts until a Tap
            // is seen with none of the checked D-pad directions held. The injog check comes first
            // and sets press, so an injog and another cut never share a frame.
            if (m_controllerInputDevice)
            {
                if (!press)
                {
                    if (m_input.SwipeRight || m_input.ControllerDpadPressEast)
                    {
                        press = true;
                        yield return StartCoroutine(InjogShuffle());
                        yield return m_settings.techPhaseController.CompletedPhase("injog-shuffle");
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeDown || m_input.ControllerDpadPressSouth)
                    {
                        press = true;
                        packShuffle = true;
                    }
                }
                if (!press)
                {
                    if (m_input.SwipeTop || m_input.ControllerDpadPressNorth)
                    {
                        press = true;
                        singleShuffle = true;
                    }
                }
                if (press && m_input.Tap && !m_input.ControllerDpadPressEast && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth)
                {
                    press = false;
                }
            }
            else if (!m_controllerInputDevice)
            {
                // On touch, at most one action is taken per frame, in the order tap, right swipe,
                // down swipe. press is cleared again in the same frame when no pointer is down,
                // and the input is reset with it.
                if (!press && !m_input.PointerTouch && m_input.Tap)
                {
                    press = true;
                    singleShuffle = true;
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeRight)
                {
                    press = true;
                    yield return StartCoroutine(InjogShuffle());
                    yield return m_settings.techPhaseController.CompletedPhase("injog-shuffle");
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                {
                    press = true;
                    packShuffle = true;
                }

                if (press && !m_input.PointerTouch)
                {
                    press = false;
                    m_input.Reset();
                }
            }

            if (packShuffle)
            {
                yield return StartCoroutine(PackCardShuffle());
                if (m_injogList.Count <= 0)
                    UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("pack-shuffle");
            }

            // While no injog exists, the list's last card is flagged Stacked before each
            // single-card cut, and the stack UI is refreshed after the cut. Once an injog exists,
            // neither step runs in this loop.
            if (singleShuffle)
            {
                if (m_injogList.Count <= 0)
                    m_deck.value[m_deck.value.Count - 1].AddState(CardState.Stacked);
                yield return StartCoroutine(SingleCardShuffle());
                if (m_injogList.Count <= 0)
                    UpdateDisplay();
                yield return m_settings.techPhaseController.CompletedPhase("single-card-shuffle");
            }

            // Passing the bottom card, or a pack cut that flagged the end, closes the first pass.
            // With an injog made and the deck still tracked, the loop breaks to start the ordering
            // pass; otherwise the technique ends.
            if (m_cardShuffleIndex >= m_deck.value.Count - 1 || m_firstPartEndShuffle)
            {
                //break if we have injogged
                if (m_injogList.Count > 0 && m_shuffleDeck.trackedDeck)
                    break;

                EndTechnique();
                yield break;
            }

            yield return null;
        }

        // OrderDeckShuffle runs as its own coroutine, and this one finishes right after starting
        // it.
        StartCoroutine(OrderDeckShuffle());
    }

    /// <summary>
    /// Second pass. Normally it plays the drop animation, shuffles back all cards left in the right
    /// hand at the transfer-down event, and resets the index at the transfer-up event. With
    /// SkipToOrder set, it jumps both drop tracks to their end and makes the same deck move at
    /// once. It then clears Injog states, waits for the "square-deck" phase and reads pack and
    /// single-card gestures until the index reaches Count - 1 - m_injogPosition, which marks
    /// success.
    /// </summary>
    IEnumerator OrderDeckShuffle()
    {
        bool press = false;
        //Drop down second time sequence
        if (!SkipToOrder)
        {
            var leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
            var rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

            yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

            // Everything from the current index to the end moves in one step. The index and the
            // deck's cardIndex are set to Count, so the left hand shows full and the right hand
            // empty.
            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);
            m_cardShuffleIndex = m_deck.value.Count;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            m_deck.Raise();

            //stop the animation from playing until its shuffled so it does not puff up the pack size
            rightTrack.TimeScale = leftTrack.TimeScale = 0f;

            if (!SkipToOrder)
            {
                yield return m_settings.techPhaseController.CompletedPhase("first-pass");
            }

            rightTrack.TimeScale = leftTrack.TimeScale = 1f;

            yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);

            // Back at 0 by the transfer-up event, the right hand again shows the full pack as it
            // takes the cards back.
            m_cardShuffleIndex = 0;

            yield return new WaitForSpineAnimationComplete(rightTrack);
        }
        else
        {
            var leftTrack = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
            var rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

            // Setting TrackTime to TrackEnd finishes both drop animations at once, so no transfer
            // events are waited for.
            rightTrack.TrackTime = rightTrack.TrackEnd;
            leftTrack.TrackTime = leftTrack.TrackEnd;

            // UpdateDisplay reads m_injogPosition one above its stored value for this refresh
            // only; the decrement restores it before it serves as the ordering target.
            m_injogPosition++;
            UpdateDisplay();
            m_injogPosition--;

            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);
            m_cardShuffleIndex = m_deck.value.Count;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            m_deck.Raise();
            m_cardShuffleIndex = 0;
        }

        if (SkipToOrder)
        {
            // Skipped runs never went through ShuffleSequence, so the "run" phase is awaited here
            // instead.
            yield return m_settings.techPhaseController.CompletedPhase("run");
        }

        // From here on, the cut helpers clamp or jump to the injog target and the right hand draws
        // gap skins. m_afterOrdered keeps the left hand from drawing injog skins.
        m_orderDeckTime = true;

        m_afterOrdered = true;

        //end of the first shuffle order phase
        //stop us from toggling the state for the initial swipe
        m_cardShufflePhaseTwo = true;

        // Injog states are cleared on every card once ordering begins; m_injogList still holds the
        // bucket for the skins and the cut limits.
        for (int i = 0; i < m_deck.value.Count; i++)
        {
            if (m_deck.value[i].cardState == CardState.Injog)
                m_deck.value[i].SetState(CardState.None);
        }

        m_shuffleDeck.UpdateDisplay(m_cardShuffleIndex, true);
        if (!SkipToOrder)
        {
            yield return m_settings.techPhaseController.CompletedPhase("square-deck");
        }

        bool complete = true;
        while (complete)
        {
            bool packShuffle = false;
            bool singleShuffle = false;

            if (m_controllerInputDevice)
            {
                // Same gestures as the first pass, but without the injog. On a gamepad, press is
                // released by a Tap with neither north nor south held.
                if (!press)
                {
                    if (m_input.SwipeDown || m_input.ControllerDpadPressSouth)
                    {
                        press = true;
                        packShuffle = true;
                    }
                }

                if (!press)
                {
                    if (m_input.SwipeTop || m_input.ControllerDpadPressNorth)
                    {
                        press = true;
                        singleShuffle = true;
                    }
                }
                if (press && m_input.Tap && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth)
                {
                    press = false;
                }
            }
            else if (!m_controllerInputDevice)
            {
                if (!press && !m_input.PointerTouch && m_input.Tap)
                {
                    press = true;
                    singleShuffle = true;
                }
                else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
                {
                    press = true;
                    packShuffle = true;
                }

                if (press && !m_input.PointerTouch)
                {
                    press = false;
                    m_input.Reset();
                }
            }

            if (packShuffle)
            {
                yield return StartCoroutine(PackCardShuffle());
                yield return m_settings.techPhaseController.CompletedPhase("pack-shuffle");
            }

            if (singleShuffle)
            {
                yield return StartCoroutine(SingleCardShuffle());
                yield return m_settings.techPhaseController.CompletedPhase("single-card-shuffle");
            }

            //the position of our injog from the bottom
            var cardpos = m_deck.value.Count - 1 - m_injogPosition;
            // With 52 cards and m_injogPosition 19, the target is 51 - 19 = 32. The cut helpers
            // clamp or jump to exactly that index, so reaching it ends the pass as a success.
            if (m_cardShuffleIndex >= cardpos)
            {
                m_techniqueSuccessfullyCompleted = true;
                yield return m_settings.techPhaseController.CompletedPhase("injog-reached");
                complete = false;
            }

            yield return null;
        }

        EndTechnique();
    }


    /// <summary>
    /// Stops every coroutine, including the pass that called it, before FinishSequence is started,
    /// so only the finishing sequence keeps running. Suspicion timing stops after that sequence has
    /// been started.
    /// </summary>
    public void EndTechnique()
    {
        StopAllCoroutines();
        //Ensure the final display is correct even if we fail
        if (!m_techniqueSuccessfullyCompleted)
        {
            handStackUI.Refresh(m_deck, true);
        }

        // A null constraint set counts as passing. The failure flag is only ever raised here,
        // never cleared.
        if (m_stackConstraints != null && !m_stackConstraints.IsSatisfiedBy(m_deck, CardState.None, true))
        {
            if (failedTechniqueVar != null)
            {
                if (failedTechniqueVar.value == false)
                {
                    failedTechniqueVar.value = true;
                }
            }
        }

        m_input.Deactivate();
        StartCoroutine(FinishSequence());
        suspicionSystem.StopTiming();
    }

    /// <summary>
    /// Cuts one card. It chooses a right-hand animation by how far through the deck the index is,
    /// plays both shuffle animations, and moves the card at the transfer-down event so the deck
    /// changes as the hands meet. In the ordering pass with an injog, once the next index falls in
    /// a bucket at or beyond bucketSize - m_injogList[0], the cut jumps straight to the injog
    /// target instead.
    /// </summary>
    IEnumerator SingleCardShuffle()
    {
        int bucketSize = m_settings.m_rightShuffleAnim.Length;
        // With eight animations, 52 cards and index 20: 20/51 is about 0.39, times eight is 3.14,
        // the ceiling is 4, and minus one gives 3. At index 0 the result is -1, which the clamp
        // raises to 0.
        var bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;

        //We can also only have half of our cards showing every shufffle can't have 0
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);

        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex], false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        if (m_orderDeckTime && m_injogList.Count > 0)
        {
            //Making sure the nex shuffle is back to zero at the buttom index.
            bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex + 1)) - 1;

            //We can also only have half of our cards showing every shufffle can't have 0
            bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);

            // Example with ten animations and first injog bucket 3: once the next index maps to
            // bucket 7 or higher, every remaining card up to Count - 1 - m_injogPosition moves in
            // this one cut.
            if (bucketIndex >= bucketSize - m_injogList[0])
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, (m_deck.value.Count - 1) - m_injogPosition);
                m_cardShuffleIndex = (m_deck.value.Count - 1) - m_injogPosition;
                m_deck.value.cardIndex = m_cardShuffleIndex;
                m_deck.Raise();
            }
            else
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
                m_cardShuffleIndex++;
                m_deck.value.cardIndex = m_cardShuffleIndex;
                m_deck.Raise();
            }
        }
        else
        {
            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
            m_cardShuffleIndex++;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            m_deck.Raise();
        }

        m_animationPlay = false;
    }

    /// <summary>
    /// Cuts one card while stepping it out of line. It records the animation bucket of the current
    /// index in m_injogList and the index in m_injogCardPosition, marks the list's last card Injog,
    /// then moves one card like a single cut. Only the first injog sets m_injogPosition; later
    /// injogs add buckets and raise the counter but keep that target.
    /// </summary>
    IEnumerator InjogShuffle()
    {
        int bucketCount = m_settings.m_rightShuffleAnim.Length;
        var bucketIndex = Mathf.CeilToInt(bucketCount * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketCount - 1);

        m_injogAddskin = true;
        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightInjogAnim, false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        m_injogList.Add(bucketIndex);
        m_injogCardPosition.Add(m_cardShuffleIndex);
        m_deck.value[m_deck.value.Count - 1].SetState(CardState.Injog);
        m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);
        m_cardShuffleIndex++;
        m_deck.value.cardIndex = m_cardShuffleIndex;
        m_deck.Raise();

        //set the injog position to after the last card
        if (m_injogPosition == m_deck.value.Count - 1)
        {
            // Example: an injog made at index 20 leaves the index at 21, so m_injogPosition
            // becomes 19. With 52 cards, the ordering pass later stops at 51 - 19 = 32.
            m_injogPosition = m_cardShuffleIndex - 2;
        }

        m_injogAddskin = false;
        m_animationPlay = false;

        if (m_settings.injogCountVar != null)
            m_settings.injogCountVar.value += 1;
    }

    /// <summary>
    /// Cuts a random block of cards. The block is shortened so it never overshoots the injog target
    /// in the ordering pass, or the bottom card otherwise. In the first pass, a block that would
    /// still reach the bottom card only sets m_firstPartEndShuffle and returns with no animation.
    /// The deck moves at the transfer-down event, with the same jump to the injog target as
    /// SingleCardShuffle.
    /// </summary>
    IEnumerator PackCardShuffle()
    {
        int bucketSize = m_settings.m_rightShuffleAnim.Length;
        // Integer Random.Range excludes its upper bound, so the block holds 9 to 23 cards.
        int randomPack = Random.Range(9, 24);

        /*if pack is too big and on the second phase of the order and we would land on or pass the injog
          card reduce it to fit in the cut to make sure we do not remove it */
        if (m_cardShuffleIndex + randomPack > (m_deck.value.Count - 1) - m_injogPosition && m_orderDeckTime)
        {
            // Example: 52 cards and m_injogPosition 19 give a target of 32. From index 25, a block
            // of 15 would reach 40, so it is cut by 8 to land on 32. If the index is already at or
            // past the target, the reduction would leave nothing, and the block keeps its size.
            var bucketReduce = (m_cardShuffleIndex + randomPack) - ((m_deck.value.Count - 1) - m_injogPosition);
            if (randomPack - bucketReduce > 0)
                randomPack -= bucketReduce;
        }
        //do the same but just for the jog shuffle to the end of the deck
        else if (m_cardShuffleIndex + randomPack > m_deck.value.Count - 1)
        {
            // From index 40 with 52 cards, a block of 15 would pass 51 and is shortened by 4 to
            // 11. In the first pass, that block then reaches 51 and triggers the end check below.
            var bucketReduce = m_cardShuffleIndex + randomPack - (m_deck.value.Count - 1);
            if (randomPack - bucketReduce > 0)
                randomPack -= bucketReduce;
        }

        //check if we are going to inogg all the way the the end and making sure we have atleast one cut
        if (!m_firstPartEndShuffle && !m_orderDeckTime && m_cardShuffleIndex + randomPack >= m_deck.value.Count - 1)
        {
            m_firstPartEndShuffle = true;
            yield break;
        }

        // Unlike the single cut, the bucket comes from the landing index rather than the current
        // one.
        var bucketIndex = Mathf.CeilToInt(bucketSize * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex + randomPack)) - 1;
        bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize - 1);

        m_animationPlay = true;
        m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex], false);

        yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

        if (m_orderDeckTime && m_injogList.Count > 0)
        {
            if (bucketIndex >= bucketSize - m_injogList[0])
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, (m_deck.value.Count - 1) - m_injogPosition);
                m_cardShuffleIndex = (m_deck.value.Count - 1) - m_injogPosition;
                m_deck.value.cardIndex = m_cardShuffleIndex;
                m_deck.Raise();
            }
            else
            {
                m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);
                m_cardShuffleIndex += randomPack;
                m_deck.value.cardIndex = m_cardShuffleIndex;
                m_deck.Raise();
            }
        }
        else
        {
            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);
            m_cardShuffleIndex += randomPack;
            m_deck.value.cardIndex = m_cardShuffleIndex;
            m_deck.Raise();

        }
        m_animationPlay = false;
    }

    /// <summary>
    /// Example: a first cut at 15, four players and one allowed mistake give a limit of 15 + 4 * 2
    /// = 23. Before any injog, m_injogPosition is Count - 1, which is above that limit, so the
    /// index-based refresh runs.
    /// </summary>
    void UpdateDisplay()
    {
        //Update the display to show the whole unordered deck to make it less cluttered
        if (m_injogPosition < m_initialCutPosition + (m_playerCount * (1 + m_settings.m_allowMistakesNumber)))
        {
            handStackUI.RefreshWithCardIndex(m_deck, m_injogPosition);
        }
        //otherwise show only the cards at the deck top index, to make it easier as we ramble
        else
        {
            handStackUI.RefreshWithCardIndex(m_deck, m_cardShuffleIndex);
            handStackUI.RefreshRange(m_deck, 0, m_cardShuffleIndex);
        }
    }

    /// <summary>
    /// Waits for the right hand's current animation. Unless the index sits exactly at Count - 1, it
    /// replays the drop with m_orderDeckTime cleared, so all remaining cards are shuffled back and
    /// the hands reset to index 0. After the "end" phase, it clears the display one frame later and
    /// disables the component, which also deactivates input through _OnDisable.
    /// </summary>
    IEnumerator FinishSequence()
    {
        if (!m_rightHandAnimState.GetCurrent(0).IsComplete)
            yield return new WaitForSpineAnimationComplete(m_rightHandAnimState.GetCurrent(0));

        if (m_cardShuffleIndex != (m_deck.value.Count - 1))
        {
            //Drop down second time sequence
            m_orderDeckTime = false;
            m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
            var track = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

            yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);

            m_deck.value.ShuffleBackDeck(m_cardShuffleIndex, m_deck.value.Count);
            m_cardShuffleIndex = m_deck.value.Count - 1;
            // An index of Count - 1 is enough for the left hand to show its full stack; both the
            // index and cardIndex return to 0 at the transfer-up event.
            m_deck.value.cardIndex = m_deck.value.Count;
            m_deck.Raise();

            yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent);

            m_cardShuffleIndex = 0;
            m_deck.value.cardIndex = m_cardShuffleIndex;

            yield return new WaitForSpineAnimationComplete(track);
        }

        yield return m_settings.techPhaseController.CompletedPhase("end");
        m_cardShuffleIndex = 0;
        yield return null;
        m_shuffleDeck.ClearDisplay();

        this.enabled = false;
    }
}
