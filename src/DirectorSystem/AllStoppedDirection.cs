using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
	// Waits until all Directions are finished
	[CreateDirectionMenu("Util/All Stopped")]
	class AllStoppedDirection : Direction, IDirectionCompleteHandler
	{
		[SerializeField] private List<Direction> directionsToRun;
		private readonly List<Direction> directionsStillRunning = new List<Direction>();
		private readonly List<Direction> directionsToRemoveFromRunning = new List<Direction>();

		/// <summary>
		/// A null list stops at once. An empty list leaves nothing to run, and this direction never
		/// completes on its own.
		/// </summary>
		public override void Start()
		{
			if(directionsToRun == null)
			{
				Debug.LogWarning($"AllStoppedDirection {this.name} stopping immediately as no directionsToRun.", this);
				base.Stop();
				return;
			}

			// We expect that each Direction might take multiple Update calls and might call our Handler on their own
			// schedule, so we can't just assume they'll all call DirectionComplete() on our first Update.

			directionsStillRunning.Clear();
			// The running list is filled before any sub-direction starts. A child that completes
			// inside its own Start is then found in the list, and the count comparison holds.
			directionsStillRunning.AddRange(directionsToRun);
			directionsToRemoveFromRunning.Clear();

			foreach(Direction direction in directionsToRun)
			{
				// This replaces whatever CompleteHandler the child had, so completion reports come
				// here.
				direction.CompleteHandler = this; // Catch when the Direction completes.
				direction.Start();
			}
			// Children that finished synchronously during Start are dropped now, so Update does
			// not tick them.
			RemoveCompletedDirectionsFromRunningList();
		}

		public override void Update()
		{
			foreach(Direction direction in directionsStillRunning)
			{
				direction.Update();
			}

			// Removal runs after the loop, because removing entries while iterating the same list
			// would throw.
			RemoveCompletedDirectionsFromRunningList();
		}

		public override void Stop()
		{
			// IMPORTANT: Only stop the directions that are still running, because the user might have prematurely stopped any Direction.
			foreach(Direction direction in new List<Direction>(directionsStillRunning))
			{
				if(!directionsToRemoveFromRunning.Contains(direction))
				{
					direction.Stop();
				}
			}
			// With no children left to report back, completion is reported here.
			if(directionsStillRunning.Count == 0) base.Stop();
		}

		public void DirectionComplete(Direction direction)
		{
			if(!directionsToRemoveFromRunning.Contains(direction)) directionsToRemoveFromRunning.Add(direction);
			// Completion is reached when every child still in the running list has reported since
			// the last purge. The set is de-duplicated, so a child reporting twice is counted
			// once.
			if(directionsToRemoveFromRunning.Count == directionsStillRunning.Count) base.Stop();
		}

		private void RemoveCompletedDirectionsFromRunningList()
		{
			foreach(Direction direction in directionsToRemoveFromRunning)
			{
				directionsStillRunning.Remove(direction);
			}
			directionsToRemoveFromRunning.Clear();
		}

		public override bool Validate()
		{
			if(!base.Validate()) return false;
			if(directionsToRun == null) return true;
			bool returnValue = true;
			foreach(var direction in directionsToRun)
			{
				if(direction == null){
					Debug.LogError($"AllStoppedDirection has null entry.", this);
					return false;
				}
				// Children must belong to this direction's sequence.
				if(direction.Sequence != Sequence)
				{
					returnValue = false;
					Debug.LogError($"Direction {direction.name} not in same sequence as AllStoppedDirection {this.name} it's set to run on.", this);
				}
			}
			return returnValue;
		}
	}
}
