/// <summary>
/// Three ordered levels, Easy (0) to Hard (2); the default is Easy.
/// </summary>
[GenerateVarType(typeof(DifficultySetting), null, false)]
public enum DifficultySetting
{
    Easy,
    Normal,
    Hard
}
