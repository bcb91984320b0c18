/*
 * Turns an actor toward the chosen zone's transform and ends the direction at once.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Face Zone")]
	class ActorFaceZone : Direction
	{
		[SerializeField]
		private ActorVar actor;
		[SerializeField]
		private ZoneVar zone;

		public override void Start()
		{
			actor.value.TurnToward(zone.value.transform);
			Stop();
		}
	}
}
