/*
 * Declares the variable asset, function and reference types for SuspicionContext. The var adds no
 * overrides, and the reference adds an exposed equality test on the resolved values.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / SuspicionContext")]
public class SuspicionContextVar : GenericVar<SuspicionContext, SuspicionContextVar, SuspicionContextFunc, SuspicionContextRef> {}

[Serializable]
public class SuspicionContextFunc : GenericFunc<SuspicionContext> {}

[Serializable]
public class SuspicionContextRef : GenericRef<SuspicionContext, SuspicionContextVar, SuspicionContextFunc, SuspicionContextRef>
{
	[ExposedFunction("Equality/SuspicionContext")]
	private static bool IsEqualTo(SuspicionContextRef a, SuspicionContextRef b)
	{ return a?.value == b?.value; }
}
