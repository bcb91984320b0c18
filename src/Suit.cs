/*
 * One bit per suit; All (0xF) combines all four.
 */
using System;

[GenerateVarType(typeof(Suit), null, false)]
[Flags]
public enum Suit
{
	None = 0,
	Hearts = 1,
	Spades = 2,
	Diamonds = 4,
	Clubs = 8,
	All = 0xF
}
