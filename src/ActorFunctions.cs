/*
 * Static checks and measurements over actors and zones, each tagged with an ExposedFunction path
 * under "Actors/". Each method reads the wrapped `value` of its ActorVar or ZoneVar arguments. All
 * positional checks use only the x axis of the transforms.
 */
using UnityEngine;
using Yarn;

public static class ActorFunctions
{
	[ExposedFunction("Actors/IsInState")]
	private static bool IsActorInState(ActorVar actor, ActorState state)
	{
		return actor.value.State == state;
	}

	[ExposedFunction("Actors/IsAtPosition")]
	private static bool IsActorAtPosition(ActorVar actor, FloatRef position)
	{
		// The actor counts as at the position when it is strictly within half a unit on x. For
		// example, x = 3.4 against 3.0 gives 0.4 and true, while x = 3.5 gives exactly 0.5 and
		// false.
		return Mathf.Abs(actor.value.transform.position.x - position) < 0.5f;
	}
	
	[ExposedFunction("Actors/TargetIsActor")]
	private static bool TargetIsActor(ActorVar actor, ActorVar target)
	{
		// Compares the actor's TargetZone with the Zone component on the target actor's object. If
		// that object has no Zone, GetComponent returns null, so this is then true only when
		// TargetZone is also null.
		return actor.value.TargetZone == target.value.GetComponent<Zone>();
	}
	
	[ExposedFunction("Actors/TargetIsZone")]
	private static bool TargetIsActor(ActorVar actor, ZoneVar target)
	{
		return actor.value.TargetZone == target.value;
	}
	
	[ExposedFunction("Actors/ActorIsRightwards")]
	private static bool ActorIsRightwards(ActorVar actor, ActorVar other)
	{
		// True when the other actor lies to the right of this actor. Equal x values give false.
		return actor.value.transform.position.x < other.value.transform.position.x;
	}
	
	[ExposedFunction("Actors/ZoneIsRightwards")]
	private static bool ZoneIsRightwards(ActorVar actor, ZoneVar other)
	{
		return actor.value.transform.position.x < other.value.transform.position.x;
	}

	[ExposedFunction("Actors/TimeToWalkDistance")]
	private static float TimeToWalkDistance(ActorVar actor, FloatRef distance)
	{
		// Divides distance by speed, so 10 units at speed 2 gives 5. A WalkingSpeed of zero gives
		// infinity, or NaN for a distance of 0.
		return distance / actor.value.WalkingSpeed;
	}
	
	[ExposedFunction("Actors/DistanceToZone")]
	private static float DistanceToZone(ActorVar actor, ZoneVar zone)
	{
		// If either Ref() yields null, the result is float.MaxValue, so a missing actor or zone
		// compares as farthest away.
		if (actor.value.Ref() == null || zone.value.Ref() == null)
		{
			return float.MaxValue;
		}
		
		return Mathf.Abs(actor.value.transform.position.x - zone.value.transform.position.x);
	}
}
