/*
 * Moves every card in from that meets a condition into to. Each card is written into parameterCard
 * before the condition reference is read, so the condition is tested against that card.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Take Cards")]
    class TakeCards : Direction
    {
        [SerializeField] private CardsVar from;
        [SerializeField] private CardsVar to;

        [Space, SerializeField] private CardVar parameterCard;
        [SerializeField] private BoolRef condition;

        public override void Start()
        {
            for (int i = 0; i < from.value.Count; ++i)
            {
                parameterCard.value = from.value[i];
                if (condition.value)
                {
                    to.value.Add(from.value.Take(i));
                    // Take removes the card at i, so the next card shifts into slot i. Stepping i
                    // back makes the loop test that card instead of skipping it. For example, with
                    // A,B,C and B taken at i=1, C moves to slot 1 and is checked next.
                    i--;
                }
            }

            Stop();
        }
    }
}
