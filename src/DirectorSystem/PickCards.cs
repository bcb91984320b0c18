/*
 * Runs the pick-cards act in the active mini scene with the two epilogue flags set first. It
 * either finishes at once or waits for finishedTechnique, depending on continueImmediately.
 */
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Pick Cards")]
    class PickCards : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private bool epilogueDrop;
        [SerializeField] private bool epiloguePickup;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            PickCardsAct act = MiniSceneManager.ActiveMiniScene.GetComponent<PickCardsAct>();
            if (!continueImmediately)
            {
                // Registered before Run, so a finish raised during Run still arrives.
                finishedTechnique.RegisterListener(this);
            }
            act.EpilogueDrop = epilogueDrop;
            act.EpiloguePickup = epiloguePickup;
            act.Run();
            if (continueImmediately)
            {
                Stop();
            }
        }

        public override void Stop()
        {
            if (!continueImmediately)
            {
                // Matches Start, which registers only when not continuing immediately.
                finishedTechnique.UnregisterListener(this);
            }
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
