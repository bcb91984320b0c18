/*
 * Starts the HonestManAct component of the active mini scene on the configured cards, after
 * setting its AutoPlay flag, then either ends at once or waits for finishedTechnique to be raised.
 * Start and Stop both test continueImmediately, so Stop unregisters the listener only when Start
 * registered it.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Honest Man")]
    internal class HonestMan : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar cards;
        [SerializeField]
        bool autoPlay;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            HonestManAct honestManAct = MiniSceneManager.ActiveMiniScene.GetComponent<HonestManAct>();
            // The listener is added before Run, so an event raised during Run still reaches
            // OnEventRaised.
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            honestManAct.AutoPlay = autoPlay;
            honestManAct.Run(cards);
            if (continueImmediately)
                Stop();
        }

        public override void Stop() {
            if(!continueImmediately)
                finishedTechnique.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised (GameEvent raisedEvent) {
            Stop();
        }
    }
}
