/*
 * Runs the bend tutorial on the active mini-scene in its high or low variant, and finishes
 * immediately or when finishedTechnique is raised.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Techniques/Bend Tutorial")]
	class BendTutorial : Direction, IGameEventListener
	{
		[SerializeField] private GameEvent finishedTechnique;
		
		[SerializeField] private bool high;

		[SerializeField] private bool continueImmediately = false;

		public override void Start()
		{
			BendTutorialAct technique = MiniSceneManager.ActiveMiniScene.GetComponent<BendTutorialAct>();
			// The listener is added only when waiting, and Stop removes it under the same flag.
			if(!continueImmediately) finishedTechnique.RegisterListener(this);
			technique.Run(high);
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
