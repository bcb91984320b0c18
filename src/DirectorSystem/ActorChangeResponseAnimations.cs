/*
 * A direction that passes an actor a sitting flag and six animation lists, then ends at once.
 * Three lists cover starting, talking and stopping, and three cover negative, neutral and positive
 * responses. Each list's AnimationField attribute names the hidden skeleton data field through
 * dataRefName.
 */
using Spine.Unity;

using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Change Response Animations")]
    class ActorChangeResponseAnimations : Direction
    {
        /// <summary>
        /// Hidden in the inspector; it is referenced only by name, from the attribute on each list
        /// below.
        /// </summary>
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
        private StringListRef stopAnimations;
        [SerializeField, Space, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef negativeResponseAnimations;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef neutralResponseAnimations;
        [SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
        private StringListRef positiveResponseAnimations;

        public override void Start()
        {
            // The arguments are positional, so their order must match ChangeResponseAnimations'
            // parameter list; swapping two of these same-typed lists would still compile.
            actor.value.ChangeResponseAnimations(
                sitting,
                startAnimations,
                talkAnimations,
                stopAnimations,
                negativeResponseAnimations,
                neutralResponseAnimations,
                positiveResponseAnimations
                );
            Stop();
        }
    }
}
