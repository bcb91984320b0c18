using System;
using UnityEngine;

/// <summary>
/// A span of ints from min to max, both included, set in the inspector.
/// </summary>
[Serializable]
public struct IntRange
{
	public int min;
	public int max;

	public int Random() => UnityEngine.Random.Range(min, max + 1);

	[AttributeUsage(AttributeTargets.Field)]
	public class Options : PropertyAttribute
	{
		public int sliderMin, sliderMax;
		public bool showFields;

		public Options(int sliderMin, int sliderMax, bool showFields = false)
		{
			this.sliderMin = sliderMin;
			this.sliderMax = sliderMax;
			this.showFields = showFields;
		}
	}
}
