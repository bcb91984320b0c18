/*
 * Continues at once when the sync event is not blocked; otherwise it listens to that event and
 * stops the first time it is raised.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Wait If SyncEvent Blocked")]
    class WaitIfSyncEventBlocked : Direction, IGameEventListener
    {
        public SyncEvent continueAfterIfBlocked;

        /// <summary>
        /// Records whether Start registered, so Stop only unregisters what was registered.
        /// </summary>
        bool m_needToWait = false;

        public override void Start()
        {
            // The blocked state is read only once, at Start.
            m_needToWait = continueAfterIfBlocked.isBlocked;
            if (!m_needToWait)
            {
                Stop();
                return;
            }

            continueAfterIfBlocked.RegisterListener(this);
        }


        public override void Stop()
        {
            if (m_needToWait)
                continueAfterIfBlocked.UnregisterListener(this);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
