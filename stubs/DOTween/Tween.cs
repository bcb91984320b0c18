// Stand-in for DOTween: tweens. A Tweener runs one value from its start (read when it first plays) to its end through an ease;
// a Sequence places tweens and callbacks on a timeline. Both keep time on the engine loop through DOTween's manager.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete, onStepComplete;
        internal float duration, elapsed;
        internal int loops = 1, completedLoops;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, playing = true, autoKill = true, started, isComplete, isBackwards, isRelative, isIndependentUpdate;
        internal object target;
        internal Sequence parent;

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        internal virtual void Startup() { }
        /// <summary>Writes the values for <paramref name="position"/> seconds into the current loop.</summary>
        internal abstract void Render(float position, bool withCallbacks);
        internal virtual void Rewind() { if (started) Render(0f, false); }

        internal void Goto(float position, bool withCallbacks = true)
        {
            if (!started) { started = true; Startup(); }
            elapsed = position;
            Render(position, withCallbacks);
        }

        /// <summary>Advances a playing top-level tween by <paramref name="dt"/> seconds.</summary>
        internal void Step(float dt)
        {
            if (isBackwards)
            {
                // Played back to its start: it pauses there, and that counts as a finished step.
                if (elapsed - dt > 0f) { Goto(elapsed - dt); return; }
                Goto(0f); playing = false; Fire(onStepComplete);
                return;
            }
            float position = elapsed + dt;
            while (position >= duration)
            {
                completedLoops++;
                if (duration <= 0f || loops >= 0 && completedLoops >= loops) { Goto(duration); if (active) Finish(); return; }
                Goto(duration);
                Fire(onStepComplete);
                if (!active) return;
                position -= duration;
                Rewind();
            }
            Goto(position);
        }

        internal void Finish()
        {
            isComplete = true;
            playing = false;
            Fire(onStepComplete);
            Fire(onComplete);
            if (autoKill && parent == null) Kill();
        }

        internal void Complete(bool withCallbacks)
        {
            if (!active || isComplete || loops < 0) return;
            completedLoops = loops;
            Goto(duration, withCallbacks);
            if (active) Finish();
        }

        internal void Kill()
        {
            if (!active) return;
            active = false;
            DOTween.Remove(this);
            if (this is Sequence s) foreach (var item in s.items) item.tween?.Kill();
        }

        internal void Restart()
        {
            if (!active) return;
            Rewind();
            elapsed = 0f; completedLoops = 0; isComplete = false; isBackwards = false; playing = true;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Runs a value of type T from getter's value at first play to the end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        /// <summary>Turns the start value read at first play into the end value to reach (relative ends, shortest turns, look-at).</summary>
        internal Func<T, T> prepare;
        T startValue, endValue;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp;
        }

        internal override void Startup()
        {
            startValue = getter();
            if (prepare != null) endValue = prepare(startValue);
        }

        internal override void Render(float position, bool withCallbacks)
        {
            if (TargetGone) return;
            setter(lerp(startValue, endValue, duration > 0f ? EaseCurves.Evaluate(ease, Math.Min(1f, position / duration)) : 1f));
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item { public float time; public Tween tween; public TweenCallback callback; public bool fired; }

        internal readonly List<Item> items = new List<Item>();
        float lastInsertTime;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsertTime, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            // A missing tween, a killed one or one already in a sequence is not added.
            if (t == null || !t.active || t.parent != null) return this;
            t.parent = this;
            DOTween.Remove(t);
            lastInsertTime = atPosition;
            items.Add(new Item { time = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.duration);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null) return this;
            items.Add(new Item { time = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        /// <summary>Each tween starts (reads its start value) when the timeline first reaches it and finishes when it passes its end; each callback fires once when reached.</summary>
        internal override void Render(float position, bool withCallbacks)
        {
            foreach (var item in items.ToArray())
            {
                if (!active) return;
                if (position < item.time) continue;
                if (item.tween == null)
                {
                    if (!item.fired) { item.fired = true; if (withCallbacks) Fire(item.callback); }
                    continue;
                }
                var t = item.tween;
                if (!t.active || t.isComplete || t.TargetGone) continue;
                float local = position - item.time;
                t.Goto(Math.Min(local, t.duration), withCallbacks);
                if (local >= t.duration) { t.completedLoops = t.loops; t.Finish(); }
            }
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                item.fired = false;
                if (item.tween == null) continue;
                item.tween.isComplete = false;
                item.tween.Rewind();
            }
        }
    }
}
