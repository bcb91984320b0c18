/*
 * Marks deck cards that pass a constraint, in deck order. Each card is written into rigCard before
 * constraint is read, so the constraint is judged against that card.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Cards/Mark Cards")]
    internal class MarkCards : Direction {
        [SerializeField] CardsVar deck;
        [SerializeField] IntRef countToRig;
        [Tooltip("Should be passed to 'constraint' as the card being tested to be stacked.")]
        [SerializeField] CardVar rigCard;
        [SerializeField] BoolRef constraint;
        
        public override void Start() {
            int numberRigged = 0;
            foreach (Card card in deck.value) {
                rigCard.value = card;
                if (constraint) {
                    numberRigged++;
                    rigCard.value.Mark();
                    // The count is checked only after a mark is made. So countToRig 2 stops after
                    // the second passing card, and zero or less still marks the first passing
                    // card.
                    if (numberRigged >= countToRig)
                        break;
                }
            }
            Stop();
        }
    }
}
