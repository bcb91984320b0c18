// Stand-in for DOTween: the chained settings (SetEase, SetUpdate, SetLoops, SetRelative, OnComplete) and the controls
// (Kill, Flip, IsActive, IsComplete, WaitForCompletion) that callers use on a tween. Like DOTween, they ignore a null tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        /// <summary>With isIndependentUpdate the tween runs on unscaled time, so it plays while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { if (t != null) t.isIndependentUpdate = isIndependentUpdate; return t; }
        /// <summary>-1 loops forever; each loop restarts from the start value.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { if (t != null && !t.started) t.isRelative = true; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween; with complete it first jumps to its end and fires OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete(true);
            t.Kill();
        }
        public static void Flip(this Tween t) { if (t != null && t.active) t.isBackwards = !t.isBackwards; }
        public static bool IsActive(this Tween t) => t != null && t.active;
        public static bool IsComplete(this Tween t) => t != null && t.isComplete;
        /// <summary>Waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t, bool returnCustomYieldInstruction = false) => t == null ? null : new DOTweenCYInstruction.WaitForCompletion(t);
    }
}
