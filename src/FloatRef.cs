/*
 * Adds an exposed equality test to a float reference, and a range attribute with min and max
 * bounds for inspector fields.
 */
using System;


[Serializable]
public class FloatRef : GenericRef<float, FloatVar, FloatFunc, FloatRef>
{
    #region Function Library
    [ExposedFunction("Equality/Float")]
    static bool IsEqualTo(FloatRef a, FloatRef b)
    {
        // Compares the values as nullable floats, so two null refs are equal.
        return a?.value == b?.value;
    }

    public class RangeAttribute : UnityEngine.PropertyAttribute
    {
        public float min;
        public float max;
        
        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
        
        /// <summary>
        /// Without arguments the range defaults to 0 to 1.
        /// </summary>
        public RangeAttribute()
        {
            this.min = 0f;
            this.max = 1f;
        }
    }
    #endregion
}
