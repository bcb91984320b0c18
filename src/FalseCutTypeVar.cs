/*
 * FalseCutType gets a Vars asset type, a function wrapper and a ref whose IsEqualTo compares held
 * values, with null refs read as null.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / FalseCutType")][Serializable] public partial class FalseCutTypeVar : GenericVar<FalseCutType, FalseCutTypeVar, FalseCutTypeFunc, FalseCutTypeRef> { }
[Serializable] public partial class FalseCutTypeFunc : GenericFunc<FalseCutType> { }
[Serializable] public partial class FalseCutTypeRef : GenericRef<FalseCutType, FalseCutTypeVar, FalseCutTypeFunc, FalseCutTypeRef>
{
	[ExposedFunction("Equality/FalseCutType")] static bool IsEqualTo(FalseCutTypeRef a, FalseCutTypeRef b) => a?.value == b?.value;
}
