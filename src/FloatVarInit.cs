/*
 * Initialiser type tying GenericVarInit to the float var, function and ref.
 */
using UnityEngine;

public class FloatVarInit : GenericVarInit<float, FloatVar, FloatFunc, FloatRef> { }
