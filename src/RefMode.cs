/// <summary>
/// Three modes, with Constant (0) as the default when unset.
/// </summary>
public enum RefMode
{
    Constant,
    Variable,
    Function
}
