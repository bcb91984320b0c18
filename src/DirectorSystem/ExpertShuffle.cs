/*
 * Sets the hide-buttons flag on the ExpertShuffleAct of the active mini scene and runs it on the
 * cards and stack constraints with no focussed player. With continueImmediately off, it listens
 * for finishedTechnique and stops when that event is raised. With it on, it never registers and
 * stops right after Run, and Stop mirrors this by skipping unregistration.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Expert Shuffle")]
    class ExpertShuffle : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private StackConstraintsRef stackConstraints;
        [SerializeField] private bool hideButtons;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<ExpertShuffleAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.HideButtons = hideButtons;
            act.Run(cards, stackConstraints, FocussedPlayer.None);

            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            if (!continueImmediately) finishedTechnique.UnregisterListener(this);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
