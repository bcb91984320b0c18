/// <summary>
/// Pairs an ID with a priority for each overlay kind. Pause has the highest value (100) and input
/// scheme the lowest (0), with the others falling between them.
/// </summary>
public static class PauseData
{
    public const string PauseMenuID = "pause";

    public const int PauseMenuPriority = 100;

    public const string InputSchemeID = "input_scheme";

    public const int InputSchemePriority = 0;

    public const string ReminderExplanationID = "reminder_explanation";

    public const int ReminderExplanationPriority = 20;

    public const string StrategyCelebrationID = "strategy_celebration";

    public const int StrategyCelebrationPriority = 40;
}
