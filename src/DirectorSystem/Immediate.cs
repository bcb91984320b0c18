/*
 * Ends as soon as it begins. When transitionOnUpdate is set, it ends on the first Update call
 * instead, one update later than Start.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Util/Immediate")]
    internal class Immediate : Direction {
        [Tooltip("Transition out when the direction is updated, not when its started. Can help to avoid infinite loops if a transition might go 'backwards'.")]
        public bool transitionOnUpdate;

        public override void Start() {
            if (!transitionOnUpdate)
                Stop();
        }

        public override void Update() {
            if (transitionOnUpdate)
                Stop();
        }
    }      
	
}
