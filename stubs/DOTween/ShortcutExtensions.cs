// Stand-in for DOTween: the shortcut tweens on Transform (move, scale, rotate, look-at, punch, shake) and the per-target
// controls on any Component (DOKill, DOComplete, DOPause, DORestart). Each tween targets the component it was made on.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static ValueTweener<Vector3> Vector(Component target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration, bool snapping = false)
        {
            return DOTween.To(target, get, set, end, duration,
                (a, b, k) => { var v = Vector3.LerpUnclamped(a, b, k); return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v; });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(Vector(target, () => target.position, v => target.position = v, default, duration, snapping), 0, endValue);
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(Vector(target, () => target.position, v => target.position = v, default, duration, snapping), 1, endValue);
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(Vector(target, () => target.localPosition, v => target.localPosition = v, default, duration, snapping), 1, endValue);
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => Axis(Vector(target, () => target.localScale, v => target.localScale = v, default, duration), 0, endValue);

        /// <summary>Moves one axis only: the other two keep the values they have when the tween starts.</summary>
        static Tweener Axis(ValueTweener<Vector3> t, int axis, float endValue)
        {
            t.prepare = s => { s[axis] = endValue; return s; };
            return t;
        }

        /// <summary>Turns the Euler angles to endValue: Fast takes the shorter way on each axis, FastBeyond360 (or SetRelative) turns the full amount.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), _ => endValue, duration, mode, AxisConstraint.None);
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), _ => endValue, duration, mode, AxisConstraint.None);
        /// <summary>Turns towards a world point; with an axis constraint only that axis turns.</summary>
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
            => Rotate(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v),
                _ => Quaternion.LookRotation(towards - target.position, up ?? Vector3.up).eulerAngles, duration, RotateMode.Fast, axisConstraint);

        static Tweener Rotate(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, Func<Vector3, Vector3> end, float duration, RotateMode mode, AxisConstraint axisConstraint)
        {
            var t = Vector(target, get, set, default, duration);
            t.prepare = s =>
            {
                var e = end(s);
                if (t.isRelative) return s + e;
                var change = e - s;
                if (mode == RotateMode.Fast) change = new Vector3(Mathf.DeltaAngle(0f, change.x), Mathf.DeltaAngle(0f, change.y), Mathf.DeltaAngle(0f, change.z));
                if (axisConstraint == AxisConstraint.Z) change = new Vector3(0f, 0f, change.z);
                return s + change;
            };
            return t;
        }

        /// <summary>Punches the scale towards punch and springs back, swinging vibrato times a second with shrinking swings, and ends where it began.
        /// elasticity (0-1) is how far each swing goes past the start on the way back.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int swings = Math.Max(1, (int)Math.Round(vibrato * duration));
            elasticity = Mathf.Clamp01(elasticity);
            return DOTween.To(target, () => target.localScale, v => target.localScale = v, punch, duration, (s, p, k) =>
            {
                float wave = (float)Math.Sin(Math.PI * swings * k);
                return s + p * ((1f - k) * (wave < 0f ? wave * elasticity : wave));
            });
        }

        /// <summary>Shakes around the start: vibrato random offsets a second, each within strength (fading to nothing with fadeOut), then back to the start.
        /// randomness (degrees, 0-180) is how far each offset's direction may turn away from the opposite of the last one.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => Shake(target, () => target.localPosition, v => target.localPosition = v, duration, strength, vibrato, randomness, fadeOut, snapping);
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => Shake(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), duration, strength, vibrato, randomness, fadeOut, false);

        static Tweener Shake(Transform target, DOGetter<Vector3> get, DOSetter<Vector3> set, float duration, float strength, int vibrato, float randomness, bool fadeOut, bool snapping)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            var points = new Vector3[count + 1];
            var dir = UnityEngine.Random.onUnitSphere;
            for (int i = 1; i < count; i++)
            {
                var turn = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), UnityEngine.Random.onUnitSphere);
                dir = (turn * -dir).normalized;
                points[i] = dir * (strength * (fadeOut ? 1f - (float)i / count : 1f));
            }
            var t = DOTween.To(target, get, set, default, duration, (s, _, k) =>
            {
                float f = Mathf.Clamp01(k) * count;
                int i = Math.Min(count - 1, (int)f);
                var v = s + Vector3.LerpUnclamped(points[i], points[i + 1], f - i);
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            });
            t.ease = Ease.Linear;
            return t;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.ForTarget(target, t => t.Kill(complete));
        /// <summary>Jumps every tween of the target to its end; OnComplete fires, a sequence's inner callbacks only withCallbacks.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) => DOTween.ForTarget(target, t => t.Complete(withCallbacks));
        public static int DOPause(this Component target) => DOTween.ForTarget(target, t => t.playing = false);
        public static int DORestart(this Component target) => DOTween.ForTarget(target, t => t.Restart());
    }
}
