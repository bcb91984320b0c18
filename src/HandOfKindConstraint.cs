using System;

/// <summary>
/// Requires every card of one player's hand, dealt round-robin, to match kind.
/// </summary>
[Serializable]
public class HandOfKindConstraint : PartialHandOfKindConstraint
{
	public HandOfKindConstraint(int playerCount, int offsetInDeal, int handSize, CardConstraint kind)
		: base(playerCount, offsetInDeal, handSize, handSize, kind)
	{
	}
}
