/*
 * Cuts the deck at the first bent card, scanning from index 0. A forward bend uses CutAbove and a
 * backward bend uses Cut; if no card is bent, the deck is left unchanged.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Cut At Bent Card")]
    class CutAtBentCard : Direction {

        [SerializeField]
        CardsVar cards = default;
        
        public override void Start() {
            
            for(int i=0; i<cards.value.Count; i++) {    
                if (cards.value[i].isBentForwards) {
                    cards.value.CutAbove(i);
                    break;
                }
                if(cards.value[i].isBentBackwards) {
                    cards.value.Cut(i);
                    break;
                }
            }
            Stop();
        }
    }
}
