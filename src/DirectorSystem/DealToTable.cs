/*
 * Deals a number of cards from a deck onto the table data through DealTo, then completes at once.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Cards/Deal To Table")]
    class DealToTable : Direction {

        [SerializeField]
        CardsRef deck            = default;
        [SerializeField]
        TableDataRef tableData   = default;
        [SerializeField]
        IntRef   cards           = default;
        
        public override void Start() {
            
            deck.value.DealTo(tableData, cards);
            
            Stop();
        }
    }
}
