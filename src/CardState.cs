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
    TrackedAndOutjog = 0xA
}
