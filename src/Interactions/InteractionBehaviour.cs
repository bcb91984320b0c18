/*
 * Base for per-frame rules attached to an InteractionController. The controller calls Activated
 * and Deactivated around each interaction. While it is active, it passes its current flags through
 * Tick, so a subclass can add or clear flags, as TimedPressBehaviour does with TimedOut.
 */
using UnityEngine;

namespace Interactions
{
    public abstract class InteractionBehaviour : MonoBehaviour
    {
        private InteractionController m_Interaction;
        private bool m_IsActive;

#region MonoBehaviour

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void Update()
        {
        }

#endregion MonoBehaviour

        public InteractionController Interaction => m_Interaction;
        public bool IsActive => m_IsActive;

        public virtual void Activated(InteractionController interaction)
        {
            m_Interaction = interaction;
            m_IsActive = true;
        }

        public virtual void Deactivated()
        {
            m_IsActive = false;
        }

        public virtual InteractionFlags Tick(InteractionFlags state)
        {
            return state;
        }
    }
}
