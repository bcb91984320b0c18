/*
 * Initialises the hand stack UI with the given stack constraints in normal display mode, passing
 * false for its second option, and completes immediately.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem {

    [CreateDirectionMenu("UI/Display Stack Constraints")]
    class DisplayStackConstraints : Direction {

        [SerializeField]
        StackConstraintsRef stackConstraints = default;
        
        public override void Start() {
            HandStackUIController.Instance.Initialise(stackConstraints, false, ConstraintDisplayMode.Normal);
            Stop();
        }
    }
}
