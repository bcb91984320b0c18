using UnityEngine;

namespace DirectorSystem
{
    /// <summary>
    /// Sets the tutorial and skip-first-part flags on the FingersAltAct of the active mini scene,
    /// then runs it on the player's hand with the suit and value to signal. With
    /// continueImmediately set, it finishes right after Run. Otherwise it registers for
    /// finishedTechnique first and finishes when that event is raised. Stop unregisters under the
    /// same flag.
    /// </summary>
    [CreateDirectionMenu("Techniques/Fingers")]
    class Fingers : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private SuitRef suitToSignal;
        [SerializeField] private CardValueRef valueToSignal;
        [SerializeField] private CardsRef playerHand;
        [Space]
        [SerializeField] private bool tutorialRun;
        [SerializeField] private bool skipFirstPart;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<FingersAltAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.TutorialRun = tutorialRun;
            act.SkipFirstPart = skipFirstPart;

            act.Run(playerHand, suitToSignal, valueToSignal);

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
