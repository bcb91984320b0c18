/*
 * Registers on the phase event and waits for it to be raised. It then asks the event to wait for
 * the named element and finishes; Start itself does nothing else.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Phases/Begin Element")]
	class BeginPhaseElement : Direction, IGameEventListener
	{
		[SerializeField] PhaseEvent phaseEvent;
		[SerializeField] StringRef element;

		public override void Start()
		{
			phaseEvent.RegisterListener(this);
		}

		public override void Stop()
		{
			phaseEvent.UnregisterListener(this);
			base.Stop();
		}

		public void OnEventRaised(GameEvent raisedEvent)
		{
			phaseEvent.WaitFor(element);
			Stop();
		}
	}
}
