/*
 * Sets a state on the first count cards of a pile, counted from the top or the bottom, and
 * finishes at once. A count of zero or less changes nothing.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Cards/Change State Of Cards")]
	class ChangeStateOfCards : Direction
	{
		[SerializeField] private bool fromTop = true;
		[SerializeField] private CardState state = CardState.Tracked;
		[SerializeField] private CardsVar cards;
		[SerializeField] private IntRef count;
		[SerializeField] private ApplicationType applicationIs;

		public override void Start()
		{
			for(int i=0; i<count; i++)
			{
				var card = cards.value[i, fromTop];
				switch(applicationIs)
				{
					case ApplicationType.Overwriting:
						card.SetState(state);
						break;
					case ApplicationType.Additive:
						// Additive ORs the new flags onto the card's current state, so any state
						// the card already has is kept.
						card.SetState(card.cardState | state);
						break;
				}
			}
			Stop();
		}
	}
}
