/*
 * LimboStrategy gets a Vars asset type, a function wrapper and a ref whose IsEqualTo compares held
 * values, with null refs read as null.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / LimboStrategy")][Serializable] public partial class LimboStrategyVar : GenericVar<LimboStrategy, LimboStrategyVar, LimboStrategyFunc, LimboStrategyRef> { }
[Serializable] public partial class LimboStrategyFunc : GenericFunc<LimboStrategy> { }
[Serializable] public partial class LimboStrategyRef : GenericRef<LimboStrategy, LimboStrategyVar, LimboStrategyFunc, LimboStrategyRef>
{
	[ExposedFunction("Equality/LimboStrategy")] static bool IsEqualTo(LimboStrategyRef a, LimboStrategyRef b) => a?.value == b?.value;
}
