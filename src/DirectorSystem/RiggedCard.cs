/*
 * Moves one card that passes a constraint to a fixed deck index. The deck is optionally shuffled
 * first, then scanned from its last index down, with each candidate placed in rigCard before
 * constraint is read. The first match is taken out and reinserted at rigPosition. Without a match,
 * only the optional shuffle happens.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Rigged Card Position")]
    class RiggedCard : Direction {
        [SerializeField] CardsVar deck;
        [SerializeField] IntRef rigPosition;

        [Tooltip("Should be passed to 'constraint' as the card being tested to be stacked.")]
        [SerializeField] CardVar rigCard;

        [SerializeField] BoolRef constraint;
        [SerializeField] bool shuffleFirst;
        [SerializeField] bool skipTrackedCards;

        public override void Start() {
            Debug.Log($"[RiggedCard:{name}]");

            Cards cards = deck.value;
            if (shuffleFirst)
            {
                cards.Shuffle();
            }

            Card r_card = null;
            for (int i = cards.Count - 1; i >= 0; i--)
            {
                // With skipTrackedCards set, tracked cards are never offered to the constraint.
                if (cards[i].cardState == CardState.Tracked && skipTrackedCards)
                {
                    // Skip card
                }
                else 
                {
                    rigCard.value = cards[i];
                    if (constraint.value)
                    {
                        r_card = cards.Take(i);
                        break;
                    }
                }
            }

            if (r_card != null)
            {
                // Compared after the card was taken out: 52 cards leave 51, so a rigPosition of 52
                // adds the card at the end instead of inserting it.
                if (rigPosition.value == cards.Count + 1)
                {
                    cards.Add(r_card);
                }
                else
                {
                    cards.Insert(rigPosition.value, r_card);
                }
            }

            Stop();
        }
    }
}
