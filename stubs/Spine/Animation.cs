// Stand-in for the Spine runtime: an animation with a duration, the events it raises at their times, and its timelines (kept, not applied).
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
    public enum MixBlend { Setup, First, Replace, Add }
    public enum MixDirection { In, Out }

    public class Animation
    {
        /// <summary>Builder: an animation of <paramref name="duration"/> seconds whose event timeline holds <paramref name="events"/>.</summary>
        public Animation(string name, float duration, params Event[] events)
        {
            Name = name;
            Duration = duration;
            if (events.Length > 0) Timelines.Add(new EventTimeline(events));
        }

        public string Name { get; }
        public float Duration { get; set; }
        public List<Timeline> Timelines { get; } = new List<Timeline>();

        /// <summary>The events of the animation's event timelines, by time.</summary>
        internal IEnumerable<Event> Events => Timelines.OfType<EventTimeline>().SelectMany(t => t.Events).OrderBy(e => e.Time);

        /// <summary>Poses nothing (nothing is drawn); adds the events keyed in (lastTime, time] to <paramref name="events"/>.</summary>
        public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, List<Event> events, float alpha, MixBlend blend, MixDirection direction)
        {
            if (events == null) return;
            if (loop && Duration != 0) { time %= Duration; if (lastTime > 0) lastTime %= Duration; }
            foreach (var e in Events) if (e.Time > lastTime && e.Time <= time) events.Add(e);
        }

        public override string ToString() => Name;
    }

    public abstract class Timeline { }

    /// <summary>The events an animation raises, each at its time.</summary>
    public class EventTimeline : Timeline
    {
        public EventTimeline(params Event[] events) { Events = events.OrderBy(e => e.Time).ToArray(); }
        public Event[] Events { get; }
        public int FrameCount => Events.Length;
    }

    /// <summary>Keys of a bone's translation: ENTRIES floats per key, time then x then y.</summary>
    public class TranslateTimeline : Timeline
    {
        public const int ENTRIES = 3;
        public TranslateTimeline(int frameCount) { Frames = new float[frameCount * ENTRIES]; }
        public int BoneIndex { get; set; }
        public float[] Frames { get; }
        public int FrameCount => Frames.Length / ENTRIES;
        public void SetFrame(int frameIndex, float time, float x, float y)
        {
            frameIndex *= ENTRIES;
            Frames[frameIndex] = time; Frames[frameIndex + 1] = x; Frames[frameIndex + 2] = y;
        }
    }
}
