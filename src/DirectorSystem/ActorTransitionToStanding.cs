/*
 * Calls TransitionToStanding on the actor and finishes immediately, without waiting for the
 * motion.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Transition To Standing")]
	class ActorTransitionToStanding : Direction
	{
		[SerializeField] ActorVar actor;
		
		public override void Start()
		{
			actor.value.TransitionToStanding();
			Stop();
		}
	}
}
