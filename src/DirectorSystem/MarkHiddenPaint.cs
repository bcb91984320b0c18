/*
 * Sets a series of flags on the MarkHiddenPaintAct of the active mini scene, then runs it on the
 * deck with brush mode, the allowed mistake count and observe mode. Every property is set before
 * Run, so the routine starts with all of them in place. The direction either ends right after Run
 * or waits for finishedTechnique, with Stop unregistering only in the waiting case.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Mark Hidden Paint")]
    internal class MarkHiddenPaint : Direction, IGameEventListener {
        [SerializeField]
        GameEvent finishedTechnique;
        [SerializeField]
        CardsVar deck;
        [SerializeField]
        bool brushMode = true;
        [SerializeField]
        bool brushPreview;
        [SerializeField]
        bool brushPaintingPreview;
        [SerializeField]
        bool painterExplanation;
        [SerializeField]
        bool painterFreeModeExplanation;
        [SerializeField]
        bool staticMode;
        [SerializeField]
        bool limitedMode;
        [SerializeField]
        bool copyExistingMode;
        [SerializeField]
        bool displayMarkUI = true;
        /// <summary>
        /// Passed to Run unchanged and defaults to 3.
        /// </summary>
        [SerializeField]
        int mistakesAllowed = 3;
        [SerializeField]
        bool observeMode;
        [SerializeField]
        bool requireComteSystem;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            MarkHiddenPaintAct markHiddenPaintAct = MiniSceneManager.ActiveMiniScene.GetComponent<MarkHiddenPaintAct>();
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            // The brushPreview field feeds BrushModeReminder, not a property with a matching name.
            markHiddenPaintAct.BrushModeReminder = brushPreview;
            markHiddenPaintAct.BrushPaintingPreview = brushPaintingPreview;
            markHiddenPaintAct.PainterExplanation = painterExplanation;
            markHiddenPaintAct.PainterFreeModeExplanation = painterFreeModeExplanation;

            markHiddenPaintAct.StaticMode = staticMode;
            // copyExistingMode and limitedMode map onto CopyExistingMarkMode and
            // LimitedMarkingMode, and requireComteSystem below sets RequireMarkingToComteSystem.
            markHiddenPaintAct.CopyExistingMarkMode = copyExistingMode;
            markHiddenPaintAct.LimitedMarkingMode = limitedMode;
            markHiddenPaintAct.DisplayMarkUI = displayMarkUI;

            markHiddenPaintAct.RequireMarkingToComteSystem = requireComteSystem;
            
            markHiddenPaintAct.Run(deck, brushMode, mistakesAllowed, observeMode);
            if (continueImmediately)
                Stop();
        }

        public override void Stop() {
            if(!continueImmediately)
                finishedTechnique.UnregisterListener(this);
            base.Stop();
        }

        public void OnEventRaised (GameEvent raisedEvent) {
            Stop();
        }
    }
}
