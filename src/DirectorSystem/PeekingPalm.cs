/*
 * Sets up the peeking act in the active mini scene from the inspector flags, then runs it on the
 * deck. The cut index is passed only when enabled. Unless continueImmediately is set, the
 * direction finishes when finishedTechnique is raised.
 */
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Peeking Palm")]
    class PeekingPalm : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar deck;
        [Space]
        [SerializeField] private IntRef indexToCutFor;
        [SerializeField] private bool useIndexToCutFor;
        [Space]
        [SerializeField] private bool allowPalming;
        [SerializeField] private bool forceStealCard;
        [SerializeField] private bool peekAfterSteal;
        [SerializeField] private bool previewMode;
        [SerializeField] private bool tutorialMode;
        [SerializeField] private bool haymowExplanationMode;
        [SerializeField] private bool displayIncorrectLabel;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            PeekingBubbleAct act = MiniSceneManager.ActiveMiniScene.GetComponent<PeekingBubbleAct>();
            if (!continueImmediately)
            {
                finishedTechnique.RegisterListener(this);
            }
            // All flags are copied onto the act before Run, so they are in place when it starts.
            act.AllowPalmPeeking = allowPalming;
            act.ForceStealCard = forceStealCard;
            act.PeekAfterSteal = peekAfterSteal;
            act.PreviewMode = previewMode;
            act.TutorialMode = tutorialMode;
            act.HaymowExplanationMode = haymowExplanationMode;
            act.DisplayIncorrectLabel = displayIncorrectLabel;
            if (useIndexToCutFor)
            {
                act.Run(deck, indexToCutFor);
            }
            else
            {
                // -1 is passed in place of an index when useIndexToCutFor is off.
                act.Run(deck, -1);
            }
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
