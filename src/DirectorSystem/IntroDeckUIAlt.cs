/*
 * Runs the IntroShuffleUIAltAct of the active mini scene on the cards and stack constraints, after
 * setting whether the hand stack UI stays shown. The direction either ends straight after Run or
 * waits for finishedTechnique. Start and Stop both check continueImmediately, so a listener is
 * removed only if one was added.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Intro Deck UI Alt")]
    internal class IntroDeckUIAlt : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar cards;
        [SerializeField]
        StackConstraintsRef stackConstraints;
        [SerializeField]
        bool keepHandStackUIShown;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            IntroShuffleUIAltAct introShuffleUIAltAct = MiniSceneManager.ActiveMiniScene.GetComponent<IntroShuffleUIAltAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            introShuffleUIAltAct.KeepHandStackUIShown = keepHandStackUIShown;
            introShuffleUIAltAct.Run(cards, stackConstraints);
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
