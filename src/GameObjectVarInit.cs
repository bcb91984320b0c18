/*
 * Initialiser type tying GenericVarInit to the GameObject var, function and ref.
 */
using UnityEngine;

public class GameObjectVarInit : GenericVarInit<GameObject, GameObjectVar, GameObjectFunc, GameObjectRef> { }
