/*
 * Shows the BettingUI found on the transactionUI object with preset or custom TransactionUI data,
 * the amount limits and the money options. It registers on moneyChangeComplete before opening the
 * UI and finishes only when that event fires, unregistering in Stop.
 */
namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Show Transaction UI")]
    class ShowTransactionUI : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameObjectVar transactionUI;
        [HideInInspector][SerializeField] private SyncEvent moneyChangeComplete;
        
        [SerializeField] private IntRef amount;
        [SerializeField] private BoolRef adjustable;
        [SerializeField] private IntRef minimum;
        [Tooltip("Negative maximum means amount available (or no maximum if player can spend money they don't have)")]
        [SerializeField] private IntRef maximum;
        [SerializeField] private BoolRef allowNegativeMoney;
        [SerializeField] private BoolRef skipApplication; //if true, the change in money will NOT be applied to the camp fund
        /// <summary>
        /// allowCancellation and showDoubleDown are passed to BettingUI.Show after the application
        /// flag; the camp-fund direction has neither.
        /// </summary>
        [SerializeField] private BoolRef allowCancellation;
        [SerializeField] private BoolRef showDoubleDown;
        [SerializeField] private bool useCustom;
        [SerializeField] private TransactionUI.Data customData;

        public override void Start()
        {
            // Registering first means a completion raised during Show still stops this direction.
            moneyChangeComplete.RegisterListener(this);

            var transaction = transactionUI.value.GetComponent<BettingUI>();
            TransactionUI.Data data = useCustom ? customData : BettingUI.Preset;
            transaction.Show(data, amount, adjustable, minimum, maximum, allowNegativeMoney, !skipApplication, allowCancellation, showDoubleDown); // skipApplication is a negative of the UI parameter
        }

        public override void Stop()
        {
            moneyChangeComplete.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
