/*
 * Turns named Spine animation events into a sound effect, a haptic effect, a raised game event and
 * a counter increment, as set by each entry. An entry can be limited to one animation. OnEnable
 * prepares the skeleton, subscribes to its state and resolves each entry's names into Spine data
 * once. Sync runs on StateChanged and on every LateUpdate and moves the event subscription to any
 * new AnimationState. Each event name acts at most once between LateUpdates, so a later matching
 * entry or a repeat firing in the same frame is ignored.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using Fentafen.Audio;
using UnityEngine.Serialization;

/// <summary>
/// This component will raise off game events for game / object whenever the target's
/// animation state triggers the given event.
/// </summary>
public class SpineAnimationEventTrigger : MonoBehaviour {
    /// <summary>
    /// One rule: an event name, an optional animation restriction and the outputs to fire.
    /// </summary>
    [System.Serializable]
    private class Data {
        [SpineEvent(dataField: "target")]
        public string animationEventName;
        [SpineAnimation(dataField: "target")]
        public string restrictToAnimation;

        public SoundEffect effect;
        public HapticsEffect haptics;
        public GameEvent eventToTrigger;
        public IntVar counter;

        public EventData EventData { get; private set; }
        public Spine.Animation AnimationData { get; private set; }

        /// <summary>
        /// The names are resolved once here; OnEvent compares the resulting objects by reference.
        /// </summary>
        public void Init(SpineAnimationEventTrigger owner, SkeletonAnimation target) {
            EventData = target.Skeleton.Data.FindEvent(animationEventName);
            AnimationData = target.Skeleton.Data.FindAnimation(restrictToAnimation);
        }
    }

    [SerializeField]
    private SkeletonAnimation target = default;
    [SerializeField]
    private Data[] entries = new Data[1];

    /// <summary>
    /// Event names already handled since the last LateUpdate.
    /// </summary>
    private readonly HashSet<string> eventsThisFrame = new HashSet<string>();

    private Spine.AnimationState animState;

    protected void OnEnable() {
        if (target == null) {
            target = GetComponent<SkeletonAnimation>();
        }

        if (target != null) {
            // Initialised first so that AnimationState exists before it is subscribed.
            target.Initialize(false);

            // Lets a replaced state be picked up at once instead of waiting for LateUpdate.
            target.StateChanged += Target_StateChanged;
            target.AnimationState.Event += OnEvent;
            animState = target.AnimationState;

            foreach (var data in entries) {
                data.Init(this, target);
            }
        }
    }

    private void Target_StateChanged() {
        Sync();
    }

    protected void OnDisable() {
        if (target != null) {
            target.StateChanged -= Target_StateChanged;

            // Checked because the state may be null when the component is disabled.
            if (target.AnimationState != null) {
                target.AnimationState.Event -= OnEvent;
            }
        }
    }

    protected void LateUpdate() {
        Sync();

        // Cleared after Sync so that every event in the next frame can fire once.
        eventsThisFrame.Clear();
    }

    private void Sync() {
        if (target != null && animState != target.AnimationState) {
            if (animState != null) {
                animState.Event -= OnEvent;
            }

            animState = target.AnimationState;

            if (animState != null) {
                animState.Event += OnEvent;
            }
        }
    }

    private void OnEvent(Spine.TrackEntry trackEntry, Spine.Event e) {
        foreach (var data in entries) {
            // An empty restriction matches any animation; otherwise the track's animation must be
            // the one resolved in Init.
            if (e.Data == data.EventData && (data.restrictToAnimation == "" || trackEntry.Animation == data.AnimationData)) {
                // See if another component triggered these sfx and game events.
                if (!eventsThisFrame.Contains(data.EventData.Name)) {
                    // Add to ID's to ignore.
                    eventsThisFrame.Add(data.EventData.Name);

                    // Raise.
                    data.eventToTrigger.Ref()?.Raise();
                    // The sound plays at this component's position.
                    data.effect.Ref()?.Play(transform.position);
                    data.haptics.Ref()?.Play();

                    // Each accepted event adds exactly one to the counter.
                    if (data.counter != null) {
                        data.counter.value++;
                    }
                }
            }
        }
    }
}
