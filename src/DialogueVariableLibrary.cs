/*
 * Wraps a single DialogueVariables set in an asset created from the asset menu.
 */
using UnityEngine;
using Yarn;

[CreateAssetMenu(fileName = "Dialogue Variable Library" , menuName = "Dialogue Variable Library", order = 0)]
public class DialogueVariableLibrary : ScriptableObject {
  public DialogueVariables variables;
}
