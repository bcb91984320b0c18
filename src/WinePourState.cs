/// <summary>
/// Three pour outcomes, with WellPoured (0) as the default value.
/// </summary>
[GenerateVarType(typeof(WinePourState), null, false)]
public enum WinePourState
{
	WellPoured,
	UnderFull,
	OverFlowed
}
