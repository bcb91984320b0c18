/*
 * Runs one betting round through the betting UI, and the direction stays active until the UI's
 * result var fires. Start shows the UI and listens to both that result var and the bet amount var.
 * Each amount change refreshes a suspicion preview. A true result takes spent from the opponent's
 * money and records suspicion, and any result stops the round. Stop removes both listeners, clears
 * the preview and hides the UI.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Round Bet")]
    class RoundBet : Direction, IGameEventListener {
        [HideInInspector]
        [SerializeField] GameObjectVar transactionUI;

        [SerializeField] IntVar spent;

        [SerializeField] IntRef minimumBet;
        [SerializeField] IntVar opponentMoney;
        [SerializeField] BoolRef allowNegativeMoney;

        [SerializeField] IntRef maxBet;
        [SerializeField] BoolRef adjustable;
        [SerializeField] BoolRef allowCancellation;
        [SerializeField] BoolRef showDoubleDown;

        /// <summary>
        /// The result var returned by Show; OnEventRaised compares against it by reference, and
        /// Stop clears it.
        /// </summary>
        BoolVar m_transactionResult;

        // Suspicion
        [HideInInspector]
        [SerializeField] SuspicionSystem suspicionSystem;
        [HideInInspector]
        [SerializeField] FloatVar suspicionPreview;
        [HideInInspector]
        [SerializeField] IntVar transactionAmount;

        BettingUI m_ui;

        public override void Start()
        {
            transactionAmount.RegisterListener(this);
            suspicionPreview.value = 0;
            
            m_ui = transactionUI.value.GetComponent<BettingUI>();
            
            var opt = BettingUI.Preset;
			m_transactionResult = m_ui.Show(opt, (int)minimumBet, adjustable, minimumBet, maxBet,
				allowNegativeMoney, true, allowCancellation, showDoubleDown);
            m_transactionResult.RegisterListener(this);
        }

        public override void Stop() {
            transactionAmount.UnregisterListener(this);
            m_transactionResult.UnregisterListener(this);
            m_transactionResult = null;

            suspicionPreview.value = 0;
            m_ui.gameObject.SetActive(false);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // Any result, true or false, ends the round; only true applies the bet.
            if (raisedEvent == m_transactionResult)
            {               
                if (m_transactionResult.value)
                {
                    // opponentMoney is optional; without it, only suspicion is recorded.
                    if (opponentMoney != null) {
                        opponentMoney.value -= spent;
                    }
                    suspicionPreview.value = 0;
                    suspicionSystem.Bet(BetSuspiciousness, RatioToMinBet);
                }
                Stop();
            } else if (raisedEvent == transactionAmount) {
                UpdateSuspicionPreview();
            }
        }

        private void UpdateSuspicionPreview() {
            suspicionPreview.value = suspicionSystem.SuspicionIncreaseForBet(BetSuspiciousness, RatioToMinBet);
        }

        /// <summary>
        /// 0 at the minimum bet, rising to 1 at five times the minimum. With a minimum of 10, a bet
        /// of 30 gives 0.5, and InverseLerp clamps values outside that range.
        /// </summary>
        float BetSuspiciousness => Mathf.InverseLerp(minimumBet, 5 * minimumBet, transactionAmount);
        /// <summary>
        /// The bet as a multiple of the minimum, never below 1: 30 over 10 gives 3, and 5 over 10
        /// gives 1.
        /// </summary>
        float RatioToMinBet => Mathf.Max((int)transactionAmount / (float)(int)minimumBet, 1);
    }
}
