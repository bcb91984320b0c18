/*
 * Starts the player-deal act in the active mini scene for the configured player count. Unless
 * continueImmediately is set, it waits for finishedTechnique before it stops and unregisters.
 */
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Player Deal")]
    class PlayerDeal : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private IntRef playerCount;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            PlayerDealAct act = MiniSceneManager.ActiveMiniScene.GetComponent<PlayerDealAct>();
            if (!continueImmediately)
            {
                // Registered before Run, so a finish raised during Run is still caught.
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
            if (!continueImmediately)
            {
                // Unregisters only in the case where Start registered.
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
