/*
 * DialogueStyle var, function and ref types; the ref's IsEqualTo compares values after
 * null-conditional access, so a null ref counts as a null value.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / DialogueStyle")][Serializable] public partial class DialogueStyleVar : GenericVar<DialogueStyle, DialogueStyleVar, DialogueStyleFunc, DialogueStyleRef> { }
[Serializable] public partial class DialogueStyleFunc : GenericFunc<DialogueStyle> { }
[Serializable] public partial class DialogueStyleRef : GenericRef<DialogueStyle, DialogueStyleVar, DialogueStyleFunc, DialogueStyleRef>
{
	[ExposedFunction("Equality/DialogueStyle")] static bool IsEqualTo(DialogueStyleRef a, DialogueStyleRef b) => a?.value == b?.value;
}
