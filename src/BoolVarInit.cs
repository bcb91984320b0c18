/*
 * Initialiser type tying GenericVarInit to the bool var, function and ref.
 */
using UnityEngine;

public class BoolVarInit : GenericVarInit<bool, BoolVar, BoolFunc, BoolRef> { }
