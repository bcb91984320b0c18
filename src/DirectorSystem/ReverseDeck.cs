/*
 * Reverses the deck's card order in place when the deck asset and its list exist, and stops in
 * either case.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Reverse Deck")]
    class ReverseDeck : Direction
    {
        [SerializeField] CardsVar deck;

        public override void Start()
        {
            if (ObjectExtensions.Ref(deck)?.value != null)
            {
                deck.value.Reverse();
            }

            Stop();
        }
    }
}
