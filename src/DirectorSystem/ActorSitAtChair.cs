/*
 * Makes an actor sit at a chair zone, walking or running there. Start ends at once if the actor is
 * already seated at that chair. Otherwise it issues SitAt and either stops right away or, with
 * continueWhenSeated, waits on the actor variable until the state is SittingIdle.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Sit at Chair")]
	class ActorSitAtChair : Direction, IGameEventListener
	{
		[SerializeField] bool continueWhenSeated = false;

		[SerializeField] ActorVar actor;
		[SerializeField] ZoneVar chair;
		[SerializeField] BoolRef run;

		public override void Start()
		{
			var seated = actor.value.Chair == chair.value && actor.value.State == ActorStateLibrary.SittingIdle;
			var sitting = actor.value.Chair == chair.value && actor.value.State == ActorStateLibrary.SittingDown;
			if(seated)
			{
				Stop();
				return;
			}
			if(continueWhenSeated) actor.RegisterListener(this);
			if (!(chair.value is ZoneChair)) Debug.LogError($"Direction {this.name} of type ActorSitAtChair failing because target zone is not a chair!");
			// Skipped when the actor is already sitting down at this same chair, so the sitting
			// motion is not restarted.
			if(!sitting) actor.value.SitAt(chair.value as ZoneChair, run? ActorStateLibrary.Running: ActorStateLibrary.Walking);
			if(!continueWhenSeated) Stop();
		}

		public override void Stop()
		{
			if(continueWhenSeated) actor.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if(actor.value.State != ActorStateLibrary.SittingIdle) return;
			Stop();
		}
	}
}
