/*
 * Sets the tutorial and indicator flags on the FanAct of the active mini scene, then runs it with
 * the winning suits and winning count. With continueImmediately set, it finishes right after Run.
 * Otherwise it waits for finishedTechnique and finishes when that event is raised. Stop
 * unregisters only when Start registered, since both check the same flag.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Fan")]
    class Fan : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private SuitRef winningSuits;
        [SerializeField] private IntRef winningCount;
        [SerializeField] private bool tutorialMode;
        [SerializeField] private bool showIndicators;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<FanAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.TutorialMode = tutorialMode;
            act.ShowIndicators = showIndicators;

            act.Run(winningSuits, winningCount);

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
