/*
 * Calls RunWithOffset on the IntroShuffleUIAltAct of the active mini scene, passing the offset
 * along with the cards and stack constraints, and leaves KeepHandStackUIShown untouched. With
 * continueImmediately set, the direction ends after the call. Otherwise it ends when
 * finishedTechnique is raised, and Stop then unregisters the listener.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Intro Deck UI Alt With Offset")]
    internal class IntroDeckUIAltWithOffset : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar cards;
        [SerializeField]
        StackConstraintsRef stackConstraints;
        [SerializeField]
        IntRef offset;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            IntroShuffleUIAltAct introShuffleUIAltAct = MiniSceneManager.ActiveMiniScene.GetComponent<IntroShuffleUIAltAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            introShuffleUIAltAct.RunWithOffset(cards, stackConstraints, offset);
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
