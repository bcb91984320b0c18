/*
 * Runs a five-round card deal on two Spine skeletons, one for the body and one for the hands. Run
 * stores the deck and hands, applies skins, subscribes UpdateShownCard to the hands skeleton's
 * updates and starts the Dealing coroutine. Each round deals one card to the spied hand and to
 * every other hand while a deal animation plays, then deals one to the self hand with that round's
 * own animation. UpdateShownCard keeps a card attachment showing the spied hand's newest card.
 * StartTiming and StopTiming bracket the whole deal.
 */
using System.Collections;
using System.Collections.Generic;
 using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;
 using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

public class IndiscreetAct : Technique
{
    const int HandSize = 5;
    const int MinimumOtherHands = 1;
    const int MaximumOtherHands = 3;

    [InspectorButton("RunWithRandomDeck", typeof(IndiscreetAct))]
    [SerializeField] SkeletonAnimation handsSkeletonAnim;
    [SerializeField] SkeletonAnimation bodySkeletonAnim;
    /// <summary>
    /// Indexed by dealAnimIndex, so one to three other hands need at least three entries;
    /// dealSelfAnims and dealtSkins are indexed by round and need HandSize entries.
    /// </summary>
    [SerializeField, SpineAnimation(dataField = nameof(handsSkeletonAnim))] string[] dealAnims;
    [SerializeField, SpineAnimation(dataField = nameof(handsSkeletonAnim))] string[] dealSelfAnims;
    [SerializeField, SpineSkin(dataField = nameof(handsSkeletonAnim))] string armSkin;
    [SerializeField, SpineSkin(dataField = nameof(handsSkeletonAnim))] string[] dealtSkins;

    [Space]
    [SerializeField, Range(0.0f, 1.0f)] float slowAmount;
    public bool SlowMode = false;

    // Dealt sets
    Cards deck;
    Cards spiedHand;
    List<Cards> otherHands;
    Cards selfHand;

    Skin m_accompliceBodySkin;
    Skin m_accompliceHandsSkin;

    /// <summary>
    /// One other hand picks entry 0 and three pick entry 2; an empty list gives -1.
    /// </summary>
    int dealAnimIndex => otherHands.Count - 1; 

    AnimationState handsAnimState => handsSkeletonAnim.AnimationState;
    AnimationState bodyAnimState => bodySkeletonAnim.AnimationState;

    public override string TechniqueName => "Indiscreet";

    /// <summary>
    /// Deals a freshly built deck to empty spied and self hands plus one empty other hand.
    /// </summary>
    void RunWithRandomDeck()
    {
        Cards deck = new();
        deck.FreshDeck(true);

        List<Cards> others = new();
        others.Add(new());

        Run(deck, new(), others, new());
    }

    public void Run(Cards _deck, Cards _spiedHand, List<Cards> _otherHands, Cards _selfHand)
    {
        enabled = true;
        deck = _deck;
        spiedHand = _spiedHand;
        otherHands = _otherHands;
        selfHand = _selfHand;

        // Apply accomplice hand
        m_accompliceBodySkin = SpineSkinSelector.Instance.GetCharacterSkin(
            "Accomplice",
            bodySkeletonAnim.Skeleton
        );
        m_accompliceHandsSkin = SpineSkinSelector.Instance.GetCharacterSkin(
            "Accomplice",
            handsSkeletonAnim.Skeleton
        );
        bodySkeletonAnim.Skeleton.SetSkin(m_accompliceBodySkin);
        bodySkeletonAnim.Skeleton.SetSlotsToSetupPose();
        bodyAnimState.Apply(bodySkeletonAnim.Skeleton);

        // This only logs, so execution carries on with the given list.
        if (otherHands.Count > MaximumOtherHands || otherHands.Count < MinimumOtherHands)
            Debug.LogError("Invalid number of hands supplied to deal to.");

        handsSkeletonAnim.Skeleton.SetSlotsToSetupPose();
        bodyAnimState.SetAnimation(0, dealAnims[dealAnimIndex], false);
        handsAnimState.SetAnimation(0, dealAnims[dealAnimIndex], false);
        // Update(0) poses both skeletons at the first frame of the deal animation before the hands
        // skin is replaced.
        bodySkeletonAnim.Update(0);
        handsSkeletonAnim.Update(0);
        // Hands skeleton should NOT get Accomplice's skin
        handsSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        // Removing before adding leaves a single subscription when Run is called again.
        handsSkeletonAnim.UpdateComplete -= UpdateShownCard;
        handsSkeletonAnim.UpdateComplete += UpdateShownCard;
        StartCoroutine(Dealing());
    }

    protected override void _OnDisable()
    {
        handsSkeletonAnim.UpdateComplete -= UpdateShownCard;
    }

    // To update each frame of the Spine animation
    void UpdateShownCard(ISkeletonAnimation animated)
    {
        // The spied hand is empty until the first deal, and indexing Count-1 would then be out of
        // range.
        if (spiedHand.Count <= 0)
            return;
        var skeleton = handsSkeletonAnim.Skeleton;

        // Points the card attachment's region at the last card in the spied hand, so after each
        // deal it shows the newest spied card.
        skeleton.Skin
            .GetAttachment("Common/cardblank", "cardblank", skeleton)
            .SetRegion(CardAtlasRegions.instance[spiedHand[spiedHand.Count-1]]);
    }

    IEnumerator Dealing()
    {
        suspicionSystem.StartTiming();
        int dealt = 0;
        while (dealt < HandSize)
        {
            // Clear existing skin
            handsSkeletonAnim.Skeleton.Skin.Clear();
            // Add accomplice skin on hands again
            handsSkeletonAnim.Skeleton.Skin.AddAttachments(m_accompliceHandsSkin);
            // Add the hand skins with new cards on the Skeleton data so we don't have to set it twice
            handsSkeletonAnim.Skeleton.Skin.AddAttachments(
                handsSkeletonAnim.Skeleton.Data.FindSkin(dealtSkins[dealt])
            );

            // setup pose and update
            handsSkeletonAnim.skeleton.SetSlotsToSetupPose();
            handsSkeletonAnim.Update(0);

            // Deal
            deck.DealTo(spiedHand, 1);
            // Other hands receive their card after the spied hand, so with two other hands a round
            // takes three cards before the self deal.
            foreach (var hand in otherHands)
            {
                deck.DealTo(hand, 1);
            }

            bodyAnimState.SetAnimation(0, dealAnims[dealAnimIndex], false);
            TrackEntry track = handsAnimState.SetAnimation(0, dealAnims[dealAnimIndex], false);
            
            // Only the hands track is slowed: after 0.5 s it plays at 1 - slowAmount, for example
            // 0.75 with slowAmount 0.25, for 0.6 s, then returns to normal speed.
            if (SlowMode)
            {
                yield return new WaitForSeconds(0.5f);
                
                track.TimeScale = 1.0f - slowAmount;
                yield return new WaitForSeconds(0.6f);
                track.TimeScale = 1.0f;
            }
            
            // Waits on the hands track only; the body track is not awaited.
            yield return new WaitForSpineAnimationComplete(track);

            // Now also deal to P1
            deck.DealTo(selfHand, 1);
            
            bodyAnimState.SetAnimation(0, dealSelfAnims[dealt], false);
            track = handsAnimState.SetAnimation(0, dealSelfAnims[dealt], false);

            yield return new WaitForSpineAnimationComplete(track);

            // After five rounds the spied, self and each other hand have each received five cards.
            dealt++;
        }

        suspicionSystem.StopTiming();
        enabled = false;
    }
}
