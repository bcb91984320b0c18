/*
 * Declares the variable asset, function and reference types for Suit, with an exposed equality
 * test that compares the two resolved values.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / Suit")]
public class SuitVar : GenericVar<Suit, SuitVar, SuitFunc, SuitRef> {}

[Serializable]
public class SuitFunc : GenericFunc<Suit> {}

[Serializable]
public class SuitRef : GenericRef<Suit, SuitVar, SuitFunc, SuitRef>
{
	[ExposedFunction("Equality/Suit")]
	private static bool IsEqualTo(SuitRef a, SuitRef b) { return a?.value == b?.value; }
}
