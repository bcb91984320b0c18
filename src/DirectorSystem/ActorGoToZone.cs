/*
 * Sends an actor walking or running to a zone, with an optional facing on arrival. With
 * continueOnArrival off, the direction finishes right after issuing the move. With it on, Start
 * registers on the actor variable, OnEventRaised stops once the actor reports Idle, and Stop
 * unregisters.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Go to Zone")]
	class ActorGoToZone : Direction, IGameEventListener
	{
		[SerializeField] bool continueOnArrival = false;

		[SerializeField] ActorVar actor;
		[SerializeField] ZoneVar zone;
		[Tooltip("Instead of going to 'Zone', go to the ZoneAct component attached to 'Actor'.")]
		[SerializeField] bool useActorsZoneInstead = false;
		[Tooltip("Make sure to set 'Use Actors Zone Instead' if you want to use this field.")]
		[SerializeField] ActorVar actorZone;
		[SerializeField] BoolRef run;

		[SerializeField] bool faceOnArrival = false;
		[SerializeField] BoolRef faceRight;


		public override void Start()
		{
			if(continueOnArrival) actor.RegisterListener(this);
			// With useActorsZoneInstead set, the target is the Zone component on the actorZone
			// actor's object, and the zone field is ignored.
			var gotoZone = useActorsZoneInstead? actorZone.value.GetComponent<Zone>() : zone.value;
			var face = faceOnArrival? faceRight.value : (bool?)null;
			if(!run) actor.value.WalkTo(gotoZone, face);
			else actor.value.RunTo(gotoZone, face);
			if(!continueOnArrival) Stop();
		}

		public override void Stop()
		{
			if(continueOnArrival) actor.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if (actor == null) { Debug.LogWarning("Actor is null", this); return; }
			if (actor.value == null) { Debug.LogWarning($"Actor value is null: actor={actor.name}", this); return; }
			if (actor.value.State != ActorStateLibrary.Idle) return;
			if(continueOnArrival) Stop();
		}
	}
}
