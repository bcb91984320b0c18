/*
 * Flag set of costume kinds; All (0x3F) covers all six bits, and CrossDressAny (0x18) covers both
 * cross-dress bits.
 */
using System;

[GenerateVarType(typeof(CostumeType), null, false)]
[Flags]
public enum CostumeType
{
    None = 0,
    Poor = 1,
    Fancy = 2,
    Rich = 4,
    CrossDress1 = 8,
    CrossDress2 = 0x10,
    Duke = 0x20,
    All = 0x3F,
    CrossDressAny = 0x18
}
