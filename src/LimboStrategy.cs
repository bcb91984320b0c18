/*
 * Asset that pairs a director sequence with per-technique suspicion settings. OnValidate logs an
 * error when no sequence is assigned.
 */
using UnityEngine;

[GenerateVarType(typeof(LimboStrategy))]
[CreateAssetMenu(fileName = "Limbo Strategy", menuName = "Limbo Strategy", order = 0)]
public class LimboStrategy : ScriptableObject
{
    public DirectorSystem.Sequence sequence;
    public TechniqueEntry[] techniqueEntries;

    void OnValidate() {
        if (sequence == null) {
            Debug.LogError("Limbo Strategy " + name + " has no sequence", this);
        }
    }

    [System.Serializable]
    public struct TechniqueEntry {
        public TechniqueId id;
        public TechniqueSuspicionSettings suspicionSettings;
    }
}
