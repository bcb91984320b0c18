/*
 * Starts the results step of the same MoneyDropAct used for bets. It passes the round result,
 * whether awarded winnings are inverted, whether the round is a surprise loss, and the opponent.
 * RunResults takes the opponent last, after the three flags, unlike the field order. The direction
 * ends right after the call or when finishedTechnique fires.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Money Exchange Collect")]
    internal class MoneyExchangeCollect : Direction, IGameEventListener {
		[SerializeField, HideInInspector] GameEvent finishedTechnique;

        [SerializeField] BoolRef roundResult;
        [SerializeField] TalkerRef opponent;
        [SerializeField] BoolRef invertAwardedWinnings;
        [SerializeField] BoolRef surpriseLoseRound;
		[SerializeField]
		bool continueImmediately;

        public override void Start() {
            MoneyDropAct moneyDropAct = MiniSceneManager.ActiveMiniScene.GetComponent<MoneyDropAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            moneyDropAct.RunResults(roundResult, invertAwardedWinnings, surpriseLoseRound, opponent);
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
