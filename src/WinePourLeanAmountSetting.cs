/// <summary>
/// Two settings for whether a lean amount describes input or animation.
/// </summary>
public enum WinePourLeanAmountSetting
{
    DescribesInput,
    DescribesAnimation
}
