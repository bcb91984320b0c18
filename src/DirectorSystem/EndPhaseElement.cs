/*
 * Finishes this direction first and then resolves the given element on the phase event, so it has
 * already stopped when Resolve runs.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Phases/End Element")]
    class EndPhaseElement : Direction
    {
        [SerializeField] private PhaseEvent phaseEvent;
        [SerializeField] private StringRef element;
        
        public override void Start()
        {
            Stop();
            phaseEvent.Resolve(element);
        }
    }
}
