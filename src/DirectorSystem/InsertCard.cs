/*
 * Inserts the card into the into list at position index, then ends within the same Start call.
 */
using UnityEngine;

namespace DirectorSystem {
	
    [CreateDirectionMenu("Cards/Insert")]
    internal class InsertCard : Direction {
		[SerializeField]
		CardVar card;
		[SerializeField]
		CardsVar into;
		[SerializeField]
		IntRef index;

		public override void Start () {
			into.value.Insert(index, card);
			Stop();
		}
	}
}
