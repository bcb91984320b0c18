/*
 * Initialiser type binding GenericVarInit to the Animator var, function and ref.
 */
using UnityEngine;

public class AnimatorVarInit : GenericVarInit<Animator, AnimatorVar, AnimatorFunc, AnimatorRef> { }
