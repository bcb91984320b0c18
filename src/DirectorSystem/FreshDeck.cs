/*
 * Refills the target cards variable with a fresh deck, shuffled when requested. The
 * null-conditional chain skips the refill when either step is null.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Fresh Deck")]
    class FreshDeck : Direction
    {
        [SerializeField] private CardsVar target;
        [SerializeField] private bool shuffled;

        public override void Start()
        {
            target.Ref()?.value?.FreshDeck(shuffled);

            Stop();
        }
    }
}
