/*
 * Makes an actor stand up and, unless continueImmediately is set, waits on the actor variable
 * until the actor is Idle before stopping.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Stand Up")]
	class ActorStandUp : Direction, IGameEventListener
	{
		[SerializeField] ActorVar actor;
		[SerializeField] bool continueImmediately;
		
		public override void Start()
		{
			// Registered before StandUp, so a state report raised during that call is not missed.
			if(!continueImmediately) actor.RegisterListener(this);
			actor.value.StandUp();
			if(continueImmediately) Stop();
		}

		public override void Stop()
		{
			if(!continueImmediately) actor.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if(actor.value.State != ActorStateLibrary.Idle) return;
			Stop();
		}
	}
}
