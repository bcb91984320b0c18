// Stand-in for DOTween: the tween manager (DOTween.To, DOTween.Sequence), stepping every live tween once per engine frame,
// plus the small types its callers name (callbacks, getters/setters, eases, rotate modes, yield instructions).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode { Fast = 0, FastBeyond360 = 1 }

    public enum AxisConstraint { None = 0, Z = 8 }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() { EngineLoop.BeforeUpdate += Update; }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => To<float>(null, getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k);
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => To(null, getter, setter, endValue, duration, Vector2.LerpUnclamped);
        /// <summary>A virtual tween: runs a value from startValue to endValue, handing each step to setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => To(() => startValue, setter, endValue, duration);

        public static Sequence Sequence() => Add(new DG.Tweening.Sequence());

        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }
        /// <summary>A shortcut's tween: its target is the object it was made on.</summary>
        internal static ValueTweener<T> To<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            => Add(new ValueTweener<T>(getter, setter, endValue, duration, lerp) { target = target });
        internal static void Remove(Tween t) => tweens.Remove(t);

        /// <summary>Runs <paramref name="action"/> on every live top-level tween whose target is <paramref name="target"/>; returns how many.</summary>
        internal static int ForTarget(object target, Action<Tween> action)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
                if (t.active && t.parent == null && Equals(t.target, target)) { action(t); n++; }
            return n;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing || t.parent != null) continue;
                // Safe mode: a tween whose target was destroyed, or whose getter/setter fails, is killed instead of throwing.
                if (t.TargetGone) { t.Kill(); continue; }
                try { t.Step(t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { Debug.LogWarning("DOTween safe mode: a tween's target or field went missing, so it was killed (" + e.Message + ")"); t.Kill(); }
            }
        }
    }

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    /// <summary>The Penner easing equations: each family's "in" curve; "out" mirrors it, "in-out" joins the two halves.</summary>
    static class EaseCurves
    {
        public static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Linear) return t;
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            if (kind == 0) return In(family, t);
            if (kind == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
                case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case 7:
                    if (t <= 0f || t >= 1f) return t;
                    const float p = 0.3f;
                    return -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - p / 4) * 2 * Math.PI / p));
                case 8: const float s = 1.70158f; return t * t * ((s + 1) * t - s);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    /// <summary>Yield instructions that wait on a tween inside a coroutine.</summary>
    public static class DOTweenCYInstruction
    {
        public class WaitForCompletion : CustomYieldInstruction
        {
            readonly Tween t;
            public WaitForCompletion(Tween tween) { t = tween; }
            public override bool keepWaiting => t.active && !t.isComplete;
        }
    }
}
