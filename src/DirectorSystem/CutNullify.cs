/*
 * Runs the CutNullify mini-scene act, passing whether it should be non-interactable, and finishes
 * when the finished-technique event is raised. With continueImmediately set, it neither registers
 * nor unregisters the listener and completes straight after starting the act, so Start and Stop
 * stay paired on the same flag.
 */
using UnityEngine;

namespace DirectorSystem {
    
    [CreateDirectionMenu("Techniques/Cut Nullify")]
    class CutNullify : Direction, IGameEventListener {

        [HideInInspector, SerializeField]
        GameEvent finishedTechnique       = default;
        [SerializeField]
        bool      nonInteractable         = default;
        [SerializeField]
        bool      continueImmediately     = default;
    
        public override void Start() {
        
            CutNullifyAct mini = MiniSceneManager.ActiveMiniScene.GetComponent<CutNullifyAct>();
        
            if(!continueImmediately) finishedTechnique.RegisterListener(this);
            mini.Run(nonInteractable);
            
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
