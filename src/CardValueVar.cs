/*
 * Var, function and ref types for CardValue; IsEqualTo is tagged Equality/CardValue and compares
 * the values held by both refs.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / CardValue")][Serializable] public partial class CardValueVar : GenericVar<CardValue, CardValueVar, CardValueFunc, CardValueRef> { }
[Serializable] public partial class CardValueFunc : GenericFunc<CardValue> { }
[Serializable] public partial class CardValueRef : GenericRef<CardValue, CardValueVar, CardValueFunc, CardValueRef>
{
	[ExposedFunction("Equality/CardValue")] static bool IsEqualTo(CardValueRef a, CardValueRef b) => a?.value == b?.value;
}
