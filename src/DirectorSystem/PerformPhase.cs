/*
 * Hands a phase to this direction as its controller and stops when the phase reports it has
 * finished. m_active makes a finish report that arrives after Stop do nothing. Stop also clears
 * the phase's elements.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Phases/Perform Phase")]
    class PerformPhase : Direction, IPhaseController
    {
        [UnityEngine.SerializeField] private PhaseEvent phase;

        /// <summary>
        /// True from Start until Stop.
        /// </summary>
        private bool m_active = false;

        public override void Start()
        {
            m_active = true;
            phase.BeginPhase(this);
        }

        public override void Stop()
        {
            m_active = false;
            // Clears the elements before the base Stop runs.
            phase.ClearPhaseElements();
            base.Stop();
        }

        public void OnPhaseFinished(PhaseEvent finishedPhase)
        {
            // Guards against stopping again when the phase finishes after this direction has
            // already stopped.
            if (m_active)
			{
                Stop();
			}
        }
    }
}
