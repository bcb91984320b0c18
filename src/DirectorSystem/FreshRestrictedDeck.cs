/*
 * Builds a fresh deck, takes out every ace, and reinserts each one at a random index inside its
 * own band of twelve positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Fresh Restricted Deck")]
    class FreshRestrictedDeck : Direction
    {
        [SerializeField] private CardsVar target;
        [SerializeField] private bool shuffled;

        public override void Start()
        {
            target.Ref()?.value?.FreshDeck(shuffled);

            List<Card> aces = new List<Card>();

            // Walks backwards so that each Take leaves the indices still to be visited unchanged.
            for (int i = target.value.Count - 1; i >= 0; i--)
            {
                if (target.value[i].value == CardValue.Ace)
                {
                    aces.Add(target.value.Take(i));
                }
            }

            for (int i = 0; i < aces.Count; i++)
            {
                int offset = i * 12;

                // Random.Range excludes the upper bound. Ace 0 lands at 2 to 11 and ace 1 at 14 to
                // 23, counted in a deck that already holds the earlier aces.
                target.value.Insert(Random.Range(offset + 2, offset + 12), aces[i]);
            }

            Stop();
        }
    }
}
