// Stand-in for the Spine runtime: tracks of animations that play over the frames (Update), raising Start, Interrupt,
// Complete (each loop), End and the animations' events when their time comes. Nothing is posed or drawn.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        /// <summary>
        /// The runtime's AnimationStateData also holds default and per-pair mix durations; this
        /// stub has none, so no entry ever crossfades.
        /// </summary>
        public AnimationStateData(SkeletonData skeletonData) { SkeletonData = skeletonData; }
        public SkeletonData SkeletonData { get; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        static readonly Animation EmptyAnimation = new Animation("<empty>", 0);

        /// <summary>
        /// The runtime's AnimationState also raises Start, Interrupt, End, Dispose and Complete for
        /// every entry; this stub raises only Event at state level.
        /// </summary>
        public event TrackEntryEventDelegate Event;

        public AnimationState(AnimationStateData data) { Data = data ?? throw new ArgumentNullException(nameof(data)); }

        public AnimationStateData Data { get; }
        public float TimeScale { get; set; } = 1f;
        public ExposedList<TrackEntry> Tracks { get; } = new ExposedList<TrackEntry>();

        /// <summary>
        /// A negative index is not checked here and throws from the list.
        /// </summary>
        public TrackEntry GetCurrent(int trackIndex) => trackIndex < Tracks.Count ? Tracks[trackIndex] : null;

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return SetAnimation(trackIndex, animation, loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            var current = GetCurrent(trackIndex);
            if (current != null) DisposeNext(current);
            var entry = new TrackEntry(animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            var animation = Data.SkeletonData.FindAnimation(animationName);
            if (animation == null) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
            return AddAnimation(trackIndex, animation, loop, delay);
        }

        /// <summary>Queues after the track's last entry; a delay of 0 or less counts from the end of that entry (its loop's end when looping).</summary>
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            var last = GetCurrent(trackIndex);
            if (last == null) { var first = SetAnimation(trackIndex, animation, loop); first.Delay = Math.Max(0, delay); return first; }
            while (last.Next != null) last = last.Next;
            var entry = new TrackEntry(animation, loop);
            last.Next = entry;
            if (delay <= 0)
            {
                float duration = last.AnimationEnd;
                if (duration != 0) delay += last.Loop ? duration * (1 + (int)(last.TrackTime / duration)) : Math.Max(duration, last.TrackTime);
                else delay = last.TrackTime;
            }
            entry.Delay = delay;
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
        {
            // mixDuration is ignored here, unlike the runtime, which mixes the previous animation
            // out over that many seconds.
            return SetAnimation(trackIndex, EmptyAnimation, false);
        }

        public TrackEntry AddEmptyAnimation(int trackIndex, float mixDuration, float delay)
        {
            // mixDuration is ignored here too; the runtime gives it to the empty entry as its mix
            // duration.
            return AddAnimation(trackIndex, EmptyAnimation, false, delay);
        }

        public void ClearTracks() { for (int i = 0; i < Tracks.Count; i++) ClearTrack(i); Tracks.Clear(); }

        public void ClearTrack(int trackIndex)
        {
            var current = GetCurrent(trackIndex);
            if (current == null) return;
            DisposeNext(current);
            Tracks[trackIndex] = null;
            RaiseEnd(current);
        }

        /// <summary>Moves every track on by <paramref name="delta"/> seconds (scaled by TimeScale and each entry's TimeScale).</summary>
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < Tracks.Count; i++)
            {
                var entry = Tracks[i];
                if (entry == null) continue;
                float d = delta * entry.TimeScale;
                if (entry.Delay > 0)
                {
                    entry.Delay -= d;
                    if (entry.Delay > 0) continue;
                    d = -entry.Delay;
                    entry.Delay = 0;
                }
                entry.TrackTime += d;
                Advance(i, entry);
            }
        }

        /// <summary>Raises what the entry passed since it was last advanced, then starts the queued entry when its time has come.</summary>
        void Advance(int trackIndex, TrackEntry entry)
        {
            while (true)
            {
                // Events and Complete fire during Update here; the runtime queues them while
                // applying and raises them in Apply.
                RaisePassed(entry);
                if (GetCurrent(trackIndex) != entry) return;
                var next = entry.Next;
                if (next == null || entry.TrackTime < next.Delay) return;
                float over = (entry.TrackTime - next.Delay) / (entry.TimeScale == 0 ? 1 : entry.TimeScale) * next.TimeScale;
                next.Delay = 0;
                SetCurrent(trackIndex, next);
                if (GetCurrent(trackIndex) != next) return;
                next.TrackTime += over;
                entry = next;
            }
        }

        /// <summary>Raises the events keyed in (last track time, track time] and Complete at the end of each loop (once per update)
        /// or of the animation, in time order, stopping if a handler ends the entry.</summary>
        void RaisePassed(TrackEntry entry)
        {
            float from = entry.lastTrackTime, to = entry.TrackTime;
            entry.lastTrackTime = to;
            if (to <= from) return;
            float duration = entry.AnimationEnd;
            var passed = new List<(float time, int cycle, Event e)>();
            if (entry.Loop && duration > 0)
            {
                int last = (int)Math.Floor(to / duration);
                bool completed = false;
                for (int k = Math.Max((int)Math.Floor(Math.Max(from, 0) / duration), last - 1); k <= last; k++)
                {
                    foreach (var e in entry.Animation.Events)
                    {
                        float t = k * duration + e.Time;
                        if (e.Time <= duration && t > from && t <= to) passed.Add((t, k, e));
                    }
                    float end = (k + 1) * duration;
                    if (!completed && end > from && end <= to) { passed.Add((end, k, null)); completed = true; }
                }
            }
            else
            {
                foreach (var e in entry.Animation.Events)
                {
                    float t = e.Time;
                    if (t > from && t <= to && t <= duration) passed.Add((t, 0, e));
                }
                if (duration > from && duration <= to) passed.Add((duration, 0, null));
            }
            passed.Sort((a, b) => a.time != b.time ? a.time.CompareTo(b.time) : a.cycle != b.cycle ? a.cycle.CompareTo(b.cycle) : (a.e == null ? 1 : 0) - (b.e == null ? 1 : 0));
            foreach (var (_, _, e) in passed)
            {
                if (entry.disposed) return;
                if (e == null) entry.RaiseComplete();
                else { entry.RaiseEvent(e); Event?.Invoke(entry, e); }
            }
        }

        /// <summary>
        /// Poses nothing and only reports whether any track slot exists, even an empty one; the
        /// runtime applies the animations and returns whether any were applied.
        /// </summary>
        public bool Apply(Skeleton skeleton) => Tracks.Count > 0;

        void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (Tracks.Count <= trackIndex) Tracks.Add(null);
            var from = Tracks[trackIndex];
            Tracks[trackIndex] = entry;
            if (from != null)
            {
                from.RaiseInterrupt();
                RaiseEnd(from);
            }
            entry.RaiseStart();
        }

        void RaiseEnd(TrackEntry entry)
        {
            entry.RaiseEnd();
            entry.disposed = true;
        }

        void DisposeNext(TrackEntry entry)
        {
            for (var next = entry.Next; next != null; next = next.Next) next.disposed = true;
            entry.Next = null;
        }
    }

    public class TrackEntry
    {
        internal float lastTrackTime = -1f;
        internal bool disposed;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
            AnimationEnd = animation.Duration;
        }

        /// <summary>
        /// There is no Dispose event; the runtime raises it for each entry it stops using, queued
        /// ones included.
        /// </summary>
        public event AnimationState.TrackEntryDelegate Start, Interrupt, End, Complete;
        public event AnimationState.TrackEntryEventDelegate Event;

        public Animation Animation { get; }
        public bool Loop { get; set; }
        public float TimeScale { get; set; } = 1f;
        public float TrackTime { get; set; }
        /// <summary>
        /// Never checked here; the runtime clears an entry from its track once its track time
        /// reaches TrackEnd.
        /// </summary>
        public float TrackEnd { get; set; } = float.MaxValue;
        public float AnimationEnd { get; set; }
        internal float Delay { get; set; }
        internal TrackEntry Next { get; set; }

        /// <summary>The time within the animation: wrapped when looping, held at the end otherwise.</summary>
        public float AnimationTime
        {
            get
            {
                if (Loop) return AnimationEnd == 0 ? 0 : TrackTime % AnimationEnd;
                return Math.Min(TrackTime, AnimationEnd);
            }
        }

        public bool IsComplete => TrackTime >= AnimationEnd;

        internal void RaiseStart() => Start?.Invoke(this);
        internal void RaiseInterrupt() => Interrupt?.Invoke(this);
        internal void RaiseEnd() => End?.Invoke(this);
        internal void RaiseComplete() => Complete?.Invoke(this);
        internal void RaiseEvent(Event e) => Event?.Invoke(this, e);

        public override string ToString() => Animation == null ? "<none>" : Animation.Name;
    }

    /// <summary>The runtime's list type, as far as callers use it.</summary>
    public class ExposedList<T> : List<T>
    {
        public void Clear(bool clearArray) => Clear();
    }
}
