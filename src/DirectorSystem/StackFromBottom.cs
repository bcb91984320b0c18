/*
 * Scans a card list from index 0 and moves up to countToStack cards that satisfy condition with a
 * Take followed by an Add, optionally adding the Tracked flag to the card at [0, true] after each
 * move.
 */
namespace DirectorSystem
{
    using System.Collections.Generic;
    using UnityEngine;
    using static CardState;

    [CreateDirectionMenu("Cards/Stack From Bottom")]
    class StackFromBottom : Direction
    {
        [SerializeField] private CardsVar cards;
        [SerializeField] private IntRef countToStack;
        [SerializeField] private CardVar parameterCard;
        [SerializeField] private BoolRef condition;
        [SerializeField] private bool track;

        public override void Start()
        {
            // found counts moved cards; the bound Count minus found keeps the scan off the last
            // found positions, and the loop ends once countToStack cards have moved or the scan
            // reaches that bound.
            for (int found = 0, i = 0; i < cards.value.Count - found && found < countToStack; ++i)
            {
                // parameterCard is written before condition is read, so a condition that looks at
                // parameterCard sees the card at index i.
                parameterCard.value = cards.value[i];
                if (condition)
                {
                    cards.value.Add(cards.value.Take(i));
                    if (track)
                    {
                        // Bitwise OR adds Tracked while leaving the card's other state flags set.
                        cards.value[0, true].SetState(cards.value[0, true].cardState | Tracked);
                    }
                    ++found;
                    // Cancels the loop's ++i so index i is tested again, now holding the card that
                    // followed the one taken out.
                    --i;
                }
            }
            Stop();
        }
    }
}
