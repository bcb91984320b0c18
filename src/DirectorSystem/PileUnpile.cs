/*
 * Runs the pile-unpile act in the active mini scene on the given cards, after setting its preview,
 * practise and limbo flags. It finishes at once when continueImmediately is set, or otherwise when
 * finishedTechnique is raised.
 */
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Pile Unpile")]
    class PileUnpile : Direction, IGameEventListener
    {
        [SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private bool preview;
        [SerializeField] private bool practise;
        [SerializeField] private bool limboVersion;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            PileUnpileAct act = MiniSceneManager.ActiveMiniScene.GetComponent<PileUnpileAct>();
            if (!continueImmediately)
            {
                // Registered before Run so a finish raised during Run is received.
                finishedTechnique.RegisterListener(this);
            }
            // Flags are set before Run so the act starts with them.
            act.PreviewMode = preview;
            act.Practise = practise;
            act.LimboVersion = limboVersion;
            act.Run(cards);
            if (continueImmediately)
            {
                Stop();
            }
        }

        public override void Stop()
        {
            if (!continueImmediately)
            {
                // Unregisters only when Start registered.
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
