/*
 * Stops the custom animation of the actor in ActorVar, logging any exception instead of throwing,
 * and calls Stop either way.
 */
namespace DirectorSystem
{
    using System;
    using UnityEngine;

    [CreateDirectionMenu("Actors/Stop Custom Animation")]
	internal class StopCustomAnimation : Direction
    {
        [SerializeField] ActorVar actor;

        public override void Start()
        {
            try
            {
                // When Ref() returns null, the null-conditional skips the call.
                actor.value.Ref()?.StopCustomAnim();
            }
            catch (
            Exception
            e
            )
            {
                Debug.LogException(e);
            }

            Stop();
        }
    }
}
