/*
 * Walks a card list from the start and bends up to bendForwardCount cards forwards and up to
 * bendBackwardCount cards backwards. Each card is written to parameterCard before the two
 * conditions are read. Forward bending is tried first, so a card meeting both conditions bends
 * backwards only once the forward quota is full.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Find And Bend Cards")]
    class FindAndBendCards : Direction
    {
        [SerializeField] private CardsVar cards;

        [SerializeField] private CardVar parameterCard;

        [Space]
        [SerializeField] private BoolRef bendForwardCondition;
        [SerializeField] private IntRef bendForwardCount;

        [Space]
        [SerializeField] private BoolRef bendBackwardCondition;
        [SerializeField] private IntRef bendBackwardCount;

        public override void Start()
        {
            int bendForwardsCount = 0;
            int bendBacksCount = 0;

            for (int i = 0; i < cards.value.Count; i++)
            {
                parameterCard.value = cards.value[i];

                if(bendForwardsCount < bendForwardCount && bendForwardCondition.value)
                {
                    bendForwardsCount++;
                    parameterCard.value.BendForwards();
                }
                else if(bendBacksCount < bendBackwardCount && bendBackwardCondition.value)
                {
                    bendBacksCount++;
                    parameterCard.value.BendBackwards();
                }

                // Stops once both quotas are met. With both counts at 0, the loop ends after the
                // first card without bending it.
                if(bendForwardsCount >= bendForwardCount && bendBacksCount >= bendBackwardCount)
                {
                    break;
                }
            }

            Stop();
        }
    }
}
