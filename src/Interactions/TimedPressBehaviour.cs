/*
 * Adds a countdown to an interaction: the start time is captured on Activated, and each Tick
 * writes the seconds left into the controller's Time and adds TimedOut once Duration has passed.
 */
using UnityEngine;

namespace Interactions
{
    public class TimedPressBehaviour : InteractionBehaviour
    {
        private float m_StartTime;

        public override void Activated(InteractionController interaction)
        {
            base.Activated(interaction);

            m_StartTime = Time.time;
        }

        public override InteractionFlags Tick(InteractionFlags state)
        {
            state = base.Tick(state);

            if (IsActive)
            {
                // Activated at 10 s with Duration 2, the deadline is 12 s, so Tick at 11.5 s
                // reports 0.5 and at 12 s adds TimedOut.
                float elapsed = m_StartTime + Interaction.Duration;
                float timeLeft = elapsed - Time.time;

                Interaction.Time = timeLeft;

                if (timeLeft <= 0)
                {
                    state |= InteractionFlags.TimedOut;
                }
            }

            return state;
        }
    }
}
