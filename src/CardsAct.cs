/*
 * Deals a random five-card hand from a shuffled deck of card indices and shows it on child sprite
 * renderers. It can force the hand to hold at least miniMax cards of its most common suit. A card
 * index i belongs to suit i / c_cardsPerSuit, and IsMostCommonSuit applies the same rule to the
 * stored hand.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardsAct : MonoBehaviour
{
    private int[] hand = new int[5];
    public List<Sprite> CardSprites;
    public void DealNewHand(int miniMax = 1)
    {
        int[] deck = new int[Cards.c_cardsInDeck];
        for (int i = 0; i < deck.Length; i++)
        {
            deck[i] = i;
        }
        Util.FSShuffle(deck);
        var cardSlots = GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < 5; i++)
        {
            hand[i] = deck[i];
        }
        int mostCommonSuit = -1;
        int mostCommonSuitCount = 0;
        var suits = new int[Cards.c_numberOfSuits];
        for (int i = 0; i < 5; i++)
        {
            var suit = hand[i] / Cards.c_cardsPerSuit;
            suits[suit]++;
            if (suits[suit] > mostCommonSuitCount)
            {
                mostCommonSuitCount = suits[suit];
                mostCommonSuit = suit;
            }
        }
        // Example: miniMax 3 with two hearts in the hand gives toAdd 1, so one more heart from
        // deck index 5 onward replaces a non-heart card. With the default of 1, toAdd is never
        // positive because any five cards include at least one of some suit, so nothing is
        // swapped.
        var toAdd = miniMax - mostCommonSuitCount;
        var j = 0;
        // The loop stops only after toAdd swaps, so the deck past index 5 must hold that many
        // cards of the chosen suit.
        for (int i = 5; j < toAdd; i++)
        {
            if (deck[i] / Cards.c_cardsPerSuit == mostCommonSuit)
            {
                for (int k = 0; k < 5; k++)
                {
                    if (hand[k] / Cards.c_cardsPerSuit != mostCommonSuit)
                    {
                        hand[k] = deck[i];
                        j++;
                        break;
                    }
                }
            }
        }
        Util.FSShuffle(hand);
        for (int i = 0; i < 5; i++)
        {
            // Needs at least five child SpriteRenderers, and CardSprites must be indexed by card
            // index with one sprite per card in the deck.
            cardSlots[i].sprite = this.CardSprites[hand[i]];
        }
    }

    public bool IsMostCommonSuit(Suit suit)
    {
        if (suit == Suit.None) { return false; }
        var suits = new int[Cards.c_numberOfSuits];
        foreach(int i in hand)
        {
            var suitIndex = i / Cards.c_cardsPerSuit;
            suits[suitIndex]++;
        }
        foreach(var count in suits)
        {
            // Returns true only if no suit has more cards than the given one, so a tie still
            // counts as most common.
            if (suits[Cards.SuitToSuitIndex(suit)] < count) { return false; }
        }
        return true;
    }
}
