/*
 * Passes a hand to the IntroduceSuitCountAct of the active mini scene. The direction ends either
 * right after that call or when finishedTechnique is raised, depending on continueImmediately. The
 * listener is attached before Run, so an event raised during Run still ends the direction.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Introduce Suit Counts")]
    internal class IntroduceSuitCounts : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar hand;
        [SerializeField]
        bool continueImmediately;
        
        public override void Start() {
            IntroduceSuitCountAct introduceSuitCountAct = MiniSceneManager.ActiveMiniScene.GetComponent<IntroduceSuitCountAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            introduceSuitCountAct.Run(hand);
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
