/*
 * Var, function and ref types for GameObject; IsEqualTo compares the two refs' held objects and
 * reads a null ref as a null object.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / GameObject")][Serializable] public partial class GameObjectVar : GenericVar<GameObject, GameObjectVar, GameObjectFunc, GameObjectRef> { }
[Serializable] public partial class GameObjectFunc : GenericFunc<GameObject> { }
[Serializable] public partial class GameObjectRef : GenericRef<GameObject, GameObjectVar, GameObjectFunc, GameObjectRef>
{
	[ExposedFunction("Equality/GameObject")] static bool IsEqualTo(GameObjectRef a, GameObjectRef b) => a?.value == b?.value;
}
