/*
 * Runs the SingleStackCardAct of the active mini-scene with the cards, player count, stack
 * constraints and stolen cards, after setting its limbo and skip-to-order flags. If
 * continueImmediately is off, it listens on finishedTechnique and finishes when that event fires;
 * if on, it calls Stop right after Run.
 */
namespace DirectorSystem
{
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Stack Single Card")]
    class StackSingleCard : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private StackConstraintsRef stackConstraints;
        [SerializeField] CardsRef stolenCards;
        [SerializeField] private IntRef playerCount;
        [SerializeField] private bool limboVersion;
        [SerializeField] private bool skipToOrder;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var single = MiniSceneManager.ActiveMiniScene.GetComponent<SingleStackCardAct>();
            if (!continueImmediately)
            {
                // Registered before Run so a finishedTechnique raised inside Run is still heard.
                finishedTechnique.RegisterListener(this);
            }

            single.LimboVersion = limboVersion;
            single.SkipToOrder = skipToOrder;
            single.Run(cards, playerCount, stackConstraints, stolenCards);
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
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
