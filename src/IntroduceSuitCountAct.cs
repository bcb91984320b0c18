/*
 * Plays a five-card Spine demonstration on the player skeleton. Run takes a hand, builds a fresh
 * display skin from the character skin plus the initial skin, and puts each card's atlas region on
 * a card attachment. It then starts a coroutine that plays an entry clip, waits for the "start"
 * phase, and raises each card whose suit shares a flag with the hand's most common suits using an
 * upper-then-lower clip pair. The coroutine ends with an exit clip and the "end" phase.
 * ExitTechnique stops the sequence, and the hand must hold at least five cards because indexes 0
 * to 4 are read.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Demonstration of the count of a suit from a card value that the brown cards will be belonging to.
/// This uses the Spine 2D renderer to run the animations.
/// </summary>
public class IntroduceSuitCountAct : Technique
{
    [SerializeField]
    private TechniquePhaseController techPhaseController;
    [InspectorButton(nameof(DebugRun))]
    [Header("Skeleton")]
    [SerializeField]
    private SkeletonAnimation m_playerSkeleton;
    [Header("Skin")]
    [SpineSkin(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_initSkin;
    [Header("Animations")]
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardAnim;
    [Space]
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5EntryAnim;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5ExitAnim;
    [Space]
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardUpperCard_01;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardUpperCard_02;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardUpperCard_03;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardUpperCard_04;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardUpperCard_05;
    [Space]
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardLowerCard_01;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardLowerCard_02;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardLowerCard_03;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardLowerCard_04;
    [SpineAnimation(dataField: "m_playerSkeleton")]
    [SerializeField]
    private string m_5CardLowerCard_05;

    private Cards m_explanationCards;
    private int m_handCardCount;
    private Skin m_playerSkin;

    public override string TechniqueName => "Intro Suit Count";

    private Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

    public void DebugRun()
    {
        // Five cards are dealt from a new deck so Run gets exactly the count that SetUpCards and
        // CountIntroduction index.
        var deck = new Cards();
        deck.FreshDeck(true);

        var hand = new Cards();
        deck.DealTo(hand, 5);

        Run(hand);
    }

    public void Run(Cards hand)
    {
        enabled = true;
        // Stopping earlier coroutines first makes a second Run restart the sequence rather than
        // run two sequences over one animation state.
        StopAllCoroutines();

        m_explanationCards = hand;
        // This looping clip holds the pose until CountIntroduction replaces track 0 with the entry
        // clip.
        m_playerAnimState.SetAnimation(0, m_5CardAnim, true);
        // Fixed at five: SetUpCards loops over this count, and CountIntroduction checks cards 0 to
        // 4 one by one.
        m_handCardCount = 5;
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_playerSkeleton.Skeleton);
        m_playerSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // The character skin goes in first and the initial skin second, so where both define the
        // same slot and attachment name, the initial skin's attachment wins.
        m_playerSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);
        m_playerSkeleton.Skeleton.Skin.AddAttachments(m_playerSkeleton.Skeleton.Data.FindSkin(m_initSkin));
        // Resets the slots so they show attachments from the new display skin rather than from the
        // skin set before.
        m_playerSkeleton.Skeleton.SetSlotsToSetupPose();

        // Must run after the skin is built, because it looks attachments up in Skeleton.Skin.
        SetUpCards();
        StartCoroutine(CountIntroduction());
    }

    //These are for holding the on-card texts and how they attach to the card attachments:
    private readonly string[] m_slotName = {"Common/cardblank0","Common/cardblank1","Common/cardblank2","Common/cardblank3","Common/cardblank4","Common/cardblank5","TopCard"};
    /// <summary>
    /// Paired by index with m_slotName. The last entry, TopCard, is reserved for the last hand
    /// card, so cardblank4 and cardblank5 get no region set here.
    /// </summary>
    private readonly string[] m_attachmentName = {"Card 0","Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    private void SetUpCards()
    {
        var skeleton = m_playerSkeleton.Skeleton;//For easier reference of the skeleton

        for (int i = 0; i < m_handCardCount; i++)
        {
            // Example with five cards: i = 4 goes to the TopCard slot, and i = 0 to 3 go to
            // cardblank0 to cardblank3.
            if (i == m_handCardCount - 1)//Handle the edge-par card
            {
                // Card regions come from CardAtlasRegions.instance keyed by the card itself.
                skeleton.Skin.GetAttachment(m_slotName[m_slotName.Length - 1], m_attachmentName[m_attachmentName.Length - 1], skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]]);
            }
            else
            {
                skeleton.Skin.GetAttachment(m_slotName[i], m_attachmentName[i], skeleton).SetRegion(CardAtlasRegions.instance[m_explanationCards[i]]);
            }
        }
    }

    private IEnumerator CountIntroduction()
    {
        // Every clip uses track 0, so each SetAnimation replaces the one before; waiting for
        // completion keeps the clips strictly in sequence.
        TrackEntry entry = m_playerAnimState.SetAnimation(0, m_5EntryAnim, false);
        yield return new WaitForSpineAnimationComplete(entry);
        // The entry clip finishes before this wait, and no card is raised until the phase
        // controller reports "start" complete.
        yield return techPhaseController.CompletedPhase("start");
        // The result is tested with a bitwise AND below. A card is raised when its suit shares any
        // flag with it; for example, if the value includes Diamonds, a Diamonds card passes.
        Suit suitToRaise = m_explanationCards.GetMostCommonSuits();

        // Cards that fail the test are skipped entirely, so the sequence holds anywhere from zero
        // to five upper-and-lower pairs.
        if((m_explanationCards[0].suit & suitToRaise) > 0)
        {
            entry = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_01, false);
            yield return new WaitForSpineAnimationComplete(entry);
            entry = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_01, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }

        if ((m_explanationCards[1].suit & suitToRaise) > 0)
        {
            entry = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_02, false);
            yield return new WaitForSpineAnimationComplete(entry);
            entry = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_02, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }

        if ((m_explanationCards[2].suit & suitToRaise) > 0)
        {
            entry = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_03, false);
            yield return new WaitForSpineAnimationComplete(entry);
            entry = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_03, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }

        if ((m_explanationCards[3].suit & suitToRaise) > 0)
        {
            entry = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_04, false);
            yield return new WaitForSpineAnimationComplete(entry);
            entry = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_04, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }

        if ((m_explanationCards[4].suit & suitToRaise) > 0)
        {
            entry = m_playerAnimState.SetAnimation(0, m_5CardUpperCard_05, false);
            yield return new WaitForSpineAnimationComplete(entry);
            entry = m_playerAnimState.SetAnimation(0, m_5CardLowerCard_05, false);
            yield return new WaitForSpineAnimationComplete(entry);
        }

        // The exit clip plays even when no card was raised.
        entry = m_playerAnimState.SetAnimation(0, m_5ExitAnim, false);
        yield return new WaitForSpineAnimationComplete(entry);
        // The coroutine does not disable the component when it ends; only ExitTechnique does that.
        yield return techPhaseController.CompletedPhase("end");
    }

    public void ExitTechnique()
    {
        // This cuts the sequence wherever it is, including mid-clip or while waiting on a phase;
        // the current Spine animation is not touched.
        StopAllCoroutines();
        enabled = false;
    }
}
