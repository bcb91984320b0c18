/*
 * Starts the Inverse3CMAct of the active mini scene with four settings: whether to cheat, the
 * round number, whether a loss is guaranteed and whether to demonstrate the secret. When
 * continueImmediately is off, the direction subscribes to finishedTechnique before the call and
 * ends only when that event fires. When it is on, the direction ends right after the call.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Techniques/Inverse Three Card Monte")]
    internal class InverseThreeCardMonte : Direction, IGameEventListener {
        [SerializeField] GameEvent finishedTechnique;
        
        [Space]
        [SerializeField] BoolRef performCheat;
        [SerializeField] IntRef round;
        [SerializeField] BoolRef guaranteeLoss;
        [SerializeField] BoolRef demonstrateSecret;
        [SerializeField]
        bool continueImmediately;

        public override void Start() {
            if(!continueImmediately)
                finishedTechnique.RegisterListener(this);
            MiniSceneManager.ActiveMiniScene.GetComponent<Inverse3CMAct>()
                .Run(
                    performCheat,
                    round,
                    guaranteeLoss,
                    demonstrateSecret
                );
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
