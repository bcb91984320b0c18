/*
 * Runs the cutting-marked mini-scene act on a card reference and completes when the
 * finished-technique event fires, or right after launching when continueImmediately is set. Stop
 * only unregisters the listener in the mode where Start registered it.
 */
using UnityEngine;


namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Cutting Marked")]
    class CuttingMarked : Direction, IGameEventListener {
    
        [SerializeField]
        GameEvent finishedTechnique       = default;
        [SerializeField]
        CardsRef  cardsToCut              = default;
        [SerializeField]
        bool      continueImmediately     = false;
    
        public override void Start() {
        
            CuttingMarkedAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<CuttingMarkedAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            mini.Run(cardsToCut);
        
            if(continueImmediately)Stop();
        }

        public override void Stop() {
            if(!continueImmediately)finishedTechnique.UnregisterListener(this, false);
            base.Stop();
        }
    
        public void OnEventRaised(GameEvent raisedEvent) {
            Stop();
        }
    }
}
