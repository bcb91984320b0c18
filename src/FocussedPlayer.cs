/*
 * Combinable focus targets, one bit each from Opponent (1) to Custom (8).
 */
using System;

[Flags]
public enum FocussedPlayer
{
    None = 0,
    Opponent = 1,
    Partner = 2,
    Player = 4,
    Custom = 8
}
