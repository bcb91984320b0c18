/*
 * Runs the coin flip technique on the active mini-scene. It passes the heads choice, the round and
 * the variable that receives the round result. Tutorial and preview modes are set on the component
 * before Run, and the direction finishes at once or when finishedTechnique is raised.
 */
using UnityEngine;
using UnityEngine.Events;

namespace DirectorSystem
{
	[CreateDirectionMenu("Techniques/Coin Flip")]
	class CoinFlip : Direction, IGameEventListener
	{
		[SerializeField] private GameEvent finishedTechnique;
		[SerializeField] private BoolRef wantsHeads;
		[SerializeField] private IntRef round;
		[SerializeField] private BoolVar roundResult;
		[SerializeField] private bool tutorialMode;
		[SerializeField] private bool previewMode;

		[SerializeField] private bool continueImmediately = false;

		public override void Start()
		{
			CoinFlipAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<CoinFlipAct>();
			// Registered ahead of Run so an immediate completion still stops this direction.
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			technique.TutorialMode = tutorialMode;
			technique.PreviewMode = previewMode;
			technique.Run(wantsHeads, round, roundResult);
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
