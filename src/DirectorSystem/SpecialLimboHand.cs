/*
 * Runs the SpecialLimboHandAct of the active mini-scene with no arguments. Unless
 * continueImmediately is set, it registers on finishedTechnique first and finishes when that event
 * is raised; otherwise it calls Stop right after Run.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Special Limbo Hand")]
    class SpecialLimboHand : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var special = MiniSceneManager.ActiveMiniScene.GetComponent<SpecialLimboHandAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }
            special.Run();
            if (continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Skipped when continueImmediately is set, since Start never registered in that case.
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
