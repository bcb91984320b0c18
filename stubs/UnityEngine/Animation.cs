// Stand-in for the Unity engine: Animator (keeps the parameters set on it), state machine hooks, and AnimationCurve with Hermite keyframes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        /// <summary>
        /// Any parameter name is accepted and kept here, with no controller to check it against;
        /// Unity only knows the controller's parameters and logs a warning for any other name.
        /// </summary>
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>Triggers stay set until reset (no state machine runs here to consume them).</summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
    }

    /// <summary>
    /// This struct is empty here, unlike Unity's, which reports the current state's hash,
    /// normalised time and length.
    /// </summary>
    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>
        /// Only the enter and exit hooks exist here, unlike Unity, which also has OnStateUpdate,
        /// OnStateMove and OnStateIK.
        /// </summary>
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    [Serializable]
    public struct Keyframe
    {
        public float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] m_Curve;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys { get => (Keyframe[])m_Curve.Clone(); set { m_Curve = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_Curve, (a, b) => a.m_Time.CompareTo(b.m_Time)); } }
        public int length => m_Curve.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            var slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        /// <summary>Cubic Hermite between the two keys around <paramref name="time"/>; clamped to the first and last key outside them.</summary>
        public float Evaluate(float time)
        {
            var k = m_Curve;
            // This curve has no pre-wrap or post-wrap modes, so times outside the keys always
            // clamp; in Unity, preWrapMode and postWrapMode can also loop or ping-pong.
            if (k.Length == 0) return 0f;
            if (time <= k[0].m_Time) return k[0].m_Value;
            if (time >= k[k.Length - 1].m_Time) return k[k.Length - 1].m_Value;
            int i = 1;
            while (k[i].m_Time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.m_Time - a.m_Time;
            if (float.IsInfinity(a.m_OutTangent) || float.IsInfinity(b.m_InTangent)) return a.m_Value;
            float t = (time - a.m_Time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2 * t3 - 3 * t2 + 1, h10 = t3 - 2 * t2 + t, h01 = -2 * t3 + 3 * t2, h11 = t3 - t2;
            return h00 * a.m_Value + h10 * dt * a.m_OutTangent + h01 * b.m_Value + h11 * dt * b.m_InTangent;
        }
    }
}
