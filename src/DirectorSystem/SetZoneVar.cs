/*
 * Copies the value of one ZoneVar, to, into another, target, on Start, then calls Stop
 * immediately.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Zone")]
    class SetZoneVar : Direction
    {
        [SerializeField] private ZoneVar target;
        [SerializeField] private ZoneVar to;

        public override void Start()
        {
            target.value = to.value;
            Stop();
        }
    }
}
