/*
 * Copies the card value reference's value into the card value var, then stops at once.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Set Var/CardValue")]
    class SetCardValueVar : Direction
    {
        [SerializeField] CardValueVar var;
        [SerializeField] CardValueRef value;

        public override void Start() {
            var.value = value;
            Stop();
        }
    }
}
