/// <summary>
/// Three display modes, with Normal (0) as the default when unset.
/// </summary>
public enum ConstraintDisplayMode
{
    Normal,
    OnlyHighLow,
    Mystery
}
