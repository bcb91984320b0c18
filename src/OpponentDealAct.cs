/*
 * Plays the dealer's deal animation on two skeletons, a body and a hand. Run builds fresh skins
 * for both and resets their poses. The Deal coroutine then plays the animation pair for the player
 * count and disables the act when the body animation ends.
 */
using Spine.Unity;
using System.Collections;
using UnityEngine;

public class OpponentDealAct : Technique
{
    /// <summary>
    /// Player count 3 maps to index 0 of bodyAnims and handAnims, and count 5 maps to index 2. Both
    /// arrays need one entry per supported count from 3 up.
    /// </summary>
    private const int MINIMUM_PLAYER_COUNT = 3;

    [InspectorButton(nameof(DebugRun), typeof(OpponentDealAct))]
    [SerializeField] private SkeletonAnimation body;
    [SerializeField] private SkeletonAnimation hand;
    [SerializeField, SpineAnimation(dataField = "body")] private string[] bodyAnims;
    [SerializeField, SpineAnimation(dataField = "hand")] private string[] handAnims;
    [SerializeField, SpineSkin(dataField = "body")] private string dealerSkin;
    [SerializeField, SpineSkin(dataField = "hand")] private string dealerHandSkin;
    [SerializeField, SpineSkin(dataField = "hand")] private string noCardDealtSkin;

    public override string TechniqueName => "Opponent Deal";

    public void DebugRun()
    {
        Run(MINIMUM_PLAYER_COUNT);
    }

    public void Run(int playerCount)
    {
        enabled = true;

        hand.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
        body.Skeleton.SetSkin(new Spine.Skin("displaySkin"));

        body.Skeleton.Skin.AddAttachments(body.Skeleton.Data.FindSkin(dealerSkin));
        hand.Skeleton.Skin.AddAttachments(hand.Skeleton.Data.FindSkin(dealerHandSkin));
        // The hand skin combines the dealer hand with the no-card-dealt skin, so no card is shown
        // when the deal starts.
        hand.Skeleton.Skin.AddAttachments(hand.Skeleton.Data.FindSkin(noCardDealtSkin));

        body.Skeleton.SetSlotsToSetupPose();
        body.Skeleton.UpdateCache();

        // Poses the reset skeleton with the state's current tracks before Deal replaces them.
        body.AnimationState.Apply(body.Skeleton);

        hand.Skeleton.SetSlotsToSetupPose();
        hand.AnimationState.Apply(hand.Skeleton);

        StartCoroutine(Deal(playerCount));
    }

    private IEnumerator Deal(int playerCount)
    {
        var handTrackEntry = hand.AnimationState.SetAnimation(0, handAnims[playerCount - MINIMUM_PLAYER_COUNT], false);
        var bodyTrackEntry = body.AnimationState.SetAnimation(0, bodyAnims[playerCount - MINIMUM_PLAYER_COUNT], false);

        // Only the body track is awaited, so the act disables itself when the body finishes,
        // whether or not the hand has finished.
        yield return new WaitForSpineAnimationComplete(bodyTrackEntry);

        enabled = false;
    }
}
