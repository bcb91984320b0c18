using UnityEngine;

public static partial class Util
{
	/// <summary>
	/// Time from the curve's first key to its last.
	/// </summary>
	public static float Duration(AnimationCurve curve) => curve.keys[curve.length - 1].time - curve.keys[0].time;
}
