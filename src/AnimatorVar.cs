/*
 * Lets an Animator live in a Vars asset, a function wrapper or a reference; IsEqualTo reads a null
 * ref as a null value before comparing.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / Animator")][Serializable] public partial class AnimatorVar : GenericVar<Animator, AnimatorVar, AnimatorFunc, AnimatorRef> { }
[Serializable] public partial class AnimatorFunc : GenericFunc<Animator> { }
[Serializable] public partial class AnimatorRef : GenericRef<Animator, AnimatorVar, AnimatorFunc, AnimatorRef>
{
	[ExposedFunction("Equality/Animator")] static bool IsEqualTo(AnimatorRef a, AnimatorRef b) => a?.value == b?.value;
}
