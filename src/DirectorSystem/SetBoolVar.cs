/*
 * Copies the bool reference's value into the bool var, then stops at once.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Set Var/Bool")]
    class SetBoolVar : Direction
    {
        [SerializeField] BoolVar var;
        [SerializeField] BoolRef value;

        public override void Start() {
            var.value = value;
            Stop();
        }
    }
}
