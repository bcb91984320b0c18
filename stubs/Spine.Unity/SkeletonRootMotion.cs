// Stand-in for spine-unity: root motion. After each update of the SkeletonAnimation beside it, moves its transform along x
// by how far the root bone's translate keys (bone 0) of track 0's animation went since the last update; no bone is posed.
using System;
using Spine.Unity.Modules;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRootMotion : MonoBehaviour
    {
        SkeletonAnimation skeletonAnimation;
        TrackEntry lastEntry;
        float lastTime;

        void Start()
        {
            skeletonAnimation = GetComponent<SkeletonAnimation>();
            skeletonAnimation.UpdateComplete += _ => Move();
        }

        /// <summary>The root's travel since the last update, in the skeleton's facing and the transform's scale; an entry new on
        /// the track travels from its start.</summary>
        void Move()
        {
            var entry = skeletonAnimation.state.GetCurrent(0);
            float from = entry == lastEntry ? lastTime : 0f;
            lastEntry = entry;
            if (entry == null) return;
            lastTime = entry.TrackTime;
            float dx = Travelled(entry, lastTime) - Travelled(entry, from);
            transform.position += new Vector3(dx * skeletonAnimation.skeleton.ScaleX * transform.lossyScale.x, 0f, 0f);
        }

        /// <summary>The root bone's x at <paramref name="trackTime"/>, counting each whole loop's travel.</summary>
        static float Travelled(TrackEntry entry, float trackTime)
        {
            var timeline = entry.Animation.FindTranslateTimelineForBone(0);
            if (timeline == null) return 0f;
            float end = entry.AnimationEnd;
            if (!entry.Loop || end == 0f) return X(timeline, Math.Min(trackTime, end));
            int loops = (int)(trackTime / end);
            return loops * (X(timeline, end) - X(timeline, 0f)) + X(timeline, trackTime - loops * end);
        }

        /// <summary>The keyed x at <paramref name="time"/>, straight between keys.</summary>
        static float X(TranslateTimeline timeline, float time)
        {
            var f = timeline.Frames;
            const int E = TranslateTimeline.ENTRIES;
            if (time <= f[0]) return f[1];
            for (int i = E; i < f.Length; i += E)
                if (time < f[i]) return f[i - E + 1] + (f[i + 1] - f[i - E + 1]) * (time - f[i - E]) / (f[i] - f[i - E]);
            return f[f.Length - E + 1];
        }
    }
}
