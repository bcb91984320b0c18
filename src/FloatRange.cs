using System;
using UnityEngine;

/// <summary>
/// A span of floats from min to max, set in the inspector.
/// </summary>
[Serializable]
public struct FloatRange
{
	public float min;
	public float max;

	public float size => max - min;
	public float center => (min + max) * 0.5f;

	public float Lerp(float t) => Mathf.Lerp(min, max, t);
	public float Random() => UnityEngine.Random.Range(min, max);
	public bool Contains(float value) => value >= min && value <= max;

	/// <summary>
	/// How the inspector shows the range: slider limits, snap step (negative for none), and the
	/// bounds the values may be typed out to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class Options : PropertyAttribute
	{
		public float sliderMin, sliderMax, snap;
		public bool showFields;
		public bool bounded = true;
		public float lower = float.NegativeInfinity, upper = float.PositiveInfinity;

		public Options(float sliderMin, float sliderMax, float snap = -1f, bool showFields = false)
		{
			this.sliderMin = sliderMin;
			this.sliderMax = sliderMax;
			this.snap = snap;
			this.showFields = showFields;
		}
	}
}
