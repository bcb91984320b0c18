/*
 * Writes the StackConstraintsRef value into the StackConstraintsVar when started, then calls Stop
 * at once, so the next direction runs without delay.
 */
namespace DirectorSystem
{
    using System.Collections.Generic;
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Stack Constraints")]
    class SetStackConstraintsVar : Direction
    {
        [SerializeField] private StackConstraintsVar var;
        [SerializeField] private StackConstraintsRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
