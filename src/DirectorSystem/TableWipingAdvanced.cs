/*
 * Runs the advanced table-wiping act on the active mini scene's TableWipeAct, passing the winning
 * suits, the winning card value and the preview flag. With continueImmediately off, the direction
 * waits for finishedTableWiping and stops when it is raised. With it on, the direction stops as
 * soon as the act has been started.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Table Wiping Advanced")]
    class TableWipingAdvanced : Direction, IGameEventListener
    {
        [UnityEngine.SerializeField] private GameEvent finishedTableWiping;

        [UnityEngine.Space]
        [UnityEngine.SerializeField] private SuitRef winningSuits;
        [UnityEngine.SerializeField] private CardValueRef winningCardValue;
        [UnityEngine.SerializeField] private bool preview;
        [UnityEngine.SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var tableWipeAct = MiniSceneManager.ActiveMiniScene.GetComponent<TableWipeAct>();

            // Registering before RunAdvanced means a finished event raised inside that call still
            // reaches OnEventRaised.
            if (!continueImmediately) finishedTableWiping.RegisterListener(this);
            tableWipeAct.Preview = preview;
            tableWipeAct.RunAdvanced(winningSuits, winningCardValue);
            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            // This matches Start: the listener is removed only when continueImmediately is off,
            // because that is the only case where it was added.
            if (!continueImmediately) finishedTableWiping.UnregisterListener(this);
            base.Stop();
        }

        #region Interface Implementations

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }

        #endregion

    }
}
