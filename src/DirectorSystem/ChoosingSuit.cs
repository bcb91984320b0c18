/*
 * Runs the suit-choosing technique on the active mini-scene, optionally skipping its explanation.
 * It finishes immediately or after finishedTechnique is raised.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Techniques/Choosing Suit")]
	class ChoosingSuit : Direction, IGameEventListener
	{
		[SerializeField] private GameEvent finishedTechnique;
		
		[SerializeField] private bool skipExplanation;
		
		[SerializeField] private bool continueImmediately = false;

		public override void Start()
		{
			ChooseSuitAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<ChooseSuitAct>();
			// Registering before Run keeps a completion raised during Run from being missed. Stop
			// unregisters only in this same case.
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			technique.Run(skipExplanation);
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
