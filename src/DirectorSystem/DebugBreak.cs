/*
 * Pauses the editor with Debug.Break, then completes either straight away or on the next Update
 * call, depending on transitionOnUpdate.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Util/Debug Break")]
    class DebugBreak : Direction {

        [SerializeField]
        bool transitionOnUpdate = false;

        public override void Start() {
            Debug.Break();
            if(!transitionOnUpdate) Stop();
        }

        public override void Update() {
            if(transitionOnUpdate) Stop();
        }
    }
}
