/*
 * Sets the cross display, practice, Versailles and preview flags on the GathererAltAct of the
 * active mini scene, then runs it. The run covers the deck, the table cards, the target position,
 * the count to stack, the deal stride and the stack constraints. With continueImmediately set, it
 * finishes right after Run. Otherwise it registers for finishedTechnique first and finishes when
 * that event is raised, and Stop unregisters under the same flag.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Gatherer")]
    class Gatherer : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar deck;
        [SerializeField] private CardsVar tableCards;
        [SerializeField] private IntRef targetPosition;
        [SerializeField] private IntRef countToStack;
        [SerializeField] private IntRef dealStride;
        [SerializeField] private StackConstraintsRef stackConstraints;
        [SerializeField] private bool versaillesMode;
        [SerializeField] private bool displayCross = true;
        [SerializeField] private bool preview;
        [SerializeField] private bool practice;

        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<GathererAltAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.DisplayCross = displayCross;
            act.PractiseMode = practice;
            act.VersaillesMode = versaillesMode;
            act.Preview = preview;

            // The flags are already set on the act here, so they are in place when the run begins.
            act.Run(deck, tableCards, targetPosition, countToStack, dealStride, stackConstraints);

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
