/*
 * Takes the card at index cardToTake out of the cards collection, stores it in the card variable,
 * then stops at once.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Take")]
    class TakeCard : Direction
    {
        [SerializeField] private CardsVar cards;
        [SerializeField] private IntRef cardToTake;
        [SerializeField] private CardVar card;

        public override void Start()
        {
            card.value = cards.value.Take(cardToTake);

            Stop();
        }
    }
}
