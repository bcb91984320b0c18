/// <summary>
/// Five noise style names, declared in lowercase; ridges is the zero default.
/// </summary>
public enum perlinStyle
{
    ridges,
    low,
    lazy,
    tormented,
    moving
}
