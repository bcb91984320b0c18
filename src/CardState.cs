using System;

[Flags]
public enum CardState
{
    None = 0,
    Stacked = 1,
    Tracked = 2,
    Injog = 4,
    Outjog = 8,
    Break = 0x10,
    /// <summary>
    /// These are combined masks: 6 is Tracked|Injog (2+4), and 0xA is Tracked|Outjog (2+8).
    /// </summary>
    TrackedAndInjog = 6,
    TrackedAndOutjog = 0xA,
    /// <summary>
    /// Rigged marks a card a rig placed, Discarded a card put out of play (Discarded_Tracked keeps
    /// Tracked), Exposed a card shown face up. Normal and Unknown name a card with no state.
    /// </summary>
    Rigged = 0x20,
    Discarded = 0x40,
    Discarded_Tracked = Discarded | Tracked,
    Exposed = 0x80,
    Normal = None,
    Unknown = None
}
