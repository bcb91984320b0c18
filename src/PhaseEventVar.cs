/*
 * Var, function and reference types for PhaseEvent; IsEqualTo compares the events held by two
 * refs.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / PhaseEvent")][Serializable] public partial class PhaseEventVar : GenericVar<PhaseEvent, PhaseEventVar, PhaseEventFunc, PhaseEventRef> { }
[Serializable] public partial class PhaseEventFunc : GenericFunc<PhaseEvent> { }
[Serializable] public partial class PhaseEventRef : GenericRef<PhaseEvent, PhaseEventVar, PhaseEventFunc, PhaseEventRef>
{
	[ExposedFunction("Equality/PhaseEvent")] static bool IsEqualTo(PhaseEventRef a, PhaseEventRef b) => a?.value == b?.value;
}
