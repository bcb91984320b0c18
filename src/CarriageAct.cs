/*
 * Starts looping Spine animations when the object is enabled. It plays a random looping leaf
 * animation taken from a serialized collection, and the same rocking animation on every actor.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

/*  CarriageAct.cs
 * 
 *  Manages animations of the carriage.
 */

public class CarriageAct : MonoBehaviour
{
    [HideInInspector, SerializeField]
    SkeletonDataAsset m_characterSkeletonData;

    [SerializeField]
    List<SkeletonAnimation> m_actors;

    [SerializeField]
    [SpineAnimation(dataField = nameof(m_characterSkeletonData))]
    string rockingAnim;

    [Space, SerializeField]
    [FormerlySerializedAs("blackSmog")]
    SkeletonAnimation m_leaves;

    [SerializeField]
    [AnimCollection.SpineDataField(path: nameof(m_leaves))]
    AnimCollection m_leafAnims;


    void OnEnable()
    {
        // Passing false asks Spine not to rebuild a skeleton that is already set up, so
        // re-enabling keeps the existing state.
        m_leaves.Initialize(false);
        m_leafAnims.PlayRandomLoop(m_leaves.state, this.gameObject);

        foreach (var actor in m_actors)
        {
            actor.Initialize(false);
            // Rocking loops on track 1, which leaves track 0 free for other animations on the same
            // actor.
            actor.AnimationState.SetAnimation(1, rockingAnim, true);
        }
    }
}
