/*
 * Holds dialogue variables set in the inspector and converts them to and from Yarn.Value. It keeps
 * three lists: settable typed entries, read-only bool references and read-only string references.
 * Reads first answer the "$random" and "$IndependentRandom" name prefixes with generated numbers,
 * then search the lists in order and return the first entry whose name matches. Writes reach only
 * the settable entries. GetSettableVariable hands out the underlying object for direct edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn;
using Yarn.Unity;
using Random = UnityEngine.Random;

[Serializable]
public class DialogueVariables
{
  /// <summary>
  /// Yielded lazily in list order; duplicate names are not removed.
  /// </summary>
  public IEnumerable<string> VarNames
  {
    get
    {
      foreach (var entry in entries)
      {
        yield return entry.name;
      }
      foreach (var entry in readonlyBoolEntries)
      {
        yield return entry.name;
      }
      foreach (var entry in readonlyStringEntries)
      {
        yield return entry.name;
      }
    }
  }
  public bool TryGetValueFromKnownVariables(string variableName, out Yarn.Value value)
  {
    const string kRandom = "$random"; // $random14 => random number in range [0, 13]
    const string kIndependentRandom = "$IndependentRandom"; // $IndependentRandom14 => random number in range [0, 13]

    // The prefix match ignores case; a missing, non-numeric or non-positive suffix falls through
    // to the ordinary name search below.
    if (variableName.StartsWith(kRandom, StringComparison.InvariantCultureIgnoreCase) && 
      int.TryParse(variableName.Substring(kRandom.Length), out int max) && max > 0) {
      // Retrieve list of randomised options
      if (!m_Random.TryGetValue(max, out List<int> options)) {
        // Each max gets its own bag, so "$random4" and "$RANDOM4" share one.
        options = new List<int>(max);
        m_Random[max] = options;
      }

      if (options.Count == 0) {
        // Example with max 3: the bag holds [0,1,2], and each draw removes one value; after three
        // draws it is empty and gets refilled on the next call, so no value repeats within a
        // round.
        options.AddRange(Enumerable.Range(0, max));
      }

      // The integer overload excludes the upper bound, so any position in the bag can be picked.
      int index = UnityEngine.Random.Range(0, options.Count);
      int chosen = options[index];
      options.RemoveAt(index);

      // Return value
      value = new Yarn.Value(chosen);
      return true;
    }

    if (variableName.StartsWith(kIndependentRandom, StringComparison.InvariantCultureIgnoreCase)
      && int.TryParse(variableName.Substring(kIndependentRandom.Length), out int independentMax) && independentMax > 0) {

      // Unlike $random, no bag is kept here.
      int randomValue = Util.RandInt(0, independentMax);
      value = new Yarn.Value(randomValue);
      return true;
    }

    foreach (VarEntry entry in this.entries)
    {
      if (entry.name != variableName)
        continue;

      GenericVar @var = entry.var;
      switch (@var) {
        case StringVar v:            value = new Yarn.Value(v.value); break;
        // Ints are exposed as floats because Yarn numbers are floats.
        case IntVar v:               value = new Yarn.Value((float)v.value); break;
        case FloatVar v:             value = new Yarn.Value(v.value); break;
        case BoolVar v:              value = new Yarn.Value(v.value); break;
        // A null or unsupported var throws instead of returning false.
        default:                     throw new ArgumentOutOfRangeException("Unable to Get variable value: Type unsupported by Yarn.");
      }

      return true;
    }

    // Read-only entries are searched only after the settable ones, so a settable entry with the
    // same name hides them.
    foreach (ReadonlyBoolEntry entry in this.readonlyBoolEntries)
    {
      if (entry.name != variableName)
        continue;

      value = new Yarn.Value(entry.value.value);
      return true;
    }

    foreach (ReadonlyStringEntry entry in this.readonlyStringEntries)
    {
      if (entry.name != variableName)
        continue;

      value = new Yarn.Value(entry.value.value);
      return true;
    }

    value = Yarn.Value.NULL;
    return false;
  }

  /// <summary>
  /// Returns false for read-only and unknown names; DialogueVariableInterface then caches the value
  /// itself.
  /// </summary>
  public bool TrySetValueOfKnownVariable(string variableName, Yarn.Value value)
  {
    foreach (VarEntry entry in this.entries)
    {
      if (entry.name != variableName)
        continue;

      GenericVar @var = entry.var;
      switch (@var) {
        case StringVar v: v.value = value.AsString; break;
        // The cast truncates toward zero: 2.9 becomes 2, and -2.9 becomes -2.
        case IntVar v:    v.value = (int)value.AsNumber; break;  // Loss Of Precision
        case FloatVar v:  v.value = value.AsNumber; break;
        case BoolVar v:   v.value = value.AsBool; break;
        default:          throw new ArgumentOutOfRangeException("Unable to Set variable value: Type unsupported by Yarn.");
      }

      return true;
    }

    return false;
  }

  public T GetSettableVariable<T>(string variableName) where T : GenericVar {
    foreach (VarEntry entry in entries) {
      if (entry.name != variableName)
        continue;

      // Stops at the first name match, so when that entry is of another type the result is null,
      // even if a later entry with the same name would fit.
      return entry.var as T;
    }
    return null;
  }

  //----------------------

  [SerializeField]
  private List<VarEntry> entries = new List<VarEntry>();

  [SerializeField]
  private List<ReadonlyBoolEntry> readonlyBoolEntries = new List<ReadonlyBoolEntry>();

  [SerializeField]
  private List<ReadonlyStringEntry> readonlyStringEntries = new List<ReadonlyStringEntry>();

  /// <summary>
  /// Unity does not serialise this dictionary, so the bags exist only in memory.
  /// </summary>
  private readonly Dictionary<int, List<int>> m_Random = new Dictionary<int, List<int>>();

  //----------------------

  [Serializable]
  private class VarEntry
  {
    public string name;
    public GenericVar var;
  }

  [Serializable]
  private class ReadonlyBoolEntry
  {
    public string name;
    public BoolRef value;
  }

  [Serializable]
  private class ReadonlyStringEntry
  {
    public string name;
    public StringRef value;
  }
}
