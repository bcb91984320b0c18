/*
 * Moves every card whose id has already been seen into takeInto, so that one card for each id
 * stays in cards.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Take Duplicates")]
    class TakeDuplicateCards : Direction
    {
        [SerializeField] CardsVar cards;
        [SerializeField] CardsVar takeInto;

        public override void Start()
        {
            // The shared static set is cleared first, so ids seen in an earlier use do not count
            // here.
            Cards.duplicateChecker.Clear();
            // The loop walks from the end, so Take at i only shifts cards already visited. The
            // copy kept is the last one for each id: ids 5,7,5 keep the 5 at index 2 and move the
            // one at index 0.
            for (int i = cards.value.Count - 1; i >= 0; --i)
            {
                var card = cards.value[i];
                if (Cards.duplicateChecker.Contains(card.id))
                {
                    takeInto.value.Add(cards.value.Take(i));
                }
                else
                {
                    Cards.duplicateChecker.Add(card.id);
                }
            }

            Stop();
        }
    }
}
