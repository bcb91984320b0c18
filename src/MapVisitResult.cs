/*
 * Obsolete combinable visit outcomes. Played (0xF) covers Won, Lost, Caught and Left, but not Died
 * (0x10).
 */
using System;

[GenerateVarType(typeof(MapVisitResult), null, false)]
[Flags]
[Obsolete("Use MapVisitState where possible. MapVisitResult is only supported for backwards compatibility.")]
public enum MapVisitResult
{
	Won = 1,
	Lost = 2,
	Caught = 4,
	Left = 8,
	Died = 0x10,
	None = 0,
	Played = 0xF,
	NotCaught = 3,
	Failed = 6,
	WonOrCaught = 5
}
