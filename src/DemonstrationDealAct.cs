/*
 * Plays a Spine demonstration of dealing cards from a deck into 1 to 5 hands with 1 to 7 cards
 * each, using a left and a right hand skeleton. Run rebuilds both skeletons on a fresh combined
 * skin and makes the left hand's card show the deck's last card after each update. It then starts
 * the DealCards coroutine. For each hand in each cycle, that coroutine plays the matching deal
 * animation and waits for the right hand's down event. It then adds a per-player, per-card
 * attachment showing the card taken from the deck, and waits on phase gates. Taken cards are kept
 * in m_takenCards so they can be dealt back to the deck.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;


public class DemonstrationDealAct : Technique
{
    [SerializeField] private TechniquePhaseController techPhaseController;

    [InspectorButton(nameof(DebugRun))]
    [Header("Skeletons"), SerializeField] private SkeletonAnimation m_leftHandSkeleton;
    [SerializeField] private SkeletonAnimation m_rightHandSkeleton;

    [Header("Skin"), SerializeField, SpineSkin(defaultAsEmptyString: true, dataField: nameof(m_leftHandSkeleton))]
    private string m_leftInitSkin;
    [SerializeField, SpineSkin(defaultAsEmptyString: true, dataField: nameof(m_rightHandSkeleton))]
    private string m_rightInitSkin;

    [Header("Animations"), SerializeField, SpineAnimation(dataField: nameof(m_leftHandSkeleton))]
    private string[] m_leftDealAnims;
    [SerializeField, SpineAnimation(dataField: nameof(m_rightHandSkeleton))]
    private string[] m_rightDealAnims;

    [Header("Events"), SerializeField, SpineEvent(dataField: nameof(m_rightHandSkeleton))]
    private string m_downEvent;

    [Header("Slots and Attachments"), SerializeField, SpineSlot(dataField: nameof(m_leftHandSkeleton))]
    private string m_cardSlotName;

    [SerializeField, SpineAttachment(dataField: nameof(m_leftHandSkeleton), slotField: nameof(m_cardSlotName), placeholdersOnly: true)]
    private string m_cardAttachmentName;

    private AnimationState m_leftHandAnimState => m_leftHandSkeleton.AnimationState;
    private AnimationState m_rightHandAnimState => m_rightHandSkeleton.AnimationState;

    private Cards m_deck;
    private int m_handsToDeal;
    private int m_cardsToDeal;

    public override string TechniqueName => "DealDemonstration";

    [Header("Debug")]
    [SerializeField, Range(1, 7)] private int m_debugCardsToDeal;
    [SerializeField, Range(1, 5)] private int m_debugHandsToDeal;

    private Coroutine m_dealCardsCoroutine;
    private Skin m_leftSkin;
    private Skin m_rightSkin;

    [SerializeField] private bool m_showMagician;

    /// <summary>
    /// Row index is hand count minus one, and entries are 1-based table positions. For example, 3
    /// hands use positions 1, 3 and 5, which pick deal animation indices 0, 2 and 4 and the names
    /// Player01, Player03 and Player05.
    /// </summary>
    private readonly int[][] m_handCountsToTablePositions = new int[][]
    {
        new[]{3},
        new[]{2,4},
        new[]{1,3,5},
        new[]{2,3,4,5},
        new[]{1,2,3,4,5}
    };

    /// <summary>
    /// Row index is the cards-per-hand count minus one, and each cycle reads one entry. For
    /// example, 2 cards gives Card04 in cycle 0 and Card05 in cycle 1.
    /// </summary>
    private readonly int[][] m_cardCountsToCardPositions = new int[][]
    {
        new[]{4},
        new[]{4,5},
        new[]{3,4,5},
        new[]{3,4,5,6},
        new[]{2,3,4,5,6},
        new[]{2,3,4,5,6,7},
        new[]{1,2,3,4,5,6,7}
    };

    /// <summary>
    /// Indexed by a 1-based position minus one, to build zero-padded skin and slot names.
    /// </summary>
    private readonly string[] m_numberStrings = new string[]
    {
        "01", "02", "03", "04", "05", "06", "07"
    };

    /// <summary>
    /// Cards removed from m_deck during a deal, held so they can be dealt back into it.
    /// </summary>
    private readonly Cards m_takenCards = new Cards();

    private void DebugRun()
    {
        Cards deck = new Cards();
        deck.FreshDeck(true);

        Run(deck, m_debugHandsToDeal, m_debugCardsToDeal);
    }

    /// <param name="handsToDeal">From 1-5</param>
    /// <param name="cardsToDeal">From 1-7</param>
    public void Run(Cards deck, int handsToDeal, int cardsToDeal)
    {
        this.enabled = true;
        // Returns the previous run's cards to the previous deck before m_deck is replaced.
        if (m_takenCards.Count > 0)
            m_takenCards.DealTo(m_deck, m_takenCards.Count);
        m_deck = deck;
        m_handsToDeal = handsToDeal;
        m_cardsToDeal = cardsToDeal;

        // The range checks only log and the run continues, so these values still index the
        // position tables later.
        if (m_handsToDeal < 1 || m_handsToDeal > 5)
            Debug.LogError("Invalid number of hands to deal", gameObject);

        if (m_cardsToDeal < 1 || m_cardsToDeal > 7)
            Debug.LogError("Invalid number of cards to deal", gameObject);

        // The magician skin or the "Player" character skin is chosen per skeleton, and both hands
        // follow the same flag.
        m_leftSkin = m_showMagician ? SpineSkinSelector.Instance.GetMagician(m_leftHandSkeleton.Skeleton) : SpineSkinSelector.Instance.GetCharacterSkin("Player", m_leftHandSkeleton.Skeleton);
        m_rightSkin = m_showMagician ? SpineSkinSelector.Instance.GetMagician(m_rightHandSkeleton.Skeleton) : SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);

        // Need to set original skin slots to null to get rid of attachments
        m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // The new skin is filled with the inspector's initial skin first, then the chosen
        // character skin.
        m_leftHandSkeleton.Skeleton.Skin.AddAttachments(m_leftHandSkeleton.Skeleton.Data.FindSkin(m_leftInitSkin));
        m_leftHandSkeleton.Skeleton.Skin.AddAttachments(m_leftSkin);
        // Slots are reset so they pick up attachments from the new skin, and Apply poses the
        // skeleton at once from its current animation state.
        m_leftHandSkeleton.Skeleton.SetSlotsToSetupPose();
        m_leftHandAnimState.Apply(m_leftHandSkeleton.Skeleton);

        // Removed before it is added, so repeated runs keep a single handler.
        m_leftHandSkeleton.UpdateComplete -= UpdateDisplayCard;
        m_leftHandSkeleton.UpdateComplete += UpdateDisplayCard;

        Skeleton rightSkeleton = m_rightHandSkeleton.Skeleton;
        rightSkeleton.SetSkin(new Skin("displaySkin"));
        rightSkeleton.Skin.AddAttachments(rightSkeleton.Data.FindSkin(m_rightInitSkin));
        rightSkeleton.Skin.AddAttachments(m_rightSkin);
        rightSkeleton.SetSlotsToSetupPose();
        m_rightHandAnimState.Apply(rightSkeleton);

        // A deal already in progress is stopped, and both tracks are cleared with a zero-duration
        // empty animation.
        if (m_dealCardsCoroutine != null)
        {
            StopCoroutine(m_dealCardsCoroutine);
            m_leftHandAnimState.SetEmptyAnimation(0, 0);
            m_rightHandAnimState.SetEmptyAnimation(0, 0);
        }

        m_dealCardsCoroutine = StartCoroutine(DealCards());
    }

    /// <summary>
    /// Runs after each left-hand update and sets the placeholder card attachment to the deck's last
    /// card. That is the card the next Take in DealCards removes, so the held card previews the
    /// next card dealt.
    /// </summary>
    private void UpdateDisplayCard(ISkeletonAnimation _)
    {
        Skeleton skeleton = m_leftHandSkeleton.Skeleton;
        skeleton.Skin.GetAttachment(m_cardSlotName, m_cardAttachmentName, skeleton).SetRegion(CardAtlasRegions.instance[m_deck[m_deck.Count - 1]]);
    }

    private IEnumerator DealCards()
    {
        // A time scale of zero freezes the first deal animation as a still pose until the "run"
        // phase completes.
        m_rightHandAnimState.SetAnimation(0, m_rightDealAnims[0], false).TimeScale = 0;
        m_leftHandAnimState.SetAnimation(0, m_leftDealAnims[0], false).TimeScale = 0;

        yield return techPhaseController.CompletedPhase("run");

        for (int cycle = 0; cycle < m_cardsToDeal; ++cycle)
        {
            for (int hand = 0; hand < m_handsToDeal; ++hand)
            {
                // For example, with 3 hands and hand 1, this gives table position 3, so animation
                // index 2 is played on both hands.
                int tablePosition = m_handCountsToTablePositions[m_handsToDeal - 1][hand];
                TrackEntry currentEntry = m_rightHandAnimState.SetAnimation(0, m_rightDealAnims[tablePosition - 1], false);
                m_leftHandAnimState.SetAnimation(0, m_leftDealAnims[tablePosition - 1], false);

                // The card attachment appears only once the right hand reaches the down event.
                yield return new WaitForSpineEvent(m_rightHandAnimState, m_downEvent);

                // Add the card skin
                int cardPosition = m_cardCountsToCardPositions[m_cardsToDeal - 1][cycle];
                // For example, table position 3 and card position 4 give the skin
                // "StackDeal/Player03/Card04" and the slot "Player03_Card04".
                string playerString = $"Player{m_numberStrings[tablePosition - 1]}";
                string cardString = $"Card{m_numberStrings[cardPosition - 1]}";
                string skinString = $"StackDeal/{playerString}/{cardString}";

                Skeleton skel = m_rightHandSkeleton.Skeleton;
                Skin cardSkin = skel.Data.FindSkin(skinString);
                // Attachments are added to the live combined skin, so cards dealt earlier stay
                // visible as the loop continues.
                skel.Skin.AddAttachments(cardSkin);

                // Set raw display value
                string slotName = $"{playerString}_{cardString}";
                int slotIndex = skel.FindSlotIndex(slotName);
                
                Attachment displayAttachment = skel.Skin.GetAttachment(slotIndex, slotName);
                // Takes the last card, the same one UpdateDisplayCard was showing, and records it
                // for return.
                Card card = m_deck.Take(m_deck.Count - 1);
                m_takenCards.Add(card);
                displayAttachment.SetRegion(CardAtlasRegions.instance[card]);

                // Reset slot to setup pose
                skel.SetSlotAttachmentToSetupPose(slotIndex);

                // The full animation finishes before the per-card phase gate is awaited.
                yield return new WaitForSpineAnimationComplete(currentEntry);

                yield return techPhaseController.CompletedPhase("deal-card");
            }

            yield return techPhaseController.CompletedPhase("deal-cycle");
        }

        yield return techPhaseController.CompletedPhase("deal-complete");
        this.enabled = false;
    }

    /// <summary>
    /// Deals every card taken so far back into m_deck before the base disable handling runs.
    /// </summary>
    protected override void _OnDisable()
    {
        m_takenCards.DealTo(m_deck, m_takenCards.Count);

        base._OnDisable();
    }
}
