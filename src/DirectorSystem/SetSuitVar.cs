/*
 * On Start, puts the SuitRef value into the SuitVar and calls Stop in the same call.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Suit")]
    class SetSuitVar : Direction
    {
        [SerializeField] private SuitVar var;
        [SerializeField] private SuitRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
