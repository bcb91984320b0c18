/*
 * Runs the SpringInjogAct of the active mini-scene on a CardsVar and its stack constraints, with
 * preview mode set first. Without continueImmediately the direction waits for finishedTechnique;
 * with it, it ends right after Run.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Spring Injog")]
    class SpringInjog : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private StackConstraintsRef constraints;
        [SerializeField] private bool preview;          // shows where the cards will go before making them move
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var springInjog = MiniSceneManager.ActiveMiniScene.GetComponent<SpringInjogAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }
            springInjog.PreviewMode = preview;
            // The same flag also puts the act in carriage-scene mode, so waiting and carriage mode
            // cannot be chosen apart.
            springInjog.CarriageScene = continueImmediately;
            springInjog.Run(cards, constraints);
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Matches the registration in Start; both depend on continueImmediately.
            if (!continueImmediately)
                finishedTechnique.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
