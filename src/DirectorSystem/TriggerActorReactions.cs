/*
 * Makes every actor in reactionGroup react toward one zone, each after its own random delay drawn
 * from delayRange, then stops.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Trigger Reactions")]
    class TriggerActorReactions : Direction
    {
        [SerializeField] ActorSet reactionGroup;
        [SerializeField] ZoneVar focus;
        [SerializeField] ActorVar actor;
        [SerializeField] bool focusOnActor;
        [SerializeField, FloatRange.Options(0, 1, -1, true, upper = 3)] FloatRange delayRange;

        public override void Start()
        {
            // With focusOnActor set, the zone is the Zone component on the actor variable's
            // object; otherwise the focus zone variable is used.
            var focusedZone = focusOnActor ? actor.value.GetComponent<Zone>() : focus.value;

            // Inside this loop, actor names each group member, not the actor field.
            foreach (var actor in reactionGroup)
            {
                actor.React(focusedZone, delayRange.Random());
            }
            Stop();
        }
    }
}
