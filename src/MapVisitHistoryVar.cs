/*
 * Var, function and ref types named MapVisitHistory that hold a MapVisitResult, making them
 * distinct types from MapVisitResultVar over the same data.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / MapVisitHistory")][Serializable] public partial class MapVisitHistoryVar : GenericVar<MapVisitResult, MapVisitHistoryVar, MapVisitHistoryFunc, MapVisitHistoryRef> { }
[Serializable] public partial class MapVisitHistoryFunc : GenericFunc<MapVisitResult> { }
[Serializable] public partial class MapVisitHistoryRef : GenericRef<MapVisitResult, MapVisitHistoryVar, MapVisitHistoryFunc, MapVisitHistoryRef>
{
	[ExposedFunction("Equality/MapVisitHistory")] static bool IsEqualTo(MapVisitHistoryRef a, MapVisitHistoryRef b) => a?.value == b?.value;
}
