/*
 * Initialiser type pairing GenericVarInit with the DialogueStyle var, function and ref.
 */
using UnityEngine;

public class DialogueStyleVarInit : GenericVarInit<DialogueStyle, DialogueStyleVar, DialogueStyleFunc, DialogueStyleRef> { }
