/*
 * Abstract hit area for an InteractionController, which reads IsMouseOver each frame for pointer
 * input and sends Activated and Deactivated calls with its interactions; subclasses decide how
 * screen and world points map onto the area.
 */
using UnityEngine;

namespace Interactions
{
    public abstract class InteractionCollider : MonoBehaviour
    {
        private InteractionController m_Interaction;
        private bool m_IsActive;

        public abstract bool IsMouseOver { get; }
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

        public abstract bool ScreenPointOverlaps(Vector2 point);
        public abstract bool WorldPointOverlaps(Vector3 point);
    }
}
