/*
 * Keeps a UIShowable matching a shared bool variable and re-checks it whenever one of the listed
 * game events is raised. A flag carries requests to LateUpdate, so several events in one frame
 * cause a single SetShown.
 */
namespace UI
{
    using Fentafen;
    using UnityEngine;

    [RequireComponent(typeof(UIShowable))]
    public class UIShowableVarTrigger : MonoBehaviour, IGameEventListener
    {
        [SerializeField]
        private BoolRef m_Shown;
        [SerializeField]
        private GameEvent[] m_Triggers;

        private bool m_refresh;
        private bool m_refreshImmediately;
        private UIShowable m_Showable;

        protected void OnEnable()
        {
            foreach (var toggle in m_Triggers)
                toggle.Ref()?.RegisterListener(this);
            m_refresh = true;
            // The first refresh after enabling snaps to the variable without animation.
            m_refreshImmediately = true;
        }

        protected void OnDisable()
        {
            foreach (var toggle in m_Triggers)
                toggle.Ref()?.UnregisterListener(this);
        }

        private void LateUpdate()
        {
            if (!m_refresh)
                return;

            Showable.Ref()?.SetShown(m_Shown, m_refreshImmediately);
            m_refresh = false;
            m_refreshImmediately = false;
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // An event that finds the state already matching requests no refresh, so it never
            // restarts an animation.
            if (m_Shown == Showable.IsShown) return;
            m_refresh = true;
        }

        private UIShowable Showable
        {
            get
            {
                if (m_Showable == null)
                    m_Showable = GetComponent<UIShowable>();
                return m_Showable;
            }
        }
    }
}
