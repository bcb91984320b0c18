/*
 * Runs the basic table-wiping act on the TableWipeAct component of the active mini scene, passing
 * the winning suits and the preview flag. Unless continueImmediately is set, the direction listens
 * for the finished event and stops when it is raised; otherwise it stops right after starting the
 * act.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Table Wiping Basic")]
    class TableWiping : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTableWiping;

        [Space]
        [SerializeField] private SuitRef winningSuits;
        [SerializeField] private bool preview;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            var tableWipeAct = MiniSceneManager.ActiveMiniScene.GetComponent<TableWipeAct>();

            // The listener is registered before RunBasic, so a finished event raised during that
            // call is still heard.
            if (!continueImmediately) finishedTableWiping.RegisterListener(this);
            tableWipeAct.Preview = preview;
            tableWipeAct.RunBasic(winningSuits);
            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            // Unregisters only in the mode where Start registered. The flag is read again here, so
            // it must not change while the direction runs.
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
