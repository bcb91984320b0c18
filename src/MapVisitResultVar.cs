/*
 * Var, function and ref types for MapVisitResult; equality compares the two refs' held results,
 * with a null ref read as null.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / MapVisitResult")][Serializable] public partial class MapVisitResultVar : GenericVar<MapVisitResult, MapVisitResultVar, MapVisitResultFunc, MapVisitResultRef> { }
[Serializable] public partial class MapVisitResultFunc : GenericFunc<MapVisitResult> { }
[Serializable] public partial class MapVisitResultRef : GenericRef<MapVisitResult, MapVisitResultVar, MapVisitResultFunc, MapVisitResultRef>
{
	[ExposedFunction("Equality/MapVisitResult")] static bool IsEqualTo(MapVisitResultRef a, MapVisitResultRef b) => a?.value == b?.value;
}
