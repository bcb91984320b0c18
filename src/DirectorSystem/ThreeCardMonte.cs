/*
 * Runs the three card monte act on the active mini scene with the round, explainCheat,
 * forcePlayerWin and expectCheat settings. Unless continueImmediately is set, the direction waits
 * for finishedTechnique and stops when it is raised; otherwise it stops once the run has started.
 * explainCheat keeps data saved under its former name preventCheating.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Three Card Monte")]
    class ThreeCardMonte : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;

        [Space]
        [SerializeField] private IntRef round;
        [SerializeField, FormerlySerializedAs("preventCheating")] private BoolRef explainCheat;
        [SerializeField] private bool forcePlayerWin;
        [SerializeField] private bool expectCheat;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            // Registering before Run lets a finished event raised within Run still stop the
            // direction.
            if (!continueImmediately)
                finishedTechnique.RegisterListener(this);

            MiniSceneManager.ActiveMiniScene.GetComponent<ThreeCardMonteAct>().Run(round, explainCheat, forcePlayerWin, expectCheat);
            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            // The listener is removed only when continueImmediately is off, because Start added it
            // only in that case.
            if (!continueImmediately) finishedTechnique.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
