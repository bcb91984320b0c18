using System;

/// <summary>
/// Requires the first depth cards of the deck, from the top or the bottom, to match kind.
/// </summary>
[Serializable]
public class StackOfKindConstraint : PartialHandOfKindConstraint
{
	public StackOfKindConstraint(int depth, CardConstraint kind)
		: base(1, 0, depth, depth, kind)
	{
	}
}
