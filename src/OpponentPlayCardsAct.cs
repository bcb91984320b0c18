/*
 * Plays the card-playing animations for up to four opponents, one after another, with each blank
 * card showing a card face from the given deck. Run stores the deck and count, stops any routine
 * still playing, and hides every opponent object. RoutineRun then shows each opponent in turn
 * while its count is reached: it points the blank card attachments at card atlas regions, plays
 * that opponent's animation, waits for it to end, and hides it again. Deck positions start at a
 * random offset: opponents one to three read offset, offset+1 and offset+2, and opponent four
 * reads four cards from offset+3.
 */
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System.Collections;
using UnityEngine;

public class OpponentPlayCardsAct : Technique
{
    /// <summary>
    /// Each opponent rig names its blank card slot and attachment differently, so each gets its own
    /// pair of names for GetAttachment.
    /// </summary>
    readonly string m_slotName_opp1 = "CardBlank";
    readonly string m_attachmentName_opp1 = "CardBlank";

    readonly string m_slotName_opp2 = "Common/cardblank";
    readonly string m_attachmentName_opp2 = "cardblank";

    readonly string m_slotName_opp3 = "Common/cardblank";
    readonly string m_attachmentName_opp3 = "Common/cardblank";

    /// <summary>
    /// Opponent four has four card slots that share one attachment name.
    /// </summary>
    readonly string[] m_slotName_opp4 = { "cardblank", "cardblank2", "cardblank3", "cardblank4" };
    readonly string m_attachmentName_opp4 = "cardblank";

