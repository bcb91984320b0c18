/*
 * Combinable input outcomes with one bit each; the grouped values OR single bits together.
 */
using System;

[Flags]
public enum InteractionType
{
	None = 0,
	TimedOut = 1,
	Pressed = 2,
	SwipedLeft = 4,
	SwipedRight = 8,
	SwipedUp = 0x10,
	SwipedDown = 0x20,
	Scrolled = 0x40,
	InteractedEarly = 0x80,
	Touched = 0x100,
	Released = 0x200,
	Exited = 0x400,
	ReleasedAfterHavingBeenPressed = 0x800,
	SwipedHorizontally = 0xC,
	SwipedVertically = 0x30,
	Swiped = 0x3C,
	/// <summary>
	/// MissedRhythm is TimedOut | InteractedEarly (0x1 | 0x80).
	/// </summary>
	MissedRhythm = 0x81
}
