/*
 * Sets the preview, limbo, tutorial, constraint-display and versailles flags on the StickyHandAct
 * of the active mini-scene, then runs it on the hand, the stolen cards and a keep constraint. All
 * flags are written before Run. The direction waits for finishedTechnique unless
 * continueImmediately is set, in which case it calls Stop straight after Run.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using UnityEngine.Serialization;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Sticky Hand")]
    class StickyHand : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar hand;
        [SerializeField] private CardsVar stolenCards;
        [SerializeField] private CardConstraintRef keepConstraint;
        [SerializeField] private bool displayConstraint;
        [SerializeField] private bool limboVersion;       // !!! uses limbo colors instead of hand colors
        [SerializeField] private bool preview;            // shows where the cards will go first
        [SerializeField] private bool tutorialMode;

        /// <summary>
        /// Lets data saved under the old field name load into versaillesMode, so renaming it again
        /// needs the same treatment.
        /// </summary>
        [FormerlySerializedAs("displayOnlyLowHighConstraints")]
        [SerializeField] private bool versaillesMode;

        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var sticky = MiniSceneManager.ActiveMiniScene.GetComponent<StickyHandAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }
            sticky.Preview = preview;
            sticky.LimboVersion = limboVersion;
            sticky.TutorialMode = tutorialMode;
            sticky.DisplayConstraint = displayConstraint;
            sticky.VersaillesMode = versaillesMode;
            sticky.Run(hand, stolenCards, keepConstraint);
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Only unregisters when Start registered.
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
