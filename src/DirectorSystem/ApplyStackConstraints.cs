/*
 * Makes a card pile meet stack constraints and can track the stacked cards afterwards, finishing
 * immediately on every path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Cards/Apply Stack Constraints")]
	class ApplyStackConstraints : Direction
	{
		[SerializeField] private bool toTop = true;
		[SerializeField] private bool trackStackedCards = true;
		[SerializeField] private CardsVar cards;
		[SerializeField] private StackConstraintsRef stackConstraints;

		public override void Start()
		{
			if(stackConstraints.value.IsSatisfiedBy(cards, CardState.None, toTop))
			{
				if(trackStackedCards) cards.value.Track(stackConstraints.value.StackDepth, toTop);
				Stop();
				return;
			}
			// Reached only when the constraints were not already met. Tracking happens only if
			// TrySatisfaction reports success.
			if(stackConstraints.value.TrySatisfaction(cards, toTop) && trackStackedCards) cards.value.Track(stackConstraints.value.StackDepth, toTop);
			Stop();
		}
	}
}
