/// <summary>
/// Three ordered levels, from Basic (0) through Advanced (2).
/// </summary>
public enum TableWipingMode
{
    Basic,
    Intermediate,
    Advanced
}
