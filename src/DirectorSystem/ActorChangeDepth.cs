/*
 * A direction that sets an actor's sorting order on both the actor and its Renderer, then ends; it
 * also exposes readers for an actor's or zone's renderer sorting order.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Change Depth")]
	class ActorChangeDepth : Direction
	{
		[SerializeField]
		private ActorVar actor;
		[SerializeField, Tooltip("The Actors/Sorting Order and Zones/Sorting Order functions might be useful for setting up relative depths.")]
		private IntRef depth;

		public override void Start()
		{
			// The IntRef is read once so both assignments below receive the same number.
			int n = depth;
			actor.value.SortingOrder = n;
			actor.value.GetComponent<Renderer>().sortingOrder = n;
			Stop();
		}

		[ExposedFunction("Actors/Sorting Order")]
		static int GetActorSortingOrder(ActorRef actor)
		{
			return actor.value.GetComponent<Renderer>().sortingOrder;
		}

		[ExposedFunction("Zones/Sorting Order")]
		static int GetZoneSortingOrder(ZoneRef zone)
		{
			return zone.value.GetComponent<Renderer>().sortingOrder;
		}
	}
}
