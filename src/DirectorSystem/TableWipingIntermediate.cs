/*
 * Runs the intermediate table-wiping act on the active mini scene's TableWipeAct, passing the
 * winning suits, the suit count and the preview flag. When continueImmediately is off, the
 * direction listens for finishedTableWiping and stops on it. When it is on, the direction stops
 * right after the act begins.
 */
namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Table Wiping Intermediate")]
    class TableWipingIntermediate : Direction
        , IGameEventListener
    {
        [UnityEngine.SerializeField] private GameEvent finishedTableWiping;

        [UnityEngine.Space]
        [UnityEngine.SerializeField] private SuitRef winningSuits;
        [UnityEngine.SerializeField] private IntRef suitCount;
        [UnityEngine.SerializeField] private bool preview;
        [UnityEngine.SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var tableWipeAct = MiniSceneManager.ActiveMiniScene.GetComponent<TableWipeAct>();

            // Registering before RunIntermediate lets a finished event raised during that call
            // still stop the direction.
            if (!continueImmediately) finishedTableWiping.RegisterListener(this);
            tableWipeAct.Preview = preview;
            tableWipeAct.RunIntermediate(winningSuits, suitCount);
            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            // Unregistration mirrors Start: it happens only when continueImmediately is off, which
            // is the only case where Start registered.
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
