/*
 * Starts the betting step of the MoneyDropAct on the active mini scene with a bet amount and an
 * all-in flag. The direction then ends right away or once finishedTechnique fires. The event field
 * is hidden in the inspector but still serialized.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Money Exchange Bet")]
    internal class MoneyExchangeBet : Direction, IGameEventListener {
		[SerializeField, HideInInspector] GameEvent finishedTechnique;

        [SerializeField] IntRef betAmount;
        [SerializeField] BoolRef allIn;
		[SerializeField]
		bool continueImmediately;

        public override void Start() {
            MoneyDropAct moneyDropAct = MiniSceneManager.ActiveMiniScene.GetComponent<MoneyDropAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            moneyDropAct.RunBet(betAmount, allIn);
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
