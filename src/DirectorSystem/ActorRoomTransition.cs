/*
 * Moves an actor through a door zone, either directly or by first walking to the door. It listens
 * on the actor variable for the whole run. With walkTo set, the first Idle report starts the room
 * transition; after that, a Hidden or Idle state ends the direction.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Room Transition")]
	class ActorRoomTransition : Direction, IGameEventListener
	{
		[SerializeField] ActorVar actor;
		[SerializeField] ZoneVar door;
		[SerializeField] bool immediate = false;
		[SerializeField] bool walkTo = false;

		bool walkingTo = false;

		public override void Start()
		{
			actor.RegisterListener(this);
			walkingTo = walkTo;
			if(walkTo) actor.value.WalkTo(door);
			else actor.value.RoomTransition(door.Ref()?.value as ZoneDoor, immediate);
		}

		public override void Stop()
		{
			actor.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if(walkingTo)
			{
				if(actor.value.State != ActorStateLibrary.Idle) return;
				walkingTo = false;
				// This transition after the walk leaves the immediate flag at its default, and
				// Validate forbids combining walkTo with immediate.
				actor.value.RoomTransition(door.value as ZoneDoor);
				return;
			}
			if(actor.value.State == ActorStateLibrary.Hidden || actor.value.State == ActorStateLibrary.Idle)
			{
				Stop();
			}
		}

		public override bool Validate()
		{
			if(!base.Validate()) return false;
			if(immediate && walkTo){
				Debug.LogError("Checking 'immediate' and 'walkTo' on ActorRoomTransition direction doesn't make sense.");
				return false;
			}
			return true;
		}
	}
}
