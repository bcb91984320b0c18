/*
 * Base for the visual side of an InteractionController. The controller calls Activated and
 * Deactivated with its interactions, StateChanged whenever its flags change, PositionUpdate with
 * the clamped drag offset, InputSchemeUpdate after the input scheme switches, and ResetUI from
 * Reset. Every hook is empty here, so subclasses override only what they show.
 */
using UnityEngine;

namespace Interactions
{
    public abstract class InteractionView : MonoBehaviour
    {
        private InteractionController m_Interaction;
        private bool m_IsActive;

#region MonoBehaviour

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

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

        public virtual void ResetUI()
        {
        }

        public virtual void StateChanged()
        {
        }

        public virtual void PositionUpdate(Vector3 position)
        {
        }

        public virtual void InputSchemeUpdate()
        {
        }
    }
}
