/*
 * Sets the endless, auto-play, cour and clumsy-cutscene flags on the DuelAct of the active mini
 * scene and then runs it. With continueImmediately set, it finishes right after Run. Otherwise it
 * waits for finishedTechnique and finishes when that event is raised. Start and Stop both check
 * the same flag, so Stop unregisters only when Start registered.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Techniques/Duel")]
    class Duel : Direction, IGameEventListener
    {
        [HideInInspector][SerializeField] private GameEvent finishedTechnique;
        [SerializeField] private bool endless;
        [SerializeField] private bool autoPlay;
        [SerializeField] private bool courDuel;
        [SerializeField] private bool clumsyCutscene;
        [SerializeField] private bool continueImmediately = false;

        public override void Start()
        {
            var act = MiniSceneManager.ActiveMiniScene.GetComponent<DuelAct>();

            if (!continueImmediately) finishedTechnique.RegisterListener(this);

            act.EndlessDuel = endless;
            act.AutoPlay = autoPlay;
            act.CourDuel = courDuel;
            act.ClumsyCutscene = clumsyCutscene;
            
            act.Run();

            if (continueImmediately) Stop();
        }

        public override void Stop()
        {
            if (!continueImmediately) finishedTechnique.UnregisterListener(this);

            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            Stop();
        }
    }
}
