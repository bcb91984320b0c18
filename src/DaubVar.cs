/*
 * Var, function and reference types for Daub, each a thin subclass of the matching generic base.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Daub")][Serializable] public partial class DaubVar : GenericVar<Daub, DaubVar, DaubFunc, DaubRef> { }
[Serializable] public partial class DaubFunc : GenericFunc<Daub> { }
[Serializable] public partial class DaubRef : GenericRef<Daub, DaubVar, DaubFunc, DaubRef>
{
	[ExposedFunction("Equality/Daub")] static bool IsEqualTo(DaubRef a, DaubRef b) => a?.value == b?.value;
}
