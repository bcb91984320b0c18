/// <summary>
/// Four contexts, with Unspecified (0) as the value when none is set.
/// </summary>
[GenerateVarType(typeof(SuspicionContext), null, false)]
public enum SuspicionContext
{
    Unspecified,
    Playing,
    Nearby,
    Hidden
}
