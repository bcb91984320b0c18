/*
 * Starts the opponent-play-cards act in the active mini scene with the deck and player count. It
 * finishes at once when continueImmediately is set. Otherwise it waits for finishedTechnique, then
 * unregisters and stops.
 */
using static Cards;
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Opponent Play Cards")]
    class OpponentPlayCards : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsRef deck;
        [SerializeField] private IntRef playerCount;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            OpponentPlayCardsAct act = MiniSceneManager.ActiveMiniScene.GetComponent<OpponentPlayCardsAct>();
            if (!continueImmediately)
            {
                // Registered before Run, so a finish raised during Run is not missed.
                finishedTechnique.RegisterListener(this);
            }
            act.Run(deck, playerCount);
            if (continueImmediately)
            {
                Stop();
            }
        }

        public override void Stop()
        {
            if (!continueImmediately)
            {
                // Mirrors Start, which registers only when not continuing immediately.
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
