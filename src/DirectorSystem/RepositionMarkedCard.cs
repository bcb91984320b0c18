/*
 * Finds the first marked card lying at an index below 15 or above 40, takes it out and reinserts
 * it at a random index from 20 to 34. At most that one card moves, then the direction stops.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/RepositionMarkedCard")]
    class RepositionMarkedCard : Direction {
        [SerializeField] CardsVar deck;

        public override void Start() {
            for (int i = 0; i < deck.value.Count; i++) {
                if (i < 15 || i > 40) {
                    if (deck.value[i].isMarked) {
                        Card card = deck.value.Take(i);

                        deck.value.Insert(Random.Range(20, 35), card);

                        break;
                    }
                }
            }

            Stop();
        }
    }
}