    [InspectorButton(nameof(DebugRun), typeof(OpponentPlayCardsAct))]
    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_oppSkeleton_01;
    [SerializeField] private SkeletonAnimation m_oppSkeleton_02_body;
    [SerializeField] private SkeletonAnimation m_oppSkeleton_02_hands;
    [SerializeField] private SkeletonAnimation m_oppSkeleton_03;
    [SerializeField] private SkeletonAnimation m_oppSkeleton_04;
    [Header("Opponents")]
    [SerializeField] private GameObject[] m_opponents;
    [Header("Skins")]
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_02_hands")] private string m_opponentTwoSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_02_hands")] private string m_opponentTwoDealSkin;
    [Space]
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_03")] private string m_opponentThreeSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_03")] private string m_opponentThreeDealSkin;
    [Space]
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_04")] private string m_opponentFourSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_04")] private string m_opponentFourCardOneSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_04")] private string m_opponentFourCardTwoSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_04")] private string m_opponentFourCardThreeSkin;
    [SerializeField, SpineSkin(dataField = "m_oppSkeleton_04")] private string m_opponentFourCardFourSkin;
    [Header("Animations")]
    [SerializeField, SpineAnimation(dataField = "m_oppSkeleton_01")] private string m_oppAnim_01;
    [SerializeField, SpineAnimation(dataField = "m_oppSkeleton_02_body")] private string m_oppAnim_02_body;
    [SerializeField, SpineAnimation(dataField = "m_oppSkeleton_02_hands")] private string m_oppAnim_02_hands;
    [SerializeField, SpineAnimation(dataField = "m_oppSkeleton_03")] private string m_oppAnim_03;
    [SerializeField, SpineAnimation(dataField = "m_oppSkeleton_04")] private string m_oppAnim_04;
    [Header("Settings")]
    [SerializeField] private int m_debugPlayerCount;
    [SerializeField] private CardsRef m_debugDeck;

    private int m_playerCount;
    private CardsRef m_deck;

    public override string TechniqueName => "Opponent Play Cards";

    public void DebugRun()
    {
        // The debug deck is reset with FreshDeck before each debug run.
        m_debugDeck.value.FreshDeck(true);

        Run(m_debugDeck, m_debugPlayerCount);
    }

    public void Run(CardsRef deck, int playerCount)
    {
        enabled = true;
        // Stopping the running routine means a second call restarts the sequence instead of
        // playing two sequences over the same skeletons.
        StopAllCoroutines();
        m_playerCount = playerCount;
        m_deck = deck;

        foreach (var opponent in m_opponents)
            opponent.SetActive(false);

        StartCoroutine(RoutineRun());
    }

    private IEnumerator RoutineRun()
    {
        // One offset is shared by all opponents. For example, an offset of 2 with four players
        // reads position 2 for opponent one, 3 and 4 for opponents two and three, and 5 to 8 for
        // opponent four.
        int randomOffset = Util.RandInt(1, 4);

        if (m_playerCount >= 1)
        {
            m_opponents[0].SetActive(true);

            var skeleton = m_oppSkeleton_01.Skeleton;
            // Opponent one builds no new skin, so the attachment comes from whatever skin its
            // skeleton already has.
            var attachmentOne = skeleton.Skin.GetAttachment(m_slotName_opp1, m_attachmentName_opp1, skeleton);
            // The deck card at the offset is looked up in CardAtlasRegions, and that region is set
            // on the blank attachment so it shows the card's face.
            attachmentOne.SetRegion(CardAtlasRegions.instance[m_deck.value[randomOffset, false]]);

            // The slots are reset to the setup pose so the updated attachment is shown before the
            // animation starts.
            skeleton.SetSlotsToSetupPose();
            skeleton.UpdateCache();

            var trackOne = m_oppSkeleton_01.AnimationState.SetAnimation(0, m_oppAnim_01, false);

            yield return new WaitForSpineAnimationComplete(trackOne);
            m_opponents[0].SetActive(false);
        }

        if (m_playerCount >= 2)
        {
            m_opponents[1].SetActive(true);

            // The combined skin is built before GetAttachment, so the card attachment is found in
            // the base or deal skin just added.
            m_oppSkeleton_02_hands.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
            m_oppSkeleton_02_hands.Skeleton.Skin.AddAttachments(m_oppSkeleton_02_hands.Skeleton.Data.FindSkin(m_opponentTwoSkin));
            m_oppSkeleton_02_hands.Skeleton.Skin.AddAttachments(m_oppSkeleton_02_hands.Skeleton.Data.FindSkin(m_opponentTwoDealSkin));

            var skeleton = m_oppSkeleton_02_hands.Skeleton;
            var attachmentTwo = skeleton.Skin.GetAttachment(m_slotName_opp2, m_attachmentName_opp2, skeleton);
            attachmentTwo.SetRegion(CardAtlasRegions.instance[m_deck.value[1 + randomOffset, false]]);

            // The body animation starts alongside the hands but is not awaited. Only the hands
            // track decides when this opponent is hidden.
            m_oppSkeleton_02_body.AnimationState.SetAnimation(0, m_oppAnim_02_body, false);

            skeleton.SetSlotsToSetupPose();
            skeleton.UpdateCache();
            var trackTwo = m_oppSkeleton_02_hands.AnimationState.SetAnimation(0, m_oppAnim_02_hands, false);

            yield return new WaitForSpineAnimationComplete(trackTwo);
            m_opponents[1].SetActive(false);
        }

        if (m_playerCount >= 3)
        {
            m_opponents[2].SetActive(true);

            m_oppSkeleton_03.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
            m_oppSkeleton_03.Skeleton.Skin.AddAttachments(m_oppSkeleton_03.Skeleton.Data.FindSkin(m_opponentThreeSkin));
            m_oppSkeleton_03.Skeleton.Skin.AddAttachments(m_oppSkeleton_03.Skeleton.Data.FindSkin(m_opponentThreeDealSkin));

            var skeleton = m_oppSkeleton_03.Skeleton;
            var attachmentThree = skeleton.Skin.GetAttachment(m_slotName_opp3, m_attachmentName_opp3, skeleton);
            attachmentThree.SetRegion(CardAtlasRegions.instance[m_deck.value[2 + randomOffset, false]]);

            skeleton.SetSlotsToSetupPose();
            skeleton.UpdateCache();
            var trackThree = m_oppSkeleton_03.AnimationState.SetAnimation(0, m_oppAnim_03, false);

            yield return new WaitForSpineAnimationComplete(trackThree);
            m_opponents[2].SetActive(false);
        }

        if (m_playerCount >= 4)
        {
            m_opponents[3].SetActive(true);

            // All four card skins are layered on the base skin so that each card slot has an
            // attachment to look up.
            m_oppSkeleton_04.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
            m_oppSkeleton_04.Skeleton.Skin.AddAttachments(m_oppSkeleton_04.Skeleton.Data.FindSkin(m_opponentFourSkin));
            m_oppSkeleton_04.Skeleton.Skin.AddAttachments(m_oppSkeleton_04.Skeleton.Data.FindSkin(m_opponentFourCardOneSkin));
            m_oppSkeleton_04.Skeleton.Skin.AddAttachments(m_oppSkeleton_04.Skeleton.Data.FindSkin(m_opponentFourCardTwoSkin));
            m_oppSkeleton_04.Skeleton.Skin.AddAttachments(m_oppSkeleton_04.Skeleton.Data.FindSkin(m_opponentFourCardThreeSkin));
            m_oppSkeleton_04.Skeleton.Skin.AddAttachments(m_oppSkeleton_04.Skeleton.Data.FindSkin(m_opponentFourCardFourSkin));

            var skeleton = m_oppSkeleton_04.Skeleton;

            // Each of the four slots gets a consecutive card from the deck, starting three past the
            // random offset.
            for (int i = 0; i < 4; i++)
            {
                var attachmentFour = skeleton.Skin.GetAttachment(m_slotName_opp4[i], m_attachmentName_opp4, skeleton);
                attachmentFour.SetRegion(CardAtlasRegions.instance[m_deck.value[3 + i + randomOffset, false]]);
            }

            skeleton.SetSlotsToSetupPose();
            skeleton.UpdateCache();
            var trackFour = m_oppSkeleton_04.AnimationState.SetAnimation(0, m_oppAnim_04, false);

            yield return new WaitForSpineAnimationComplete(trackFour);
            m_opponents[3].SetActive(false);
        }

        // After the last opponent within the count finishes, the act disables itself. With a count
        // of 0 no branch runs, and it disables at once.
        enabled = false;
    }
}
