/*
 * Sets the actor held in the variable to the configured state and finishes at once.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Actors/Override State")]
    class OverrideActorState : Direction
    {
        [SerializeField] private ActorVar actor;
        [SerializeField] private ActorState state;

        public override void Start()
        {
            actor.value.State = state;
            Stop();
        }
    }
}
