using System;

/// <summary>
/// A rig for the top (or bottom) StackDepth places of a deck: one CardConstraint per place.
/// </summary>
[Serializable]
public abstract class StackConstraints
{
	public abstract int StackDepth { get; }

	/// <summary>
	/// With a context deck, the constraint may follow the cards already known in it (tracked or
	/// stacked, or every card with fullContext).
	/// </summary>
	public abstract CardConstraint GetConstraint(int index, Cards context = null, bool fromTop = true, bool fullContext = false);

	/// <summary>
	/// Moves cards within the deck until it satisfies the stack; false when it cannot.
	/// </summary>
	public abstract bool TrySatisfaction(Cards cards, bool fromTop = true);

	/// <summary>
	/// True when every constrained place holds a card that satisfies it. With a state, those cards
	/// must also carry it; with CardState.None every card of the deck counts as known.
	/// </summary>
	public bool IsSatisfiedBy(Cards cards, CardState state = CardState.None, bool fromTop = true)
	{
		for (int i = 0; i < StackDepth; i++)
		{
			CardConstraint constraint = GetConstraint(i, cards, fromTop, state == CardState.None);
			if (!constraint.IsNonTrivial)
				continue;
			if (i >= cards.Count)
				return false;
			Card card = cards[i, fromTop];
			if ((card.cardState & state) != state || !constraint.IsSatisfiedByCard(card))
				return false;
		}

		return true;
	}
}
