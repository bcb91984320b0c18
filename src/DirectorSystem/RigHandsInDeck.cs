/*
 * Puts two chosen seats' hands back into the deck in interleaved deal order. Cards held by every
 * other seat are first returned to the deck. Filler cards for those seats are then taken from the
 * deck's front. Finally, handSize rounds of playerCount cards are added: in each round, slot 0
 * takes a card from hand one, slot 1 takes a card from hand two, and every other slot takes a
 * filler card.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Rig Two Hands in Deck")]
    class RigHandsInDeck : Direction
    {
        [SerializeField] CardsVar deck;

        [SerializeField] IntRef rigPosition_01;
        [SerializeField] IntRef rigPosition_02;

        [SerializeField] TableDataVar tableData;
        [SerializeField] IntRef playerCount;

        [SerializeField] IntRef handSize;
        public override void Start()
        {
            Debug.Log($"[RigHandsInDeck:{name}]");
            Cards cards = deck.value;

            CardsVar hand_01 = tableData.value.seats[rigPosition_01].hand;
            CardsVar hand_02 = tableData.value.seats[rigPosition_02].hand;

            // These checks only log, and the method carries on regardless of their outcome.
            if (!hand_01 || !hand_02) Debug.Log("No hand found in TableData");
            if (hand_01.value.Count < handSize.value) Debug.Log("[RigHandsInDeck] Rig Hand 1 does not have enough cards");
            if (hand_02.value.Count < handSize.value) Debug.Log("[RigHandsInDeck] Rig Hand 2 does not have enough cards");

            for (int i = 0; i < tableData.value.seats.Length; i++)
            {
                // Skips the two rig seats and empty hands. Every card of another seat goes back to
                // the deck, always taken from index 0, so the hand's order is kept.
                if (tableData.value.seats[i].hand.value.Count > 0 && i != rigPosition_01 && i != rigPosition_02)
                {
                    int cardCount = tableData.value.seats[i].hand.value.Count;
                    for (int j = cardCount - 1; j >= 0; j--)
                    {
                        cards.Add(tableData.value.seats[i].hand.value.Take(0));
                    }
                }
            }

            // One hand's worth of filler for each seat other than the two rig seats; with 4
            // players and 5-card hands, that is 10 cards.
            var cardsToRigCount = (playerCount - 2) * handSize;
            List<Card> holder = new List<Card>();

            for (int i = 0; i < cardsToRigCount; i++)
            {
                holder.Add(cards.Take(0));
            }

            // Fixed slots 0 and 1 in each round, independent of rigPosition_01 and rigPosition_02.
            // For 4 players and 2-card hands, the added order is h1, h2, f, f, h1, h2, f, f, which
            // uses exactly the (4 - 2) * 2 = 4 filler cards.
            int handCounter_01 = 0;
            int handCounter_02 = 1;
            for(int i = 0; i < handSize.value; i++)
            {
                for(int j = 0; j < playerCount.value; j++)
                {
                    if (j == handCounter_01)
                    {
                        cards.Add(hand_01.value.Take(0));
                    }
                    else if (j == handCounter_02)
                    {
                        cards.Add(hand_02.value.Take(0));
                    }
                    else
                    {
                        cards.Add(holder[0]);
                        holder.RemoveAt(0);
                    }
                }
            }

            Stop();
        }
    }
}
