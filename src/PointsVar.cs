/*
 * Var, function and ref types for the nested CardMarkingData.Points type, named with the short
 * prefix Points.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Points")][Serializable] public partial class PointsVar : GenericVar<CardMarkingData.Points, PointsVar, PointsFunc, PointsRef> { }
[Serializable] public partial class PointsFunc : GenericFunc<CardMarkingData.Points> { }
[Serializable] public partial class PointsRef : GenericRef<CardMarkingData.Points, PointsVar, PointsFunc, PointsRef>
{
	[ExposedFunction("Equality/Points")] static bool IsEqualTo(PointsRef a, PointsRef b) => a?.value == b?.value;
}
