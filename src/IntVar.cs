/*
 * Var, function and ref types for int, plus a min/max range attribute nested in IntRef.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Int")][Serializable] public partial class IntVar : GenericVar<int, IntVar, IntFunc, IntRef> { }
[Serializable] public partial class IntFunc : GenericFunc<int> { }
[Serializable] public partial class IntRef : GenericRef<int, IntVar, IntFunc, IntRef>
{
	public class RangeAttribute : PropertyAttribute
	{
		public int min;
		public int max;

		/// <summary>
		/// With no arguments, the range is 0 to 1.
		/// </summary>
		public RangeAttribute()
		{
			this.min = 0;
			this.max = 1;
		}

		/// <summary>
		/// Both bounds are stored exactly as given.
		/// </summary>
		public RangeAttribute(int min, int max)
		{
			this.min = min;
			this.max = max;
		}
	}
	[ExposedFunction("Equality/Int")] static bool IsEqualTo(IntRef a, IntRef b) => a?.value == b?.value;
}
