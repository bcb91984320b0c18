using Spine;
using Spine.Unity;

/// <summary>
/// Reads timings out of Spine animation data.
/// </summary>
public static class SpineUtil
{
    /// <summary>
    /// The time in seconds at which the named animation raises the named event, or 0 when it
    /// never does.
    /// </summary>
    public static float FindEventTime(SkeletonAnimation skeletonAnimation, string animationName, string eventName)
    {
        var animation = skeletonAnimation.Skeleton.Data.FindAnimation(animationName);
        foreach (var timeline in animation.Timelines)
        {
            if (timeline is EventTimeline eventTimeline)
            {
                foreach (var e in eventTimeline.Events)
                {
                    if (e.Data.Name == eventName) return e.Time;
                }
            }
        }
        return 0f;
    }
}
