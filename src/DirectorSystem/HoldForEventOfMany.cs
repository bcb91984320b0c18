/*
 * Listens to every event in the array and finishes on the first raise, from any of them, at which
 * continueIf is true. Which event was raised is not checked. Stop unregisters from all of them,
 * and with an empty array nothing in this class ends the wait.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Hold For Event Of Many")]
    class HoldForEventOfMany : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent[] events;
        [SerializeField] private BoolRef continueIf;

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if (continueIf) Stop();
        }

        public override void Start()
        {
            foreach (GameEvent gameEvent in events)
            {
                gameEvent.RegisterListener(this);
            }
        }

        public override void Stop()
        {
            foreach (GameEvent gameEvent in events)
            {
                gameEvent.UnregisterListener(this, false);
            }

            base.Stop();
        }
    }
}
