/*
 * Function and reference wrappers for Card; the ref adds an equality check on the held values.
 */
using UnityEngine;
using System;
[Serializable] public partial class CardFunc : GenericFunc<Card> { }
[Serializable] public partial class CardRef : GenericRef<Card, CardVar, CardFunc, CardRef>
{
	[ExposedFunction("Equality/Card")] static bool IsEqualTo(CardRef a, CardRef b) => a?.value == b?.value;
}
