/*
 * Declares the variable asset, function and reference types for WinePourState. The var keeps the
 * base save and load, and the reference adds an exposed equality test on the resolved values.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / WinePourState")]
public class WinePourStateVar : GenericVar<WinePourState, WinePourStateVar, WinePourStateFunc, WinePourStateRef>
{

}

[Serializable]
public class WinePourStateFunc : GenericFunc<WinePourState> {}

[Serializable]
public class WinePourStateRef : GenericRef<WinePourState, WinePourStateVar, WinePourStateFunc, WinePourStateRef>
{
	[ExposedFunction("Equality/WinePourState")]
	private static bool IsEqualTo(WinePourStateRef a, WinePourStateRef b)
	{ return a?.value == b?.value; }
}
