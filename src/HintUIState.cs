/*
 * Holds one hint's text IDs, glossary entries and per-scheme control rows as serialized data set
 * on the asset, and answers queries for the rows of a single input scheme. The arrays have no
 * setters here, so the getters only read what the asset was saved with; they start empty so a new
 * asset never hands out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The hint shown for a technique: its title and description text IDs, its glossary entries, and
/// the control rows for each input scheme.
/// </summary>
[CreateAssetMenu(menuName = "UI / Hint State")]
public class HintUIState : ScriptableObject
{
    [Serializable]
    public class InputRow
    {
        [SerializeField] private string m_Icon;
        [SerializeField] private string m_Label;
        [SerializeField] private string m_Input;

        public string Icon => m_Icon;
        public string Label => m_Label;
        public string Input => m_Input;
    }

    [Serializable]
    private class SchemeControls
    {
        public InputManager.Scheme m_Scheme;
        public InputRow[] m_Rows = new InputRow[0];
    }

    [SerializeField] private string m_Title;
    [SerializeField] private string m_Description;
    [SerializeField] private string[] m_Glossaries = new string[0];
    [SerializeField] private SchemeControls[] m_Controls = new SchemeControls[0];

    public string Title => m_Title;
    public string Description => m_Description;
    public IEnumerable<string> Glossaries => m_Glossaries;
    public bool HasGlossary => m_Glossaries.Length > 0;

    public IEnumerable<InputRow> GetControls(InputManager.Scheme scheme)
    {
        // Every entry whose scheme matches adds its rows in array order, so two entries for one
        // scheme are joined; no match gives an empty sequence, not null. The query is lazy and
        // runs again on each enumeration.
        return m_Controls.Where(c => c.m_Scheme == scheme).SelectMany(c => c.m_Rows);
    }

    public bool HasControls(InputManager.Scheme scheme)
    {
        return GetControls(scheme).Any();
    }
}
