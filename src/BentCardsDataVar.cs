/*
 * Var, function and reference types for BentCardsData, built on the shared generic bases; the
 * ref's IsEqualTo compares the two held values, and a missing ref gives null.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / BentCardsData")][Serializable] public partial class BentCardsDataVar : GenericVar<BentCardsData, BentCardsDataVar, BentCardsDataFunc, BentCardsDataRef> { }
[Serializable] public partial class BentCardsDataFunc : GenericFunc<BentCardsData> { }
[Serializable] public partial class BentCardsDataRef : GenericRef<BentCardsData, BentCardsDataVar, BentCardsDataFunc, BentCardsDataRef>
{
	[ExposedFunction("Equality/BentCardsData")] static bool IsEqualTo(BentCardsDataRef a, BentCardsDataRef b) => a?.value == b?.value;
}
