/*
 * Sets preview mode on the HaymowShuffleAct of the active mini scene and runs it on the cards and
 * constraints, also passing continueImmediately to the act. With that flag set, it finishes right
 * after Run. Otherwise it waits for finishedTechnique and finishes when that event is raised. Stop
 * unregisters only when Start registered.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Haymow Shuffle")]
    class HaymowShuffle : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private StackConstraintsRef constraintsRef;
        [SerializeField] private bool previewMode;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<HaymowShuffleAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.PreviewMode = previewMode;

            act.Run(cards, constraintsRef, continueImmediately);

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
