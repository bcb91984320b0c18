/*
 * Initialiser type tying GenericVarInit to the int var, function and ref.
 */
using UnityEngine;

public class IntVarInit : GenericVarInit<int, IntVar, IntFunc, IntRef> { }
