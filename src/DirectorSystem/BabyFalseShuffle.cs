/*
 * Runs the baby false shuffle technique on a deck through its component on the active mini-scene.
 * It then finishes either at once or when finishedTechnique is raised.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DirectorSystem
{
	[CreateDirectionMenu("Techniques/Baby False Shuffle")]
	class BabyFalseShuffle : Direction, IGameEventListener
	{
		[SerializeField] private GameEvent finishedTechnique;
		[SerializeField] private CardsVar deck;
		[SerializeField] private bool continueImmediately = false;

		public override void Start()
		{
			BabyFalseShuffleAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<BabyFalseShuffleAct>();
			// Registered before Run, so a completion raised during Run is not missed. Stop
			// unregisters under the same flag.
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			technique.Run(deck);
			if(continueImmediately) Stop();
		}

		public override void Stop()
		{
			if(!continueImmediately) finishedTechnique.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			Stop();
		}
	}
}
