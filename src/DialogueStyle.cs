/// <summary>
/// Three dialogue styles, with Normal (0) as the default value.
/// </summary>
[GenerateVarType(typeof(DialogueStyle), null, false, needsInitialiser = true)]
public enum DialogueStyle
{
    Normal,
    Bottom,
    Narrator
}
