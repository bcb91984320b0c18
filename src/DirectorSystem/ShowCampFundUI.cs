/*
 * Opens the CampFundUI found on the campFundUI object with either the preset or the custom
 * TransactionUI data and the configured limits, then waits. It registers on moneyChangeComplete
 * before showing the UI and calls Stop when that event fires, unregistering there; there is no
 * option to finish early.
 */
namespace DirectorSystem
{
    using UnityEngine;

    [CreateDirectionMenu("Show Camp Fund UI")]
    class ShowCampFundUI : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameObjectVar campFundUI;
        [HideInInspector][SerializeField] private SyncEvent moneyChangeComplete;
        
        [SerializeField] private IntRef amount;
        [SerializeField] private BoolRef adjustable;
        [SerializeField] private IntRef minimum;
        [Tooltip("Negative maximum means amount available (or no maximum if player can spend money they don't have)")]
        [SerializeField] private IntRef maximum;
        [SerializeField] private BoolRef allowNegativeMoney;
        [SerializeField] private BoolRef skipApplication; //if true, the change in money will NOT be applied to the camp fund
        [SerializeField] private bool useCustom;
        [SerializeField] private TransactionUI.Data customData;

        public override void Start()
        {
            // Registered before Show so a moneyChangeComplete raised while the UI opens still
            // stops this direction.
            moneyChangeComplete.RegisterListener(this);

            var money = campFundUI.value.GetComponent<CampFundUI>();
            // useCustom picks customData; otherwise the shared CampFundUI.Preset is used.
            TransactionUI.Data data = useCustom ? customData : CampFundUI.Preset;
            money.Show(data, amount, adjustable, minimum, maximum, allowNegativeMoney, !skipApplication); // skipApplication is a negative of the UI parameter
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
