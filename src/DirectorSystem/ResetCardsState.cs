/*
 * Sets the state of every card in the list back to CardState.None, then stops.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Reset State")]
    class ResetCardsState : Direction
    {
        [SerializeField] CardsVar cards;

        public override void Start()
        {
            foreach (var card in cards.value)
            {
                card.SetState(CardState.None);
            }

            Stop();
        }
    }
}
