/*
 * ScreenShakeData var, function and ref types on the generic bases; equality compares held values,
 * and a null ref reads as a null value.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / ScreenShakeData")][Serializable] public partial class ScreenShakeDataVar : GenericVar<ScreenShakeData, ScreenShakeDataVar, ScreenShakeDataFunc, ScreenShakeDataRef> { }
[Serializable] public partial class ScreenShakeDataFunc : GenericFunc<ScreenShakeData> { }
[Serializable] public partial class ScreenShakeDataRef : GenericRef<ScreenShakeData, ScreenShakeDataVar, ScreenShakeDataFunc, ScreenShakeDataRef>
{
	[ExposedFunction("Equality/ScreenShakeData")] static bool IsEqualTo(ScreenShakeDataRef a, ScreenShakeDataRef b) => a?.value == b?.value;
}
