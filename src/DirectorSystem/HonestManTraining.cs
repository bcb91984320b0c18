/*
 * Runs the HonestManTrainingAct of the active mini scene with no arguments. With
 * continueImmediately set, the direction ends straight after Run. Otherwise it subscribes to
 * finishedTechnique before Run, so an event raised during Run still ends it through OnEventRaised.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Honest Man Training")]
    internal class HonestManTraining : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            HonestManTrainingAct honestManTrainingAct = MiniSceneManager.ActiveMiniScene.GetComponent<HonestManTrainingAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            honestManTrainingAct.Run();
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
