/*
 * Obsolete flags: StolenUsed (3) equals IsStolen | IsUsed, and Returned equals IsUsed alone.
 */
using System;

[GenerateVarType(typeof(StolenDeckState), null, false)]
[Flags]
[Obsolete]
public enum StolenDeckState
{
	NotStolen = 0,
	StolenUnused = 1,
	StolenUsed = 3,
	Returned = 2,
	None = 0,
	IsStolen = 1,
	IsUsed = 2
}
