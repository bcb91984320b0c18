/*
 * Picks a random paint-marked card, takes it out and puts it back at a computed distance from the
 * deck's end. The distance comes from one of cardsToDeal deal slots spaced cardCountPerDeal apart
 * and shifted by dealPosition. If no card is marked, only the optional shuffle happens.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Rigged Paint Stack")]
    class RiggedPaintStack : Direction {
        [SerializeField] CardsVar deck;
        [SerializeField] IntRef cardsToDeal;
        [SerializeField] IntRef cardCountPerDeal;
        [SerializeField] IntRef dealPosition;
        [SerializeField] bool shuffleFirst;

        public override void Start() {
            Cards cards = deck.value;

            if (shuffleFirst)
            {
                cards.Shuffle();
            }

            List<int> marked = new List<int>();
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i].isPaintMarked) {
                    marked.Add(i);
                }
            }

            if (marked.Count > 0) {
                int chosen = Random.Range(0, marked.Count);

                Card r_card = cards.Take(marked[chosen]);

                // Example: random slot 2, 4 cards per deal and dealPosition 1 give 9; with 51
                // cards left, the card is inserted at index 42, leaving 9 cards after it.
                int offset = UnityEngine.Random.Range(0, cardsToDeal) * (int)cardCountPerDeal + dealPosition;

                if (offset == 0) {
                    cards.Add(r_card);
                } else {
                    // Clamping keeps the index within 0..Count when the offset exceeds the number
                    // of remaining cards.
                    cards.Insert(Mathf.Clamp(cards.Count - offset, 0, cards.Count), r_card);
                }
            }

            Stop();
        }
    }
}
