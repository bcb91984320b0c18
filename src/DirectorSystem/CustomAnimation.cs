/*
 * Direction steps that play custom Spine animations on actors. CustomAnimation plays one
 * collection on one actor and either passes Stop as the completion callback, so the step ends when
 * the animation reports completion, or stops at once. CustomAnimations plays a list of
 * serializable CustomAnimationData entries together and, when asked to wait, counts their
 * completion callbacks until the count reaches the number of entries.
 */
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
    [CreateDirectionMenu("Actors/Custom Animation")]
    class CustomAnimation : Direction {

        [SerializeField]
        ActorVar           actor               = default;
        [SerializeField, AnimCollection.SpineDataField("spineContext")]
        AnimCollection     anim_Collection     = default;
        [SerializeField]
        SkeletonDataAsset  spineContext        = default;
        [SerializeField]
        BoolRef            loop                = default;
        [SerializeField]
        BoolRef            hold                = default;
        [SerializeField]
        BoolRef            continueAfterComplete = default;
        
        public override void Start() {

            if(continueAfterComplete) {
                // The step stays active until the actor invokes this callback.
                actor.value.DoCustomAnimation(anim_Collection,  loop, hold, Stop);
            } else {
                actor.value.DoCustomAnimation(anim_Collection,  loop, hold, null);
                Stop();
            }


        }
    }

    [CreateDirectionMenu("Actors/Custom Animations")]
    class CustomAnimations : Direction {

        [SerializeField]
        BoolRef continueAfterAllComplete = default;
        [SerializeField]
        List<CustomAnimationData> entries = default;
        
        int completeCount = 0;

        public override void Start() {
            
            // Reset on each start so a replayed step counts from zero instead of carrying over
            // completions from an earlier run.
            completeCount = 0;
            if(continueAfterAllComplete) {
                foreach(var entry in entries) {
                    entry.Play(OnEntryComplete);
                }
            } else {
                foreach(var entry in entries) {
                    entry.Play();
                }
                Stop();
            }
        }

        /// <summary>
        /// Each entry's completion callback lands here; Stop fires when the count equals the list
        /// size, so three entries stop on the third call.
        /// </summary>
        void OnEntryComplete() {
            completeCount++;
            if(completeCount == entries.Count) {
                Stop();
            }
        }
    }

    /// <summary>
    /// One animation entry: the actor, animation collection and loop and hold flags to play. The
    /// name string is not read by the methods here.
    /// </summary>
    [System.Serializable]
    class CustomAnimationData {
        [FormerlySerializedAs("animation")]
        [SerializeField]
        string             name             = default;
        [SerializeField, AnimCollection.SpineDataField("spineContext")]
        AnimCollection     animCollection   = default;
        [SerializeField]
        SkeletonDataAsset  spineContext     = default;
        [SerializeField]
        ActorVar           actor            = default;
        [SerializeField]
        BoolRef            loop             = default;
        [SerializeField]
        BoolRef            hold             = default;
        
        public void Play(System.Action onComplete = null) {
            actor.value.DoCustomAnimation(animCollection, loop, hold, onComplete);
        }
        /// <summary>
        /// Same as Play, but the collection starts from startTime.
        /// </summary>
        public void PlayFromTime(float startTime, System.Action onComplete = null) { 
            actor.value.DoCustomAnimationFromTime(animCollection, startTime, loop, hold, onComplete);
        }
    }
    
}
