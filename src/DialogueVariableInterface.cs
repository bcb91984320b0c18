using System.Collections.Generic;
using UnityEngine;
using Yarn;
using Yarn.Unity;

/// <summary>
/// Yarn variable storage layering a runtime cache over scene variables and a shared library.
/// </summary>
public class DialogueVariableInterface : VariableStorageBehaviour
{
  [SerializeField]
  private DialogueVariableLibrary sharedVariableLibrary;
  [SerializeField]
  private DialogueVariables sceneSpecificVariables;

  //----------------------
  // Store dynamically created variables

  private readonly Dictionary<string, Yarn.Value> m_otherVariables = new Dictionary<string, Yarn.Value>();

  //----------------------

  private void Awake() {
    OnValidate();
  }

  private void OnValidate() {
  }

  //--------------------------------------------------------------

  public override void ResetToDefaults() {
    // Clear out other variables so they're not present after the next load
    m_otherVariables.Clear();
  }

  //--------------------------------------------------------------
  // True interfacing with the Yarn Spinner Program

  public override Value GetValue(string variableName) {
    // Precedence Rank 0 - Cached Variables
    // These have either never existed before, or have been previously set
    // using SetValue below.
    // These cannot override anything defined in the sharedVariableLibrary.
    if (m_otherVariables.ContainsKey(variableName)) {
      // A cached name shadows scene and library values for reads, but SetValue only caches names
      // not known to those two, so this holds only for names created at runtime.
      return m_otherVariables[variableName];
    }

    // Precedence Rank 1 - Local Scene variables
    // These are attached to the Dialogue Variables Interface game object
    // and are SPECIFIC to a scene UNLESS the prefab it is a part of is changed somehow.
    // This does NOT override ANYTHING in the DialogueVariableLibrary.
    if (sceneSpecificVariables.TryGetValueFromKnownVariables(variableName, out Value value)) {
      return value;
    }

    // Precedence Rank 2 - Shared Variables
    // These exist in a scriptable object consistent over all scenes. They should not be sent here from a settings save.
    // Highest possible level of standardised, permanent variables. Cannot be overriden.
    if (sharedVariableLibrary.variables.TryGetValueFromKnownVariables(variableName, out value)) {
      return value;
    }

    // Couldn't find variable
    return new Value(false);
  }

  public override void SetValue(string variableName, Yarn.Value value) {
    // This function reads in a value and, if need be, casts it to the appropriate Yarn.Value type (bool, int, float, string).
    // In YarnSpinner these are the only types that can be passed around.

    // When the dialogue runs, it will pass said variables around willynilly.
    // To remove any unintended side-effects, we must cast those to the stongly typed variables
    //  in either our local or library variable objects, if they exist.
    // Note: There is no "promotion" of variables, so all settable variables
    //				must be used somewhere in the script to acknowledge their type

    // If we haven't cached a variable with such a name, look in the
    // scene-local, and library dictionaries.
    if (!m_otherVariables.ContainsKey(variableName)) {
      // Check for variable existance/reference in the local variable dictionary
      // TrySetValueOfKnownVariable tries to cast the value depending on the underlying var type
      if (sceneSpecificVariables.TrySetValueOfKnownVariable(variableName, value)) {
        return;
      }

      // Check for variable existance/reference in the shared variable dictionary
      // TrySetValueOfKnownVariable tries to cast the value depending on the underlying var type
      if (sharedVariableLibrary.variables.TrySetValueOfKnownVariable(variableName, value)) {
        return;
      }
    }

    // Stick the variable in the cache, overwriting any previous cached var.
    m_otherVariables[variableName] = value;
  }

  /// <summary>
  /// Scene variables take precedence over the shared library here too.
  /// </summary>
  public T GetSettableVariable<T>(string variableName) where T : GenericVar {
    // This returns the settable variable, i.e. the underlying GenericVar object, bypassing the Yarn value cache.
    // This can be used for e.g. setting values programmatically.

    // First look in Scene variables
    T variable = sceneSpecificVariables.GetSettableVariable<T>(variableName);
    if (variable != null) {
      return variable;
    }

    // Next look in shared library
    variable = sharedVariableLibrary.variables.GetSettableVariable<T>(variableName);
    return variable;
  }
}
