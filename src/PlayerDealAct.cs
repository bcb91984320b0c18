/*
 * Plays the deal animation that matches the player count on a Spine skeleton dressed in the
 * player's character skin. The component stays enabled while the animation plays and disables
 * itself when it completes.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;

public class PlayerDealAct : Technique
{
    private const int MINIMUM_PLAYER_COUNT = 3;

    public override string TechniqueName => "Player Deal";

    [InspectorButton("DebugRun", (typeof(PlayerDealAct)))]
    [SerializeField] private Spine.Unity.SkeletonAnimation skeletonAnimation;
    [SerializeField] [SpineAnimation(dataField = "skeletonAnimation")]
    private string[] dealAnims;

    private Spine.Skin m_playerSkin;
    
    public void DebugRun()
    {
        // Uses the minimum player count, so the first deal animation plays.
        Run(MINIMUM_PLAYER_COUNT);
    }
    

    public void Run(int playerCount)
    {
        enabled = true;

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", skeletonAnimation.Skeleton);
        skeletonAnimation.Skeleton.SetSkin(m_playerSkin);
        // Resets the slots so the new skin's attachments show, then poses the skeleton before the
        // animation starts.
        skeletonAnimation.Skeleton.SetSlotsToSetupPose();
        skeletonAnimation.AnimationState.Apply(skeletonAnimation.Skeleton);
        
        StartCoroutine(Deal(playerCount));
    }

    IEnumerator Deal(int playerCount)
    {
        // The animation index is playerCount minus 3, so 3 players plays dealAnims[0] and 4
        // players plays dealAnims[1]. The count must run from 3 up to 2 plus the array length.
        Spine.TrackEntry trackEntry = skeletonAnimation.AnimationState.SetAnimation(0, dealAnims[playerCount - MINIMUM_PLAYER_COUNT], false);
        
        yield return new WaitForSpineAnimationComplete(trackEntry);
        enabled = false;
    }
}
