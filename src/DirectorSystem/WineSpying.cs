/*
 * Runs the wine spying act of the active mini scene's WineSpyAct, passing the hand and the
 * spyCards flag. Unless continueImmediately is set, the direction waits for the hidden finished
 * event and stops when it is raised; otherwise it stops right after the act starts.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Wine Spying")]
    class WineSpying : Direction, IGameEventListener
    {
        [SerializeField, HideInInspector] private GameEvent finishedWineSpying;

        [SerializeField] private CardsRef hand;
        [SerializeField] private bool spyCards = true;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var wineSpyAct = MiniSceneManager.ActiveMiniScene.GetComponent<WineSpyAct>();

            // Registering before Run lets a finished event raised during Run still reach
            // OnEventRaised.
            if (!continueImmediately) finishedWineSpying.RegisterListener(this);
            wineSpyAct.Run(hand, spyCards);
            
            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            // The listener is removed only when continueImmediately is off, because that is the
            // only case where Start added it.
            if (!continueImmediately) finishedWineSpying.UnregisterListener(this);
            base.Stop();
        }

        #region Interface Implementations

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }

        #endregion
    }
}
