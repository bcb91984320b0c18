/*
 * Unbends cards so that no more than a set number stay bent. Forward and backward bends are
 * counted against their own maxima, or together against sharedMax when shareMax is set, and a
 * negative maximum means no limit. With undoIncorrectBends, forward-bent face cards and
 * backward-bent non-face cards are unbent and left out of the counts.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Unbend Cards")]
    class UnbendCards : Direction
    {
        [SerializeField] private CardsVar cards;
        [SerializeField] private bool undoIncorrectBends;
        [SerializeField] private IntRef maxForwardBent;
        [SerializeField] private IntRef maxBackwardBent;
        [SerializeField] private bool shareMax;
        [SerializeField] private IntRef sharedMax;

        public override void Start()
        {
            int forwardsBent = 0;
            int backwardsBent = 0;

            foreach (var card in cards.value)
            {
                if (card.isBentForwards)
                {
                    // The bitwise test checks whether the card value carries the Face flag.
                    if (undoIncorrectBends && (card.value & CardValue.Face) != 0)
                    {
                        card.Unbend();
                        // continue skips every later check for this card, so a card unbent here
                        // adds to neither count.
                        continue;
                    }

                    forwardsBent += 1;
                    // The count is raised before the test, so with maxForwardBent 2 the third
                    // forward-bent card and every later one is unbent.
                    if (!shareMax && maxForwardBent >= 0 && forwardsBent > maxForwardBent)
                    {
                        card.Unbend();
                    }
                }

                if (card.isBentBackwards)
                {
                    if (undoIncorrectBends && (card.value & CardValue.Face) == 0)
                    {
                        card.Unbend();
                        continue;
                    }

                    backwardsBent += 1;
                    if (!shareMax && maxBackwardBent >= 0 && backwardsBent > maxBackwardBent)
                    {
                        card.Unbend();
                    }
                }

                // The check uses the running total, including cards already unbent. With sharedMax
                // 1, a forward-bent card followed by a backward-bent one unbends the second, since
                // the total is then 2.
                if (shareMax && sharedMax >= 0 && (forwardsBent + backwardsBent) > sharedMax)
                {
                    card.Unbend();
                }
            }

            Stop();
        }
    }
}
