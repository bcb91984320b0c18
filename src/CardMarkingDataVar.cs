/*
 * Var, function and reference types for CardMarkingData on the shared generic bases.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / CardMarkingData")][Serializable] public partial class CardMarkingDataVar : GenericVar<CardMarkingData, CardMarkingDataVar, CardMarkingDataFunc, CardMarkingDataRef> { }
[Serializable] public partial class CardMarkingDataFunc : GenericFunc<CardMarkingData> { }
[Serializable] public partial class CardMarkingDataRef : GenericRef<CardMarkingData, CardMarkingDataVar, CardMarkingDataFunc, CardMarkingDataRef>
{
	/// <summary>
	/// The ?. reads turn a null ref into a null value, so two null refs compare equal.
	/// </summary>
	[ExposedFunction("Equality/CardMarkingData")] static bool IsEqualTo(CardMarkingDataRef a, CardMarkingDataRef b) => a?.value == b?.value;
}
