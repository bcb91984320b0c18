/*
 * Runs the IneffectiveShuffleAct of the active mini scene on the cards and stack constraints,
 * after copying tutorialUIHide into its TutorialDialogue property. With continueImmediately set,
 * the direction ends straight after Run. Otherwise it waits for finishedTechnique, and Stop
 * unregisters only in that case, so removal matches registration.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Ineffective Shuffle")]
    internal class IneffectiveShuffle : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar cards;
        [SerializeField]
        StackConstraintsRef stackConstraints;
        [SerializeField]
        bool tutorialUIHide;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            IneffectiveShuffleAct ineffectiveShuffleAct = MiniSceneManager.ActiveMiniScene.GetComponent<IneffectiveShuffleAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            ineffectiveShuffleAct.TutorialDialogue = tutorialUIHide;
            ineffectiveShuffleAct.Run(cards, stackConstraints);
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
