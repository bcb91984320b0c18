/*
 * Gathers a deck, a spied hand, the player's hand and the remaining hands, and passes them to the
 * IndiscreetAct of the active mini scene after setting its slow mode. The hands come either from
 * table seats picked by index or from separately set references. It then waits for
 * finishedTechnique, registering and unregistering the listener in every case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Indiscreet")]
    internal class Indiscreet : Direction, IGameEventListener {
        [SerializeField, HideInInspector] GameEvent finishedTechnique;

        [Space]
        [SerializeField] CardsRef deck;
        [SerializeField] CardsRef spiedHand;
        [SerializeField] CardsRef playerHand;
        [SerializeField] List<CardsRef> otherHands;
        [SerializeField] bool useSlowMode;
        [SerializeField] bool useTableData;
        [SerializeField] TableDataRef table;
        [SerializeField] IntRef spiedIndex;
        [SerializeField] IntRef playerIndex;
        
        public override void Start() {
            IndiscreetAct indiscreetAct = MiniSceneManager.ActiveMiniScene
                .GetComponent<IndiscreetAct>();
            
            finishedTechnique.RegisterListener(this);

            indiscreetAct.SlowMode = useSlowMode;

            List<Cards> others = new List<Cards>();

            // With table data, every seat other than the spied seat and the player seat goes into
            // others, in seat order. For example, four seats with spiedIndex 1 and playerIndex 3
            // give seats 0 and 2.
            if (useTableData) {
                TableData.Seat[] seats = table.value.seats;
                
                for (int i = 0; i < seats.Length; i++) {
                    if (i == spiedIndex || i == playerIndex)
                        continue;
                    
                    others.Add(seats[i].hand);
                }
                
                indiscreetAct.Run(
                    deck.value,
                    seats[spiedIndex].hand.value,
                    others,
                    seats[playerIndex].hand.value
                );
            }
            else {
                // Without table data, others follows the order of otherHands, and spiedHand and
                // playerHand are used as set.
                foreach (var otherHandRef in otherHands) {
                    others.Add(otherHandRef.value);
                }
                
                indiscreetAct.Run(
                    deck.value,
                    spiedHand.value,
                    others,
                    playerHand.value
                );
            }
        }

        public override void Stop() {
            finishedTechnique.UnregisterListener(this);		 
            base.Stop();
        }

        public void OnEventRaised (GameEvent raisedEvent) {
            Stop();
        }
    }
}
