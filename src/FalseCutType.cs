/// <summary>
/// Six cut kinds, with None (0) first and HonestCut last at 5.
/// </summary>
[GenerateVarType(typeof(FalseCutType), null, false)]
public enum FalseCutType
{
    None,
    BluffBottom,
    BluffTop,
    GamblersCut,
    ThreeCut,
    HonestCut
}
