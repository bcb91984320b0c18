/*
 * Logs each event raised by a Spine skeleton's animation state, with the event name, animation
 * name, estimated frame and time. If no target is assigned, it uses the SkeletonAnimation on the
 * same object. LateUpdate checks whether the target has swapped in a new AnimationState and moves
 * the subscription to it, warning when it does.
 */
using Spine.Unity;
using UnityEngine;

/// <summary>
/// This component will log a message whenever the target's animation state triggers an event.
/// </summary>
public class SpineAnimationEventLogger : MonoBehaviour {
    [SerializeField]
    private SkeletonAnimation m_Target = default;

    private Spine.AnimationState m_AnimState;

    protected void OnEnable() {
        if (m_Target == null) {
            m_Target = GetComponent<SkeletonAnimation>();
        }

        if (m_Target != null) {
            // Initialised first so that AnimationState exists before the handler subscribes.
            m_Target.Initialize(false);

            m_AnimState = m_Target.AnimationState;
            m_AnimState.Event += AnimationState_Event;
        }
    }

    protected void LateUpdate() {
        if (m_Target != null && m_AnimState != m_Target.AnimationState) {
            Debug.LogWarning("[SpineAnimationEventLogger] State is different");

            // The old state is unsubscribed before switching so it stops calling this logger.
            m_AnimState.Event -= AnimationState_Event;

            m_AnimState = m_Target.AnimationState;
            m_AnimState.Event += AnimationState_Event;
        }
    }

    protected void OnDisable() {
        if (m_Target != null) {
            m_Target.AnimationState.Event -= AnimationState_Event;
        }
    }

    private void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e) {
        string evtName = e.Data.Name;
        string animName = trackEntry.Animation.Name;

        float animTime = trackEntry.AnimationTime;
        // A time of 1.3 s gives 32.5, which floors to frame 32.
        int frame = Mathf.FloorToInt(animTime * 25); // assumes 25 fps

        Debug.Log($"<color=magenta>[SpineAnimationEventLogger] target={m_Target.name} | event={evtName} | anim={animName} frame={frame} | time={animTime}</color>", this);
    }
}
