// Stand-in for MyBox: the inspector attributes src/ puts on fields (they change nothing at run time).
using System;
using UnityEngine;

namespace MyBox
{
    /// <summary>Shows a Vector2 as a min/max slider between <paramref name="min"/> and <paramref name="max"/> in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxSlider : PropertyAttribute
    {
        public MinMaxSlider(float min, float max) { }
    }
}
