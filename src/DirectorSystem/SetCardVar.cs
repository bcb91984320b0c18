/*
 * Copies the card reference's value into the card var, then stops at once.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Set Var/Card")]
    class SetCardVar : Direction
    {
        [SerializeField] CardVar var;
        [SerializeField] CardRef value;

        public override void Start() {
            var.value = value;
            Stop();
        }
    }
}
