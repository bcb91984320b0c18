/*
 * Resets the opponent's money to the buy-in and the minimum bet to its starting value, then ends
 * at once.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
    [CreateDirectionMenu("Initialise Pot")]
    internal class InitialisePot : Direction {
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old name opponentTableMoney load into
        /// opponentMoney.
        /// </summary>
        [FormerlySerializedAs("opponentTableMoney")] 
        [SerializeField] IntVar opponentMoney;
        [SerializeField] IntVar minimumBet;
        [Tooltip("Should divide evenly by 2 raised to power (maxRounds - 1)")]
        [SerializeField] IntRef buyIn;
        [SerializeField] IntRef initialMinimumBet;

        public override void Start() {
            opponentMoney.value = buyIn;
            minimumBet.value = initialMinimumBet;
                
            Stop();
		}		
    }  
	
}
