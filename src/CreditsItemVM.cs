/*
 * Holds one credits entry's text and sets it, ignoring calls when no text is assigned.
 */
using UnityEngine;
using TMPro;

public class CreditsItemVM : MonoBehaviour {
    [SerializeField]
    private TMP_Text m_Text = default;

    public void SetText(string text) {
        if (m_Text != null) {
            m_Text.text = text;
        }
    }
}
