// Stand-in for spine-unity: yield instructions that hold a coroutine until a track entry completes (or ends) or an animation event is raised.
using System.Collections;
using UnityEngine;

namespace Spine.Unity
{
    public class WaitForSpineAnimationComplete : IEnumerator
    {
        bool fired;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry, bool includeEndEvent = false)
        {
            if (trackEntry == null) { Debug.LogWarning("TrackEntry was null. Coroutine will continue immediately."); fired = true; return; }
            trackEntry.Complete += HandleComplete;
            if (includeEndEvent) trackEntry.End += HandleComplete;
        }

        void HandleComplete(TrackEntry trackEntry) => fired = true;

        public object Current => null;
        public bool MoveNext() { if (fired) { fired = false; return false; } return true; }
        public void Reset() => fired = false;
    }

    public class WaitForSpineEvent : IEnumerator
    {
        readonly AnimationState state;
        readonly string eventName;
        readonly bool unsubscribeAfterFiring;
        bool fired;

        public WaitForSpineEvent(AnimationState state, string eventName, bool unsubscribeAfterFiring = true)
        {
            this.state = state;
            this.eventName = eventName;
            this.unsubscribeAfterFiring = unsubscribeAfterFiring;
            if (state == null || string.IsNullOrEmpty(eventName)) { Debug.LogError("AnimationState argument was null or no event name was given. Coroutine will continue immediately."); fired = true; return; }
            state.Event += HandleEvent;
        }

        public WaitForSpineEvent(SkeletonAnimation skeletonAnimation, string eventName, bool unsubscribeAfterFiring = true)
            : this(skeletonAnimation == null ? null : skeletonAnimation.AnimationState, eventName, unsubscribeAfterFiring) { }

        void HandleEvent(TrackEntry trackEntry, Event e)
        {
            if (e.Data.Name != eventName) return;
            fired = true;
            if (unsubscribeAfterFiring) state.Event -= HandleEvent;
        }

        public object Current => null;
        public bool MoveNext() { if (fired) { fired = false; return false; } return true; }
        public void Reset() => fired = false;
    }
}
