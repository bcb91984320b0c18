/*
 * Fills the target card list through PrologueCards, optionally adds an Ace of Spades, and
 * finishes. A missing variable or value is skipped by the null-conditional calls.
 */
using static Cards;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Prologue Cards")]
    class PrologueCards : Direction
    {
        [SerializeField] private CardsVar target;
        [SerializeField] private bool plusAceOfSpades;

        public override void Start()
        {
            target.Ref()?.value?.PrologueCards();
            if (plusAceOfSpades)
            {
                // Added after PrologueCards runs, so the ace comes after those cards.
                target.Ref()?.value?.Add(new Card(CardValue.Ace, Suit.Spades));
            }
            Stop();
        }
    }
}
