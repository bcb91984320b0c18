/*
 * Finishes on the first raise of the public continueAfter event. Start registers this listener and
 * Stop unregisters it, so any later raise is not seen.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Hold for Event")]
    class HoldForEvent : Direction, IGameEventListener
    {
        public GameEvent continueAfter;

        public override void Start()
        {
            continueAfter.RegisterListener(this);
        }

        public override void Stop()
        {
            continueAfter.UnregisterListener(this, false);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
