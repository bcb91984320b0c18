/*
 * Reverses a deal by taking cards back from the table's hands into the deck, optionally adding the
 * Stacked flag to each card while keeping its other state flags.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Cards/Invert Table Deal")]
    internal class InvertTableDeal : Direction {
        [SerializeField]
        CardsVar deck;
        [SerializeField]
        TableDataRef table;
        [SerializeField]
        IntRef handSize;
        [SerializeField]
        bool setCardsAsStacked = true;

        public override void Start() {
            // Each pass takes one card from every seat, last seat first, always taking the hand's
            // current last card. For example, two seats and handSize 2 give the order seat 1, seat
            // 0, seat 1, seat 0.
            for(int i = 0; i < handSize; i++) {
                for(int s = table.value.seats.Length - 1; s >= 0; s--) {
                    Cards cards = table.value.seats[s].hand.value;
                    Card card = cards.Take(cards.Count - 1);
                    if(setCardsAsStacked)
                        card.SetState(card.cardState | CardState.Stacked);
                    deck.value.Add(card);
                }
            }
            Stop();
        }
    }
}
