using UnityEngine;

/// <summary>
/// A custom editor attribute to draw Rect like MinMaxRange
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class MinMaxRectAttribute : PropertyAttribute
{
}
