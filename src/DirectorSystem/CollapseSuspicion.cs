/*
 * Collapses the suspicion system's incomplete segment and finishes immediately.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Suspicion/Collapse")]
	class CollapseSuspicion : Direction
	{
		[SerializeField] private SuspicionSystem suspicionSystem;

		public override void Start()
		{
			suspicionSystem.CollapseIncompleteSegment();
			Stop();
		}
	}
}
