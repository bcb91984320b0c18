/*
 * Sets the given state on cards that pass a constraint, walking the deck from its first index and
 * stopping after countToRig matches.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Cards/Set Cards State")]
    class SetCardsState : Direction
    {
        [SerializeField] CardsVar deck;
        [SerializeField] IntRef countToRig;

        [Tooltip("Should be passed to 'constraint' as the card being tested to be modified.")]
        [SerializeField] CardVar rigCard;
        [SerializeField] BoolRef constraint;

        [SerializeField] CardState state;

        public override void Start()
        {
            var modifiedCount = 0;            

            foreach(var card in deck.value)
            {
                // The constraint reads the card through rigCard, so rigCard must be assigned
                // before constraint.value is read.
                rigCard.value = card;
                
                if (constraint.value)
                {
                    modifiedCount++;
                    rigCard.value.SetState(state);

                    // The count is raised before this check, so a countToRig of zero still changes
                    // the first match.
                    if (modifiedCount >= countToRig) break;
                }
            }

            Stop();
        }
    }
}
