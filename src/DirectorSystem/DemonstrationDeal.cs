/*
 * Runs the demonstration-deal mini-scene act with a deck, a number of hands and cards per hand,
 * and waits for the finished-technique event before completing. With continueImmediately set, it
 * neither registers nor unregisters the listener and completes as soon as the act is launched.
 */
using UnityEngine;


namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Demonstration Deal", null)]
    class DemonstrationDeal : Direction, IGameEventListener {
    
        [SerializeField]
        GameEvent finishedTechnique = default;
        [SerializeField]
        CardsVar  deck              = default;
        [SerializeField]
        IntRef    handsToDeal       = default;
        [SerializeField]
        IntRef    cardsToDeal       = default;
        [SerializeField]
        bool      continueImmediately = false;
    
        public override void Start() {
        
            // Requires the active mini-scene to carry a DemonstrationDealAct component.
            DemonstrationDealAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<DemonstrationDealAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            mini.Run(deck, handsToDeal, cardsToDeal);
        
            if(continueImmediately)Stop();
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
