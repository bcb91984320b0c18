/*
 * Function and reference wrappers for Cards, with an equality check that compares the two refs'
 * values.
 */
using UnityEngine;
using System;
[Serializable] public partial class CardsFunc : GenericFunc<Cards> { }
[Serializable] public partial class CardsRef : GenericRef<Cards, CardsVar, CardsFunc, CardsRef>
{
	[ExposedFunction("Equality/Cards")] static bool IsEqualTo(CardsRef a, CardsRef b) => a?.value == b?.value;
}
