/*
 * Runs the value-choosing technique on the active mini-scene, with flags for skipping the
 * explanation and recapping the ordering. It finishes at once or on finishedTechnique.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Techniques/Choosing Value")]
	class ChoosingValue : Direction, IGameEventListener
	{
		[SerializeField] private GameEvent finishedTechnique;
		
		[SerializeField] private bool skipExplanation;
		[SerializeField] private bool recapOrdering;
		
		[SerializeField] private bool continueImmediately = false;

		public override void Start()
		{
			ChooseValueAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<ChooseValueAct>();
			// Registered ahead of Run so an early completion is still caught, and removed by Stop
			// under the same flag.
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			technique.Run(skipExplanation, recapOrdering);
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
