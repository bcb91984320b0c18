/*
 * Sets the tutorial and preview flags on the FalseCutAct of the active mini scene and runs it on
 * the deck with the required cut type. With continueImmediately set, it finishes right after Run.
 * Otherwise it registers for finishedTechnique before Run and finishes when that event is raised,
 * and Stop unregisters only in that case.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/False Cut")]
    class FalseCut : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar deck;
        [SerializeField] private FalseCutTypeRef requiredCut;
        [SerializeField] private bool tutorial;
        [SerializeField] private bool preview;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<FalseCutAct>();

            act.Tutorial = tutorial;
            act.Preview = preview;

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.Run(deck, requiredCut);

            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            if (!continueImmediately) finishedTechnique.UnregisterListener(this);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
