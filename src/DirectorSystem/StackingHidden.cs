/*
 * Runs the StackHiddenAct of the active mini-scene on a CardsRef and a stack constraint, after
 * setting preview and UI-hiding flags. It waits on finishedMinigame rather than a technique event,
 * unless continueImmediately is set, in which case Stop follows Run.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Stacking Hidden")]
    class StackingHidden : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedMinigame;
        [Space]
        [SerializeField] private CardsRef cards;
        [SerializeField] private StackConstraintsRef constraint;
        [SerializeField] private bool previewMode;          // shows where the cards will go first
        [SerializeField] private bool hideUi;               // if want to hide hand UI border. used for when it inherits the players hand
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var stack = MiniSceneManager.ActiveMiniScene.GetComponent<StackHiddenAct>();
            if (!continueImmediately)
            {
                finishedMinigame.RegisterListener(this);
            }
            stack.PreviewMode = previewMode;
            stack.HideUi = hideUi;
            stack.Run(cards, constraint);
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Unregisters only when Start registered; continueImmediately must hold the same value
            // in both.
            if (!continueImmediately)
                finishedMinigame.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
