/*
 * Copies the IntRef into the IntVar when started, then calls Stop immediately without waiting on
 * anything.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Int")]
    class SetIntVar : Direction
    {
        [SerializeField] private IntVar var;
        [SerializeField] private IntRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
