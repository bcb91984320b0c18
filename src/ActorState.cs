/*
 * An enum-like asset. Each actor state is its own ScriptableObject instance, and code elsewhere
 * compares states by reference, such as `actor.value.State == state`, rather than by value. The
 * booleans describe how a state behaves and are read by the code that drives actors.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Enum Assets/Actor State")]
public class ActorState : ScriptableObject
{
	[Tooltip("If true, the actor can exit this state immediately if it's made to do something else. Otherwise it " +
	         "would need to exit it's current state first. " +
			 "If the animations associated with the state are likely to be played in a loop then the state is probably " +
	         "interruptable. If the animations are played once and then the state is exited, then we likely need to let " +
	         "that animation finish before changing state, so the state is not interruptable.")]
	public bool isInterruptable;
	[Tooltip("Any state that describes how actors might get from one location to another should set this as true.")]
	public bool isMoving;
	[Tooltip("Should be true on the Custom and CustomLoop states.")]
	public bool isCustom;
	[Tooltip("Should be true for entering/in/exiting hidden states (in another room or going to or from one).")]
	public bool isHidden;
}
