/*
 * Runs the hidden-palming act in the active mini scene on the given cards, palmed-cards holder,
 * table data and stack constraints. The mode flags decide which parts of the act run before Run is
 * called. Unless continueImmediately is set, the direction waits for finishedTechnique before it
 * stops and unregisters.
 */
using System;
using Fentafen;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Palm Hidden")]
    class PalmHidden : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private CardsVar cards;
        [SerializeField] private CardsVar palmedCards;
        [SerializeField] private TableDataVar tableData;
        [SerializeField] private PalmHiddenMode mode;
        [SerializeField] private StackConstraintsRef constraint;
        [SerializeField] private bool continueImmediately;

        public override void Start()
        {
            PalmingHiddenAct act = MiniSceneManager.ActiveMiniScene.GetComponent<PalmingHiddenAct>();
            if (!continueImmediately)
            {
                // Registered before Run so a finish raised during Run is still received.
                finishedTechnique.RegisterListener(this);
            }

            // Example: mode Cut alone skips the first part and flows straight into part two. Palm
            // alone runs the first part without that flow. With no flag set, the first part is
            // skipped and there is no flow.
            act.SkipFirstPart = (mode & PalmHiddenMode.Palm) == 0;
            act.FluentTechniqueToPartTwo = (mode & PalmHiddenMode.Cut) != 0;

            act.Run(cards, palmedCards, tableData, constraint);
            if (continueImmediately)
            {
                Stop();
            }
        }

        public override void Stop()
        {
            if (!continueImmediately)
            {
                finishedTechnique.UnregisterListener(this);
            }
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }

        /// <summary>
        /// Bit flags that can be combined; PalmCut turns on both behaviours.
        /// </summary>
        [Flags]
        private enum PalmHiddenMode
        {
            Palm = 1 << 0,
            Cut = 1 << 1,
            PalmCut = Palm | Cut
        }
    }
}
