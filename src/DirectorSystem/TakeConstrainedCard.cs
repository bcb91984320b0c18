/*
 * Finds the first card in from for which the condition is true, writing each candidate into
 * parameterCard before reading the condition. That card is taken out into taken. If no card
 * matches, taken keeps its previous value.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Take Constrained Card")]
    class TakeConstrainedCard : Direction
    {
        [SerializeField] private CardsVar from;
        [SerializeField] private CardVar taken;

        [Space, SerializeField] private CardVar parameterCard;
        [SerializeField] private BoolRef condition;

        public override void Start()
        {
            for (int i = 0; i < from.value.Count; ++i)
            {
                parameterCard.value = from.value[i];
                if (condition.value)
                {
                    taken.value = from.value.Take(i);
                    // Leaving the loop after the first match means at most one card is taken.
                    break;
                }
            }

            Stop();
        }
    }
}
