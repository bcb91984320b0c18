/*
 * A second bit layout for input outcomes. Bit 0x8 is skipped, so its numbers do not match
 * InteractionType's.
 */
using System;

namespace Interactions
{
	[Flags]
	public enum InteractionFlags
	{
		None = 0,
		Touched = 1,
		Exited = 2,
		Over = 4,
		Down = 0x10,
		Pressed = 0x20,
		Released = 0x40,
		Scrolled = 0x80,
		SwipedLeft = 0x100,
		SwipedRight = 0x200,
		SwipedUp = 0x400,
		SwipedDown = 0x800,
		InteractedEarly = 0x1000,
		TimedOut = 0x2000,
		/// <summary>
		/// PressedAndReleased is Pressed | Released (0x20 | 0x40).
		/// </summary>
		PressedAndReleased = 0x60,
		SwipedHorizontally = 0x300,
		SwipedVertically = 0xC00,
		Swiped = 0xF00,
		/// <summary>
		/// MissedRhythm is InteractedEarly | TimedOut (0x1000 | 0x2000).
		/// </summary>
		MissedRhythm = 0x3000
	}
}
