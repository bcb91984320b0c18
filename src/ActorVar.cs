/*
 * Makes Actor storable in a Vars asset, wrappable as a function and referable; two refs compare
 * equal when their held values match, including two null refs.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Actor")][Serializable] public partial class ActorVar : GenericVar<Actor, ActorVar, ActorFunc, ActorRef> { }
[Serializable] public partial class ActorFunc : GenericFunc<Actor> { }
[Serializable] public partial class ActorRef : GenericRef<Actor, ActorVar, ActorFunc, ActorRef>
{
	[ExposedFunction("Equality/Actor")] static bool IsEqualTo(ActorRef a, ActorRef b) => a?.value == b?.value;
}
