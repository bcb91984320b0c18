/*
 * Deals a number of cards from one pile to another. When miniMax is above 1, it then swaps cards
 * with the source so the hand's most common suit grows towards miniMax cards, and shuffles the
 * hand.
 */
using UnityEngine;

namespace DirectorSystem {
    
    [CreateDirectionMenu("Cards/Deal")]
    class DealCards : Direction {
        
        [SerializeField]
        CardsRef from     = default;
        [SerializeField]
        CardsRef to       = default;
        [SerializeField]
        IntRef   count    = default;
        [SerializeField]
        IntRef   miniMax  = default;
        
        public override void Start() {
            
            from.value.DealTo(to, count);

            if(miniMax <= 1) {
                Stop();
                return;
            }

            Cards toCards = to.value;
            //Find which suit the player has the most of
            int maxSuitIndex = -1;
            int maxSuitCount = 0;
            int[] counts = new int[Cards.c_numberOfSuits];
            foreach(Card card in toCards) {
                int si = card.suitIndex;
                // Pre-increment so the count includes this card; ties keep the suit reached first.
                // A hand of spade, heart, spade gives a spade count of 2, so maxSuitIndex becomes
                // spades.
                int count = ++counts[si];
                if(count > maxSuitCount) {
                    maxSuitCount = counts[si];
                    maxSuitIndex = si;
                }
                            
            }

            // For example, miniMax 4 with a best suit of 2 needs 2 swaps; a zero or negative
            // result skips the loop.
            int switchesRequired = (int)miniMax - maxSuitCount;
            // Scans the source for cards of the best suit and swaps each one with the first
            // off-suit card in the hand; s counts the completed swaps.
            for(int s=0, i=0; s<switchesRequired && i < from.value.Count; i++) {
                if(from.value[i].suitIndex != maxSuitIndex) continue;
                for(int j=0; j<toCards.Count; j++) {
                    if(toCards[j].suitIndex == maxSuitIndex) continue;
                    
                    
                    Card l = toCards.Take(j);
                    toCards.Add(from.value.Take(i));
                    from.value.Add(l);
                    s++;
                    break;
                }
            }
            // Shuffling hides the swapped-in cards, which were appended at the end of the hand.
            toCards.Shuffle();

            Stop();
        }
        
    }
}
