/*
 * Gives deck cards the marking points of each entry in the painted-cards data. An entry selects
 * cards by value, by suit, or by both. For Both, a card must match one listed suit and one listed
 * value. Entries are applied in list order, so a card matched by several entries keeps the points
 * of the last one.
 */
using UnityEngine;
using static Cards;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Paint Deck")]
    class PaintCards : Direction
    {
        [SerializeField] private CardsVar deck;
        [SerializeField] private PaintedCardsDataRef paintedData;

        public override void Start()
        {
            // Each entry is matched against the whole deck, one selector list at a time.
            foreach (PaintedCardsData.ToPaintInformation item in paintedData.value.markData)
            {
                switch (item.toPaint)
                {
                    case PaintedCardsData.ToPaint.Value:
                        if (item.values.Count > 0)
                        {
                            foreach (CardValue itemValue in item.values)
                            {
                                for (int j = 0; j < deck.value.Count; j++)
                                {
                                    // Every card with this value gets the points, whatever its
                                    // suit.
                                    if (deck.value[j, false].value == itemValue)
                                    {
                                        // Overwrites any points set by an earlier entry.
                                        deck.value[j, false].markedPoints = item.marking.value.points;
                                    }
                                }
                            }
                        }
                        break;
                    case PaintedCardsData.ToPaint.Suit:

                        if(item.suits.Count > 0)
                        {
                            foreach (Suit itemSuit in item.suits)
                            {
                                for (int j = 0; j < deck.value.Count; j++)
                                {
                                    // Every card of this suit gets the points, whatever its value.
                                    if (deck.value[j, false].suit == itemSuit)
                                    {
                                        deck.value[j, false].markedPoints = item.marking.value.points;
                                    }
                                }
                            }
                        }
                        break;
                    case PaintedCardsData.ToPaint.Both:

                        // Both lists must be non-empty; an entry with either list empty paints
                        // nothing.
                        if(item.suits.Count > 0 && item.values.Count > 0)
                        {
                            foreach (Suit itemSuit in item.suits)
                            {
                                foreach (CardValue itemValue in item.values)
                                {
                                    for (int j = 0; j < deck.value.Count; j++)
                                    {
                                        // Example: suits {Hearts} and values {Ace, King} mark only
                                        // the Ace and King of Hearts.
                                        if (deck.value[j, false].suit == itemSuit && deck.value[j, false].value == itemValue)
                                        {
                                            deck.value[j, false].markedPoints = item.marking.value.points;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Any other selector leaves the deck unchanged.
                    default:
                        break;
                }
            }

            Stop();
        }
    }
}
