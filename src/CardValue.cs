using System;

/// <summary>
/// One flag per value, Ace lowest, so one CardValue can hold several values. Cards.cs converts
/// between these flags and the value indices 0..12.
/// </summary>
[Flags]
public enum CardValue
{
	None = 0,
	Ace = 1,
	Two = 2,
	Three = 4,
	Four = 8,
	Five = 0x10,
	Six = 0x20,
	Seven = 0x40,
	Eight = 0x80,
	Nine = 0x100,
	Ten = 0x200,
	Jack = 0x400,
	Queen = 0x800,
	King = 0x1000,
	Face = Jack | Queen | King,
	HighValueCards = Ace | Face,
	All = 0x1FFF
}
