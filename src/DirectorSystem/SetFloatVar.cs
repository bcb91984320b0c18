/*
 * Assigns the FloatRef's value to the FloatVar on Start and calls Stop straight away, so it never
 * waits.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/Float")]
    class SetFloatVar : Direction
    {
        [SerializeField] private FloatVar var;
        [SerializeField] private FloatRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
