/*
 * Clears each listed cards variable and finishes at once. A variable whose value is null is passed
 * over by the null-conditional call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Empty")]
    class EmptyCardsCollection : Direction
    {
        [SerializeField] private List<CardsVar> cardsCollections;
        public override void Start()
        {
            foreach (CardsVar cards in cardsCollections)
            {
                cards.value?.Clear();
            }

            Stop();
        }
    }
}
