/*
 * A direction that hands an actor a sitting flag and four talking animation lists, for start,
 * talk, speak and stop, then ends at once. Every list's AnimationField attribute points at the
 * hidden skeleton data field by name.
 */
using Spine.Unity;

using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Change Talking Animations")]
    class ActorChangeTalkingAnimations : Direction
    {
        [SerializeField, HideInInspector] SkeletonDataAsset characterSkeletonData;

        [SerializeField]
        private ActorVar actor;
        [SerializeField]
        private bool sitting = false;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef startAnimations;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef talkAnimations;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef speakAnimations;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef stopAnimations;

        public override void Start()
        {
            // Arguments are positional, so this order must match ChangeTalkingAnimations'
            // parameters; the four lists share a type and would compile swapped.
            actor.value.ChangeTalkingAnimations(
                sitting,
                startAnimations,
                talkAnimations,
                speakAnimations,
                stopAnimations
                );
            Stop();
        }
    }
}
