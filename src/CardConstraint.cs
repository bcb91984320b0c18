using System;

/// <summary>
/// The cards allowed at one place: any of the value flags together with any of the suit flags.
/// none allows every card, so it is the "no constraint" of a stack position.
/// </summary>
[Serializable]
public struct CardConstraint
{
	public static readonly CardConstraint none = new CardConstraint(CardValue.All, Suit.All);

	public CardValue value;
	public Suit suit;

	public CardConstraint(CardValue value, Suit suit = Suit.All)
	{
		this.value = value;
		this.suit = suit;
	}

	/// <summary>
	/// No card can satisfy a constraint with no value or no suit.
	/// </summary>
	public bool IsImpossible => value == CardValue.None || suit == Suit.None;

	public bool IsNonTrivial => this != none;

	/// <summary>
	/// True when exactly one card satisfies it: a single value and a single suit.
	/// </summary>
	public bool IsTotallySpecific => value != CardValue.None && (value & (value - 1)) == 0 && suit != Suit.None && (suit & (suit - 1)) == 0;

	public bool IsSatisfiedByCard(Card card) => (card.value & value) != 0 && (card.suit & suit) != 0;

	/// <summary>
	/// True when some card satisfies both.
	/// </summary>
	public static bool AreConstraintsIntersecting(CardConstraint a, CardConstraint b) =>
		(a.value & b.value) != 0 && (a.suit & b.suit) != 0;

	public static bool operator ==(CardConstraint a, CardConstraint b) => a.value == b.value && a.suit == b.suit;
	public static bool operator !=(CardConstraint a, CardConstraint b) => !(a == b);
	public override bool Equals(object obj) => obj is CardConstraint c && c == this;
	public override int GetHashCode() => ((int)value << 4) | (int)suit;
}
