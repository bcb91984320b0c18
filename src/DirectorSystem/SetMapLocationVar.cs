/*
 * Sets the MapLocationVar to the MapLocationRef's value on Start and finishes in the same call by
 * calling Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Map Location")]
    class SetMapLocationVar : Direction
    {
        [SerializeField] private MapLocationVar var;
        [SerializeField] private MapLocationRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
