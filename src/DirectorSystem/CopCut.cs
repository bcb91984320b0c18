/*
 * A technique step that runs the CopCut mini-scene act on the given cards and waits for the
 * finished-technique event before completing. When continueImmediately is set, it skips the
 * listener and completes right after launching the act, so Stop must check the same flag and only
 * unregister when Start registered.
 */
using UnityEngine;



namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Cop Cut")]
    class CopCut : Direction, IGameEventListener {

        [HideInInspector, SerializeField]
        GameEvent finishedTechnique = default;
        [SerializeField]
        CardsVar  cards       = default;
        [SerializeField]
        CardsVar  takenCard   = default;
        [SerializeField]
        bool      continueImmediately = false;
    
        public override void Start() {
        
            CopCutAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<CopCutAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            mini.Run(cards, takenCard);
        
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
