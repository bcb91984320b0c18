/*
 * Assigns the StringRef's value to the StringVar on Start, then ends immediately by calling Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Set Var/String")]
    class SetStringVar : Direction
    {
        [SerializeField] private StringVar var;
        [SerializeField] private StringRef value;

        public override void Start()
        {
            var.value = value;
            Stop();
        }
    }
}
