/*
 * Runs the MarkingDaubAct of the active mini scene with two card sets, cards and deck, after
 * setting its tutorial mode. It listens on finishedMinigame rather than a finishedTechnique event.
 * It ends either right after Run when continueImmediately is set or when that event is raised.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Marking Daub")]
    internal class MarkingDaub : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedMinigame;
        [Space]
        [SerializeField]
        CardsVar cards;
        [SerializeField]
        CardsVar deck;
        [SerializeField]
        bool tutorialMode;
        [SerializeField]
        bool continueImmediately;

        
        public override void Start() {
            MarkingDaubAct markingDaubAct = MiniSceneManager.ActiveMiniScene.GetComponent<MarkingDaubAct>();
            if(!continueImmediately)
                finishedMinigame.RegisterListener(this);
            markingDaubAct.TutorialMode = tutorialMode;
            markingDaubAct.Run(cards, deck);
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
