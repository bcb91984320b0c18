/*
 * Collects the table data's card piles into the deck in one call and finishes immediately.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Cards/Collect From Table")]
	class CollectFromTable : Direction
	{
		[SerializeField] CardsRef deck;
		[SerializeField] TableDataRef tableData;

		public override void Start()
		{
			deck.value.CollectFromMany(tableData.value.CardsEnumerable);
			Stop();
		}
	}
}
