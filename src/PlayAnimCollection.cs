/*
 * When the object starts, it builds the serialized Spine skeleton and passes its animation state
 * to the animation collection, which plays a loop.
 */
using UnityEngine;

public class PlayAnimCollection : MonoBehaviour
{
    [SerializeField] private Spine.Unity.SkeletonAnimation skeletonAnimation;
    [SerializeField] [AnimCollection.SpineDataField("skeletonAnimation")]
    private AnimCollection animCollection;
    

    private void Start()
    {
        skeletonAnimation.Initialize(false);
        animCollection.PlayRandomLoop(skeletonAnimation.AnimationState);
    }
}
