/*
 * Poses the actor at the zone, or at targetPosition when no zone variable is set, facing as
 * faceRight says. It finishes at once.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Pose")]
    class PoseActor : Direction
    {
        [SerializeField] private ActorVar actor;
        [SerializeField] private ZoneVar zone;
        [Tooltip("If no zone is set, use position instead.")]
        [SerializeField, PositionField("Position", false)] public Vector3 targetPosition;
        [SerializeField] private BoolRef faceRight;

        public override void Start()
        {
            // With no actor, nothing is posed but the direction still finishes.
            if (actor.value != null)
            {
                // Checks the variable, not its value, so a set variable holding no zone still
                // takes this branch.
                if (zone != null)
                {
                    actor.value.PoseAt(zone.value, faceRight);
                }
                else
                {
                    actor.value.PoseAt(targetPosition, faceRight);
                }
            }
            Stop();
        }
    }
}
