/*
 * Configures and runs the SlipSpringAct of the active mini-scene on a CardsVar with stack
 * constraints. Preview, limbo colouring, carriage-scene mode and skipping the hand-stack
 * constraint animation are set as properties before Run. Without continueImmediately it waits for
 * finishedTechnique; with it, Stop follows Run directly.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Slip Spring")]
    class SlipSpring : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private StackConstraintsRef stackConstraints;
        [SerializeField] private bool skipHandStackUIConstraintAnimation = false;
        [SerializeField] private bool previewMode;          // shows where the cards will go first
        [SerializeField] private bool limboVersion;         // !!! uses limbo colors instead of hand colors
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var slip = MiniSceneManager.ActiveMiniScene.GetComponent<SlipSpringAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }

            slip.PreviewMode = previewMode;
            slip.LimboVersion = this.limboVersion;
            // continueImmediately therefore does two jobs: it skips waiting and it also switches
            // the act into carriage-scene mode.
            slip.CarriageScene = this.continueImmediately; // cards already created in the Limbo Token carriage scene. DON'T duplicate them
            slip.SkipHandStackUIConstraintAnimation = skipHandStackUIConstraintAnimation;
            slip.Run(cards, stackConstraints);
            if(continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Only unregisters when Start registered, which keeps the two in step as long as
            // continueImmediately stays the same.
            if(!continueImmediately)
                finishedTechnique.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
