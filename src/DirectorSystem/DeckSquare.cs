/*
 * Runs the deck-square mini-scene act and completes when the finished-technique event fires, or
 * immediately when continueImmediately is set. Start and Stop both read that flag, so the listener
 * is unregistered only if it was registered.
 */
using UnityEngine;



namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Deck Square")]
    class DeckSquare : Direction, IGameEventListener {

        [HideInInspector, SerializeField]
        GameEvent finishedTechnique       = default;
        [SerializeField]
        bool OnlyInjogExplanation         = default;
        [SerializeField]
        bool      continueImmediately     = false;
    
        public override void Start() {
        
            DeckSquareAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<DeckSquareAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            // Set before Run so the act has the mode when it starts.
            mini.OnlyInjog = OnlyInjogExplanation;
            mini.Run();
        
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
