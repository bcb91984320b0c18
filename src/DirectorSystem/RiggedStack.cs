/*
 * Stacks cards that pass a constraint into chosen deal positions near the deck's end, and can also
 * fill the other positions of that range with cards that fail it. Deal positions come from
 * dealOffset and dealStride, and counter positions are derived from them. The deck is then scanned
 * from its end, and each fitting card is swapped into the next deal or counter position. Swapped
 * card ids are recorded so that no card moves twice. With trackRigging, the dealt range and the
 * deal positions get card states, and the final deal positions are logged before stopping.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Rigged Stack")]
    class RiggedStack : Direction {
        [SerializeField] CardsVar deck;
        [SerializeField] IntRef countToRig;

        [Tooltip("countToRig many cards will be rigged, spread randomly between countToDeal many positions.")]
        [SerializeField] IntRef countToDeal;
        [SerializeField] IntRef dealOffset;
        [SerializeField] IntRef dealStride;
        [Tooltip("Should be passed to 'constraint' as the card being tested to be stacked.")]
        [SerializeField] CardVar rigCard;

        [SerializeField] BoolRef constraint;
        [SerializeField] BoolRef counterConstrain;
        [SerializeField] bool shuffleFirst;
        [SerializeField] bool trackRigging;

        public override void Start() {
            Debug.Log($"[RiggedStack:{name}] countToRig={countToRig.value} | countToDeal={countToDeal.value} | dealOffset={dealOffset.value} | dealStride={dealStride.value}");
            int rigCounter = 0;
            bool counterConstrainVal = counterConstrain; // Only use this rig as a counter rig once the main rig is done
            Cards cards = deck.value;

            if (shuffleFirst)
            {
                cards.Shuffle();
            }

            List<int> deals = new List<int>();
            // Indices count back from the last card: 52 cards, dealOffset 1, dealStride 4 and
            // countToDeal 3 give 50, 46 and 42.
            for (int i = 0; i < countToDeal; i++)
            {
                deals.Add(cards.Count-1 - (dealOffset + i*dealStride));
            }

            List<int> counters = new List<int>();
            // Walks the countToDeal * dealStride indices from the end. Since deals is still in
            // descending order here, the pointer j meets each deal in turn, so this must run
            // before deals is shuffled. In the example, indices 51 down to 40, minus 50, 46 and
            // 42, leave nine counters.
            if (counterConstrainVal)
            {
                // Get all positions that aren't intended deals to be used as counters
                int j = 0;
                for (int i = 0; i < countToDeal*dealStride; i++)
                {
                    var position = cards.Count-1 - i;
                    if (j < deals.Count && position == deals[j])
                    {
                        j++;
                    }
                    else
                    {
                        counters.Add(position);
                    }
                }
            }

            // Shuffle deals to prevent systematic clustering
            Util.FSShuffle(deals);

            int counterCount = 0;
            // Ids of cards already swapped; a card moved to a lower index would otherwise be met
            // again by the descending scan and moved a second time.
            HashSet<int> riggedCards = new HashSet<int>();
            for (int i = cards.Count - 1; i >= 0; i--) {
                if (!riggedCards.Contains(cards[i].id)) {
                    rigCard.value = cards[i];

                    // Cards that fail the constraint fill counter positions in order while any
                    // remain.
                    if (counterConstrainVal && counterCount < counters.Count && !constraint.value)
                    {
                        Debug.Log($"[RiggedStack:{name}] Stacking {cards[i]}");
                        
                        int counterPosition = counters[counterCount];
                        counterCount++;

                        // Stack into counter deal
                        var card = cards[i];
                        cards[i] = cards[counterPosition];
                        cards[counterPosition] = card;
                        riggedCards.Add(card.id);
                    }

                    // At most deals.Count cards, that is countToDeal, are rigged even when
                    // countToRig is larger. Positions are used in shuffled order.
                    if (rigCounter < deals.Count &&
                        constraint.value)
                    {
                        Debug.Log($"[RiggedStack:{name}] Stacking {cards[i]}");

                        int dealPosition = deals[rigCounter];
                        rigCounter += 1;

                        // Stack into good deal
                        var card = cards[i];
                        cards[i] = cards[dealPosition];
                        cards[dealPosition] = card;
                        riggedCards.Add(card.id);
                    }
                    
                    // Without counters, the scan ends once countToRig deals are filled; with
                    // counters, it ends when the swapped count covers the whole dealt range.
                    if ((!counterConstrainVal && rigCounter >= countToRig) || 
                        (counterConstrainVal && riggedCards.Count >= countToDeal*dealStride))
                    {
						break;
					}
				}
			}

            if (trackRigging) {
                /* Mark the cards in the dealt range that aren't at the deal offset as stacked, then mark the deal positions */
                for (int i = 0; i < countToDeal * dealStride; i++)
                {
                    // When dealOffset is below dealStride, these are exactly the dealt-range
                    // indices that are not deal positions.
                    if (i % dealStride != dealOffset)
                    {
                        cards[cards.Count-1 - i].SetState(CardState.Stacked);
                    }
                }

                // Next, mark the rigged cards as rigged
                for (int i = 0; i < deals.Count; i++)
                {
                    // deals was filled front to back in this same shuffled order, so its first
                    // entries are the ones that took matching cards.
                    cards[deals[i]].SetState(i < countToRig ? CardState.Rigged : CardState.Stacked);
                }
            }

            var sb = new StringBuilder();
            sb.Append($"[MultiRiggedStack:{name}] Outcome: {riggedCards.Count} cards rigged.\n");
            // Logs each deal position's final card in the shuffled order used for rigging.
            for (int i=0; i<deals.Count; i++)
            {
                sb.Append($"{i}: {cards[deals[i]]}\n");
            }
            Debug.Log(sb.ToString());

            Stop();
        }
    }
}
