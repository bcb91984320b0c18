/*
 * Runs the MirrorAct of the active mini scene with the table and the spy character's position, as
 * returned by the table's GetTalkerPosition, after setting tutorial and reminder modes. The
 * direction ends right after Run or when finishedTechnique is raised, depending on
 * continueImmediately.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Mirror")]
    internal class Mirror : Direction, IGameEventListener {
        /// <summary>
        /// HideInInspector keeps the event serialized but out of the inspector view.
        /// </summary>
        [SerializeField, HideInInspector] GameEvent finishedTechnique;
        [SerializeField]
        TableDataVar table;
        [SerializeField]
        TalkerRef spyCharacter;
        [SerializeField]
        bool tutorialMode;
        [SerializeField]
        bool reminderMode;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            MirrorAct mirrorAct = MiniSceneManager.ActiveMiniScene.GetComponent<MirrorAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            mirrorAct.TutorialMode = tutorialMode;
            mirrorAct.ReminderMode = reminderMode;
            mirrorAct.Run(table, table.value.GetTalkerPosition(spyCharacter.value));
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
