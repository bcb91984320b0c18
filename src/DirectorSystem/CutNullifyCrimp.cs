/*
 * Runs the crimp variant of the cut-nullify mini-scene act on a card variable and waits for the
 * finished-technique event before completing. If continueImmediately is set, it completes as soon
 * as the act starts and the listener is never registered.
 */
using UnityEngine;


namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Cut Nullify Crimp", null)]
    class CutNullifyCrimp : Direction, IGameEventListener {
    
        [SerializeField]
        GameEvent finishedTechnique = default;
        [SerializeField]
        CardsVar  cards             = default;
        [SerializeField]
        bool      previewSecondMode = default;
        [SerializeField]
        bool      continueImmediately = false;
    
        public override void Start() {
        
            CutNullifyCrimpAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<CutNullifyCrimpAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            // Set before Run so the act already has the preview mode when it begins.
            mini.PreviewSecondSection = previewSecondMode;
            mini.Run(cards);
        
            if(continueImmediately) Stop();
        }

        public override void Stop() {
            if(!continueImmediately) finishedTechnique.UnregisterListener(this, false);
            base.Stop();
        }
    
        public void OnEventRaised(GameEvent raisedEvent) {
            Stop();
        }
    }
}
