/*
 * Waits on one game event and finishes only on a raise at which continueIf is true. Raises while
 * it is false are ignored and the listener stays registered. The condition is not checked at
 * Start, so at least one raise is needed.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Hold For Conditional Event")]
    class HoldForConditionalEvent : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent onEvent;
        [SerializeField] private BoolRef continueIf;

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if (continueIf) Stop();
        }

        public override void Start()
        {
            onEvent.RegisterListener(this);
        }

        public override void Stop()
        {
            onEvent.UnregisterListener(this, false);

            base.Stop();
        }
    }
}
