/*
 * Runs the ShinerAct of the active mini-scene with a deck, a card count per player, the other
 * players' hands and the player's hand. The other hands come either from every table seat except
 * the dealer's or from a configured list of CardsVar. Unless continueImmediately is set, it
 * registers on finishedTechnique and finishes when that event fires; otherwise it finishes right
 * after Run.
 */
namespace DirectorSystem
{
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    [CreateDirectionMenu("Techniques/Shiner")]
    class Shiner : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar deck;
        [SerializeField] private IntRef cardsPerPlayer;

        [SerializeField] private List<CardsVar> otherHands;
        [SerializeField] private bool useTableData = true;
        [SerializeField] private CardsVar playerHand;
        [SerializeField] private TableDataRef table;
        [SerializeField] private IntRef dealerPosition;
        [SerializeField] private bool previewMode; // shows where the cards will go first
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var shiner = MiniSceneManager.ActiveMiniScene.GetComponent<ShinerAct>();
            // Registering before Run means a finishedTechnique raised during Run still reaches
            // this listener.
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }

            List<Cards> otherHandStates = new List<Cards>();
            if (useTableData)
            {
                for (int i = 0; i < table.value.seats.Length; i++)
                {
                    // Example: with four seats and dealerPosition 1, the hands of seats 0, 2 and 3
                    // are passed in seat order.
                    if (i != dealerPosition)
                    {
                        otherHandStates.Add(table.value.seats[i].hand);
                    }
                }
            } else
            {
                foreach (CardsVar handState in otherHands)
                {
                    otherHandStates.Add(handState);
                }
            }

            shiner.PreviewMode = previewMode;
            shiner.Run(deck, cardsPerPlayer, otherHandStates, playerHand);
            if(continueImmediately)
                Stop();
        }

        public override void Stop()
        {
            // Mirrors the check in Start, so continueImmediately must not change between Start and
            // Stop or the unregister will not match the register.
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
