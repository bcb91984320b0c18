/*
 * Removes the cards in a deck that pass a constraint, scanning from the last index to the first.
 * Each card is placed in rigCard before constraint is read. The scan ends after countToRemove
 * matches, or covers the whole deck when removeAll is ticked, and then the direction stops.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Remove Cards")]
    class RemoveCards : Direction
    {
        [SerializeField] CardsVar deck;

        [Tooltip("Tick to remove all cards that match the constraint.")]
        [SerializeField] bool removeAll;
        [SerializeField] IntRef countToRemove;

        [Tooltip("Should be passed to 'constraint' as the card being tested to be stacked.")]
        [SerializeField] CardVar rigCard;
        [SerializeField] BoolRef constraint;

        public override void Start()
        {
            Debug.Log("[RemoveCards] Removing cards");

            var removedCount = 0;
            // With removeAll the limit is the starting deck size, which no scan can pass, so every
            // matching card is removed.
            var toRemoveCount = removeAll ? deck.value.Count : countToRemove;

            // Iterate through the deck from bottom to top
            for (int i = deck.value.Count - 1; i >= 0; i--)
            {
                var card = deck.value[i];
                rigCard.value = card;

                if (constraint.value)
                {
                    Debug.Log($"[RemoveCards] Removing card: {card}");
                    deck.value.Remove(card);
                    removedCount++;

                    // The check comes after the removal, so a limit of zero still removes the
                    // first match.
                    if (removedCount >= toRemoveCount) break;
                }
            }

            Debug.Log($"[RemoveCards] Removed {removedCount} cards");

            Stop();
        }
    }
}
