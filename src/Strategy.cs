/*
 * Defines a strategy asset: an id, a name, a description, two sprites, a director sequence and the
 * techniques it uses, each paired with suspicion settings. LoadTechniques hands each technique id
 * its paired settings. In the editor, OnValidate logs an error when a strategy that is not
 * disabled in freeplay has no sequence, or uses a sequence that is missing from either of the sets
 * named "Strategy Sequences" and "Suspicion Interrupted Sequences".
 */
using UnityEngine;
using UnityEngine.Serialization;

[GenerateVarType(typeof(Strategy))]
[CreateAssetMenu(fileName = "Strategy", menuName = "Strategy", order = 0)]
public class Strategy : ScriptableObject
{
    /// <summary>
    /// StrategyManager's indexer finds strategies by this value and returns the first match, so if
    /// two strategies share an id, the later one can never be found.
    /// </summary>
    public int id;

    public string strategyName;

    public string description;

    public DirectorSystem.Sequence sequence;

    /// <summary>
    /// Range only limits the value in the inspector; a value set from code is not clamped.
    /// </summary>
    [Range(3, 5)]
    public int maxTableSize = 5;

    public TechniqueEntry[] techniqueEntries;

    public new Sprite sprite;

    public Sprite backSprite;

    [FormerlySerializedAs("debugDisableInFreeplay")]
    public bool disableInFreeplay = false;

    /// <summary>
    /// Goes through entries in array order; a null techniqueEntries array makes the loop throw.
    /// </summary>
    public void LoadTechniques()
    {
        foreach (var entry in this.techniqueEntries)
        {
            entry.id.Load(entry.suspicionSettings);
        }
    }

    private void OnValidate()
    {
        // A missing sequence is only reported for strategies used in freeplay, and the set checks
        // below are skipped either way.
        if (sequence == null)
        {
            if (!disableInFreeplay)
            {
                Debug.LogError($"Strategy {name} has no sequence", this);
            }

            return;
        }

        if (!disableInFreeplay)
        {
            bool isIncludedInRuntimeAvailableSequences = false;
            bool isIncludedInRuntimeAvailableInterruptedSequences = false;
            foreach (var set in sequence.IncludeInSets)
            {
                // The |= keeps any earlier match, so it is enough for any one set to carry the
                // name; the comparison is exact and case-sensitive.
                isIncludedInRuntimeAvailableSequences |= set.name == "Strategy Sequences";
                isIncludedInRuntimeAvailableInterruptedSequences |= set.name == "Suspicion Interrupted Sequences";
            }

            if (!isIncludedInRuntimeAvailableSequences)
            {
                Debug.LogError($"Strategy {name} using sequence that won't be included in the runtime set of Strategy Sequences", sequence);
            }

            if (!isIncludedInRuntimeAvailableInterruptedSequences)
            {
                Debug.LogError($"Strategy {name} using sequence that won't be included in the runtime set of Suspicion Interrupted Sequences", sequence);
            }
        }
    }

    [System.Serializable]
    public struct TechniqueEntry
    {
        public TechniqueId id;
        public TechniqueSuspicionSettings suspicionSettings;
    }
}
