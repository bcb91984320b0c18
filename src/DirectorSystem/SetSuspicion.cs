/*
 * Sets the suspicion held by the SuspicionSystem to the FloatRef value on Start, passing false as
 * the second argument, then calls Stop at once.
 */
namespace DirectorSystem
{
    using UnityEngine;
    [CreateDirectionMenu("Suspicion/Set")]
    class SetSuspicion : Direction
    {
        [HideInInspector][SerializeField] private SuspicionSystem suspicionSystem;
        [SerializeField] private FloatRef value;

        public override void Start()
        {
            suspicionSystem.SetSuspicion(value, false);
            Stop();
        }
    }
}
