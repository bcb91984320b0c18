/*
 * Plays an animation from a collection on a scene object's Spine skeleton. An empty collection
 * clears track 0 and stops at once. Otherwise one entry plays once or as a random loop, and the
 * direction either stops right away or waits for the track entry's Complete event.
 */
using UnityEngine;

using Spine.Unity;
using Spine;

namespace DirectorSystem {
    [CreateDirectionMenu("Scene Animation")]
    class SceneAnimation : Direction
    {
        [SerializeField] GameObjectVar sceneObject;
        [AnimCollection.SpineDataField("spineContext")]
        [SerializeField] AnimCollection anim_Collection;
        [SerializeField] SkeletonDataAsset spineContext;
        [SerializeField] BoolRef randomLoop;
        [SerializeField] BoolRef continueAfterComplete;

        public override void Start()
        {
            var skelAnim = sceneObject.value.GetComponent<SkeletonAnimation>();
            var animState = skelAnim.AnimationState;

            if (anim_Collection.IsEmpty)
            {
                // An empty animation on track 0 with zero mix duration ends the current animation
                // without blending.
                animState.SetEmptyAnimation(0, 0);
                Stop();
                return;
            }

            var trackEntry = 
                randomLoop 
                    ? anim_Collection.PlayRandomLoop(animState)
                    : anim_Collection.PlayOnce(animState);

            if (continueAfterComplete)
            {
                trackEntry.Complete += OnAnimationComplete;
            }
            else
            {
                Stop();
            }
        }

        void OnAnimationComplete(TrackEntry trackEntry)
        {
            // Unsubscribes before stopping, so this handler runs only once for the entry.
            trackEntry.Complete -= OnAnimationComplete;
            Stop();
        }
    }
}
