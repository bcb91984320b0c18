/*
 * CostumeType gets an asset-backed var, a function wrapper and a ref; equality compares the held
 * values, and two null refs compare as true.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / CostumeType")][Serializable] public partial class CostumeTypeVar : GenericVar<CostumeType, CostumeTypeVar, CostumeTypeFunc, CostumeTypeRef> { }
[Serializable] public partial class CostumeTypeFunc : GenericFunc<CostumeType> { }
[Serializable] public partial class CostumeTypeRef : GenericRef<CostumeType, CostumeTypeVar, CostumeTypeFunc, CostumeTypeRef>
{
	[ExposedFunction("Equality/CostumeType")] static bool IsEqualTo(CostumeTypeRef a, CostumeTypeRef b) => a?.value == b?.value;
}
