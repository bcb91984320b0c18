/*
 * PaintedCardsData var, function and ref types; the ref adds IsEqualTo under
 * Equality/PaintedCardsData, which compares held values and reads a null ref as null.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / PaintedCardsData")][Serializable] public partial class PaintedCardsDataVar : GenericVar<PaintedCardsData, PaintedCardsDataVar, PaintedCardsDataFunc, PaintedCardsDataRef> { }
[Serializable] public partial class PaintedCardsDataFunc : GenericFunc<PaintedCardsData> { }
[Serializable] public partial class PaintedCardsDataRef : GenericRef<PaintedCardsData, PaintedCardsDataVar, PaintedCardsDataFunc, PaintedCardsDataRef>
{
	[ExposedFunction("Equality/PaintedCardsData")] static bool IsEqualTo(PaintedCardsDataRef a, PaintedCardsDataRef b) => a?.value == b?.value;
}
