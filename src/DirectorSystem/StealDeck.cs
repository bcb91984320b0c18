/*
 * Runs the StealDeckAct of the active mini-scene with the isStealing and isReturning flags. Unless
 * continueImmediately is set, it registers on finishedTechnique beforehand and stops when that
 * event fires; otherwise Stop follows Run at once.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Steal Deck")]
    class StealDeck : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [Space]
        [SerializeField] private BoolRef isStealing;
        [SerializeField] private BoolRef isReturning;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var steal = MiniSceneManager.ActiveMiniScene.GetComponent<StealDeckAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }
            steal.Run(isStealing, isReturning);
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // The unregister is guarded by the same flag as the register in Start.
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
