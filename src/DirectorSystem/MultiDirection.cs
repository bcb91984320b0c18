/*
 * Runs several directions side by side by handing Start, Update and Stop to a
 * MultiDirectionDelegate. The delegate starts and updates each listed direction and finishes the
 * group when one of them completes. It is created on the first Start and reused on later ones.
 * Validate rejects an empty or null list, a null entry, or an entry in a different Sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Util/Multi Direction")]
    internal class MultiDirection : Direction {
        [Tooltip("List of directions to start and update at the same time. Once one stops it will transition normally, stopping the others in the list from running.")]
        [SerializeField]
        private List<Direction> directionsToRun;
        /// <summary>
        /// Created on start, not once per awake.
        /// </summary>
        private MultiDirectionDelegate m_multiDirectionDelegate;

        public override void Start() {
            if(m_multiDirectionDelegate == null)
                m_multiDirectionDelegate = new MultiDirectionDelegate(this);
            m_multiDirectionDelegate.Start(directionsToRun);
        }

        /// <summary>
        /// Update and Stop rely on Start having run first, since the delegate does not exist before
        /// then.
        /// </summary>
        public override void Update() {
            m_multiDirectionDelegate.Update();
        }

        public override void Stop() {
            m_multiDirectionDelegate.Stop();
        }
        
        public override bool Validate() {
            if (!base.Validate())
                return false;

            if (directionsToRun == null || directionsToRun.Count <= 0) {
                Debug.LogError($"MultiDirection {name} has no directionsToRun.", this);
                return false;
            }

            foreach (Direction direction in directionsToRun) {
                if (direction == null) {
                    Debug.LogError($"MultiDirection {name} has a missing entry in directionsToRun.", this);
                    return false;
                }

                // On finishing, the delegate resets this direction's completion handler to its
                // Sequence, so listed directions are checked against that same Sequence.
                if (direction.Sequence != Sequence) {
                    Debug.LogError($"Direction {direction.name} not in same sequence as MultiDirection {name} it's set to run on.", this);
                    return false;
                }
            }

            return true;
        }
    }
}
