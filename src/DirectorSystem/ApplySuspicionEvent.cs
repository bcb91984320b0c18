/*
 * Adds the configured amount to the suspicion system and finishes immediately.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Suspicion/Apply Event")]
	class ApplySuspicionEvent : Direction
	{
		[SerializeField] private SuspicionSystem suspicionSystem;
		[SerializeField] private FloatRef amount;

		public override void Start()
		{
			suspicionSystem.AddSuspicion(amount);
			Stop();
		}
	}
}
