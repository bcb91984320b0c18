/*
 * Assigns the TalkerRef value to the TalkerVar when started and calls Stop straight away.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Talker")]
    class SetTalkerVar : Direction
    {
        [SerializeField] private TalkerVar var;
        [SerializeField] private TalkerRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
