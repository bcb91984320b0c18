/*
 * Starts the opponent-deal act in the active mini scene for the configured player count. Unless
 * continueImmediately is set, the direction stays running until finishedTechnique is raised.
 */
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Opponent Deal")]
    class OpponentDeal : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private IntRef playerCount;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            OpponentDealAct act = MiniSceneManager.ActiveMiniScene.GetComponent<OpponentDealAct>();
            if (!continueImmediately)
            {
                // Registered before Run, so a finish raised during Run still reaches this
                // listener.
                finishedTechnique.RegisterListener(this);
            }
            act.Run(playerCount);
            if (continueImmediately)
            {
                Stop();
            }
        }

        public override void Stop()
        {
            // Unregisters only in the case where Start registered.
            if (!continueImmediately)
            {
                finishedTechnique.UnregisterListener(this);
            }
            base.Stop();
        }
        
        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
