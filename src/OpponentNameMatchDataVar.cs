/*
 * OpponentNameMatchData gets an asset-backed var, a function wrapper and a ref; IsEqualTo compares
 * the held values, and two null refs count as equal.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / OpponentNameMatchData")][Serializable] public partial class OpponentNameMatchDataVar : GenericVar<OpponentNameMatchData, OpponentNameMatchDataVar, OpponentNameMatchDataFunc, OpponentNameMatchDataRef> { }
[Serializable] public partial class OpponentNameMatchDataFunc : GenericFunc<OpponentNameMatchData> { }
[Serializable] public partial class OpponentNameMatchDataRef : GenericRef<OpponentNameMatchData, OpponentNameMatchDataVar, OpponentNameMatchDataFunc, OpponentNameMatchDataRef>
{
	[ExposedFunction("Equality/OpponentNameMatchData")] static bool IsEqualTo(OpponentNameMatchDataRef a, OpponentNameMatchDataRef b) => a?.value == b?.value;
}
