using System;

/// <summary>
/// Requires one place of the deck to match constraint, within a stack of the given depth whose
/// other places are free.
/// </summary>
[Serializable]
public class IndexedStackWithCustomDepthConstraint : StackConstraints
{
	public int index;
	public CardConstraint constraint;
	public int depth;

	public IndexedStackWithCustomDepthConstraint(int index, CardConstraint constraint, int depth)
	{
		this.index = index;
		this.constraint = constraint;
		this.depth = depth;
	}

	public override int StackDepth => depth;

	public override CardConstraint GetConstraint(int i, Cards context = null, bool fromTop = true, bool fullContext = false) =>
		i == index ? constraint : CardConstraint.none;

	/// <summary>
	/// Swaps the first matching card into the place; false when no card matches.
	/// </summary>
	public override bool TrySatisfaction(Cards cards, bool fromTop = true)
	{
		for (int j = 0; j < cards.Count; j++)
			if (constraint.IsSatisfiedByCard(cards[j, fromTop]))
			{
				cards.SwapCardsAt(index, j, fromTop);
				return true;
			}

		return false;
	}
}
