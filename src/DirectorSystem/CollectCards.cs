/*
 * Gathers cards from each listed pile into the target pile in list order, optionally shuffles the
 * result afterwards, and finishes at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Cards/Collect")]
	class CollectCards : Direction
	{
		[SerializeField] private CardsRef to;
		[SerializeField] private List<CardsRef> from;
		[SerializeField] private bool shuffle;
		
		public override void Start()
		{
			foreach(var f in from)
			{
				to.value.CollectFrom(f.value);
			}
			if(shuffle) to.value.Shuffle();
			Stop();
		}
	}
}
