/*
 * Declares the variable asset, function and reference types for StolenDeckState. The var adds no
 * overrides, so saving uses GenericRef's string conversion. The reference adds an exposed equality
 * test on the resolved values.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / StolenDeckState")]
public class StolenDeckStateVar : GenericVar<StolenDeckState, StolenDeckStateVar, StolenDeckStateFunc, StolenDeckStateRef>
{

}

[Serializable]
public class StolenDeckStateFunc : GenericFunc<StolenDeckState> {}

[Serializable]
public class StolenDeckStateRef : GenericRef<StolenDeckState, StolenDeckStateVar, StolenDeckStateFunc, StolenDeckStateRef>
{
	[ExposedFunction("Equality/StolenDeckState")]
	private static bool IsEqualTo(StolenDeckStateRef a, StolenDeckStateRef b)
	{ return a?.value == b?.value; }
}
