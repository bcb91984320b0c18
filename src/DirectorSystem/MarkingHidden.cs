/*
 * Hands a cards reference to the MarkingHiddenAct of the active mini scene. The direction ends
 * right after that call, or, when continueImmediately is off, once finishedMinigame is raised.
 * Stop removes the listener only in the waiting case, matching Start.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Marking Hidden")]
    internal class MarkingHidden : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedMinigame;
        [Space]
        [SerializeField]
        CardsRef cards;
		[SerializeField]
		bool continueImmediately;

        public override void Start() {
            MarkingHiddenAct markingHiddenAct = MiniSceneManager.ActiveMiniScene.GetComponent<MarkingHiddenAct>();
            if(!continueImmediately)
                finishedMinigame.RegisterListener(this);
            markingHiddenAct.Run(cards);
            if (continueImmediately)
                Stop();
        }

        public override void Stop() {
            if(!continueImmediately)
                finishedMinigame.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised (GameEvent raisedEvent) {
            Stop();
        }
    }
}
