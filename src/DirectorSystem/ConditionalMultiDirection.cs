/*
 * Runs, as a group, only those child directions whose condition is true when Start runs. The
 * chosen list goes to a MultiDirectionDelegate that is created once and reused, and Update and
 * Stop forward to it. When no condition holds, the direction stops at once. Validate requires a
 * non-empty list in which each entry references a direction in the same sequence.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Util/Conditional Multi Direction")]
	class ConditionalMultiDirection : Direction
	{
		/// <summary>
		/// Rebuilt on every Start, so conditions are read once per run and later changes do not
		/// affect the running group.
		/// </summary>
		private readonly List<Direction> m_directionsToRun = new List<Direction>();
		[SerializeField] private List<ConditionalDirection> directions;

		private MultiDirectionDelegate m_multiDirectionDelegate;
		/// <summary>
		/// Records whether the delegate was started, so Stop knows whether to forward to it or to
		/// call base.Stop itself.
		/// </summary>
		private bool m_hasDirectionsToRun;

		[System.Serializable]
		private struct ConditionalDirection
        {
			public BoolRef condition;
			public Direction direction;
        }

		public override void Start()
		{
			if (m_multiDirectionDelegate == null) m_multiDirectionDelegate = new MultiDirectionDelegate(this);

			m_directionsToRun.Clear();

			foreach (var d in directions)
            {
				if (d.condition == true) m_directionsToRun.Add(d.direction);
            }

			m_hasDirectionsToRun = (m_directionsToRun.Count > 0);

			if (m_hasDirectionsToRun)
                m_multiDirectionDelegate.Start(m_directionsToRun);
			else
				Stop();
		}

		public override void Update()
		{
			m_multiDirectionDelegate.Update();
		}

		public override void Stop()
		{
			if (m_hasDirectionsToRun)
				m_multiDirectionDelegate.Stop();
			else
				base.Stop();
		}

		public override bool Validate()
		{
			if(!base.Validate()) return false;
			if(directions == null || directions.Count <= 0)
            {
				Debug.LogError($"ConditionalMultiDirection {name} has no directions.", this);
				return false;
            }

			foreach(var entry in directions)
			{
				Direction dir = entry.direction;
				if(dir == null)
				{
					Debug.LogError($"ConditionalMultiDirection {name} has an entry in directions with no referenced direction.", this);
					return false;
				}
				if(dir.Sequence != Sequence)
				{
					Debug.LogError($"Direction {dir.name} not in same sequence as ConditionalMultiDirection {this.name} it's set to run on.", this);
					return false;
				}
			}

			return true;
		}
    }
}
