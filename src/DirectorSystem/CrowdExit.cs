/*
 * Sends each actor in a crowd set out through the left or right exit zone after its own random
 * delay, walking or running. The step completes at once and does not wait for the actors to leave.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Actors/Crowd Exit")]
    class CrowdExit : Direction {

        [SerializeField]
        ActorSet crowd                    = default;
        [SerializeField, FloatRange.Options(0f, 1f, -1f, true, upper = 3f)]
        FloatRange delayRange             = default;
        [SerializeField]
        ExitType   exitType                = default;
        [SerializeField]
        ZoneVar    leftExit               = default;
        [SerializeField]
        ZoneVar    rightExit              = default;
        [SerializeField]
        bool       run                    = default;
        
        enum ExitType {
            CrowdInRandomDirection,
            IndividualsInRandomDirections,
            Left,
            Right
        }
        

        public override void Start() {

            // Random.value lies between 0 and 1, so this picks left or right with roughly equal
            // odds.
            ZoneVar GetRandomExit() {
                if(Random.value < 0.5f) return leftExit;
                else                    return rightExit;
            }

            ActorState state = run? ActorStateLibrary.Running : ActorStateLibrary.Walking;
            
            // For IndividualsInRandomDirections the exit stays null, so the loop below draws a new
            // exit for each actor; the other three modes fix one exit for the whole crowd.
            Zone exit = exitType == ExitType.CrowdInRandomDirection?        GetRandomExit() :
                        exitType == ExitType.Left?                          leftExit :
                        exitType == ExitType.Right?                         rightExit :
                                                                            (Zone)null;
            
            foreach(Actor actor in crowd) {
                // A null exit, which only the per-individual mode produces, falls back to a fresh
                // random pick for this actor.
                Zone entranceZone = exit? exit : GetRandomExit();
                actor.ExitWithDelay(entranceZone, delayRange.Random(), state);
            }
            
            Stop();
        }
    }
}
