/*
 * A direction that makes an actor walk or run to an x position, either absolute or relative to the
 * actor. With continueOnArrival it listens on the actor variable and ends once an event arrives
 * while the actor is idle; otherwise it ends right after issuing the move.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Go to Position")]
	public class ActorGoToPosition : Direction, IGameEventListener
	{
		[SerializeField]
		private bool continueOnArrival;
		[SerializeField]
		private ActorVar actor;
		[SerializeField, Tooltip("Is the position in world space or relative to the actors position at the start of this direction.")]
		private bool relative;
		[FormerlySerializedAs("target"), SerializeField]
		public FloatRef relativeTarget;
		[SerializeField]
		[PositionField("Position", false)]
		public Vector3 targetPosition;
		[SerializeField]
		private BoolRef run;
		[SerializeField]
		private bool faceOnArrival;
		[SerializeField]
		private BoolRef faceRight;
		[SerializeField]
		private bool snapToTarget;

		public override void Start()
		{
			if(continueOnArrival) actor.RegisterListener(this);
			// Relative mode uses the FloatRef offset; otherwise only x is taken, e.g.
			// targetPosition (3, 1, 0) gives x = 3.
			float x = relative ? relativeTarget : targetPosition.x;
			// Null asks for no facing change on arrival.
			bool? faceDirection = faceOnArrival ? faceRight.value : (bool?)null;
			if(!run)
			{
				actor.value.WalkTo(x, relative, faceDirection, snapToTarget);
			}
			else
			{
				actor.value.RunTo(x, relative, faceDirection, snapToTarget);
			}

			if(!continueOnArrival) Stop();
		}

		public override void Stop()
		{
			// Unregisters only in the mode that registered in Start, so the flag must not change
			// while the direction runs.
			if(continueOnArrival) actor.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			if(actor == null)
			{
				Debug.LogWarning("Actor is null", this);
				return;
			}

			if(actor.value == null)
			{
				Debug.LogWarning($"Actor value is null: actor={actor.name}", this);
				return;
			}

			// Events raised while the actor is still moving are ignored; the direction ends on the
			// first one seen with the actor idle.
			if(actor.value.State != ActorStateLibrary.Idle)
				return;

			if(continueOnArrival)
				Stop();
		}
	}
}
