/*
 * Finishes once the condition is true. It checks the condition at once in Start, and otherwise
 * rechecks it each time one of the listed events is raised. A condition that is already true ends
 * it in Start without registering anything.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Hold Until Condition Met")]
    class HoldUntilConditionMet : Direction, IGameEventListener
    {
        [SerializeField] private BoolRef condition;
        [SerializeField] private GameEvent[] checkConditionOn;

        private bool m_registeredAsListener = false;

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if (condition) Stop();
        }

        public override void Start()
        {
            if (condition)
            {
                Stop();
                return;
            }

            foreach (GameEvent gameEvent in checkConditionOn)
            {
                gameEvent.RegisterListener(this);
            }

            m_registeredAsListener = true;
        }

        public override void Stop()
        {
            if (m_registeredAsListener)
            {
                foreach (GameEvent gameEvent in checkConditionOn)
                {
                    gameEvent.UnregisterListener(this, false);
                }
            }
            // Cleared so that a second Stop does not unregister again, and so that an early stop
            // from Start never unregisters events it did not register.
            m_registeredAsListener = false;

            base.Stop();
        }
    }
}
