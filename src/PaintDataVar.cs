/*
 * Var, function and ref types for PaintData, each a thin subclass of the shared generic base.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / PaintData")][Serializable] public partial class PaintDataVar : GenericVar<PaintData, PaintDataVar, PaintDataFunc, PaintDataRef> { }
[Serializable] public partial class PaintDataFunc : GenericFunc<PaintData> { }
[Serializable] public partial class PaintDataRef : GenericRef<PaintData, PaintDataVar, PaintDataFunc, PaintDataRef>
{
	[ExposedFunction("Equality/PaintData")] static bool IsEqualTo(PaintDataRef a, PaintDataRef b) => a?.value == b?.value;
}
