/*
 * One option button in the dialogue choice list. It keeps the response and text ID it is given,
 * shows localised text, and reports selection and clicks through its events. The localised text
 * first goes through an optional postprocess callback, and any text from a later '[' onward is
 * moved into a separate additional-text field.
 */
using TMPro;
using Fentafen.Audio;
using Fentafen.Localisation;
using UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class DialogueOptionUI : MonoBehaviour
{
    [SerializeField] TMP_Text m_Text;
    [SerializeField] LocalisedText m_LocalisedText;
    [SerializeField] LocalisedText m_AdditionalText;

    [SerializeField] Image m_Icon;
    [SerializeField] UIButton m_Button;

    public event Action<DialogueOptionUI> Selected = (a) => { };
    /// <summary>
    /// Carries the response and text ID set earlier through SetResponse and SetText.
    /// </summary>
    public event Action<string, string> Clicked = (a, b) => { };

    string m_Response;
    string m_TextID;

    protected void Start()
    {
        if (m_Button.Ref()?.Selectable != null)
            m_Button.Selectable.IsSelectedChanged += Button_IsSelectedChanged;

        m_Button.Ref()?.Clicked.AddListener(Button_Clicked);

        m_LocalisedText.ProcessTextCallback = Text_ProcessTextCallback;
    }

    public void SetResponse(string response)
    {
        m_Response = response;
    }

    Func<string, string> m_TextCallback;

    public void SetText(string textID, string text, Func<string, string> textPostprocess = null)
    {
        m_TextID = textID;
        m_TextCallback = textPostprocess;

        // When there is an ID but no text, the localised component is cleared instead of being
        // given the ID.
        if (!string.IsNullOrEmpty(textID) && string.IsNullOrEmpty(text))
        {
            m_Text.text = text;
            m_LocalisedText.SetText(null, null);
            return;
        }

        m_Text.text = text;
        m_LocalisedText.SetText(textID, text);
    }

    public void SetIcon(Sprite icon)
    {
        m_Icon.sprite = icon;
    }

    private void Button_IsSelectedChanged(UISelectable selectable, bool isSelected)
    {
        if (isSelected)
        {
            Selected(this);
        }
    }

    private void Button_Clicked()
    {
        Clicked(m_Response, m_TextID);
    }

    private string Text_ProcessTextCallback(string text)
    {
        // Remove additional text

        string processed = m_TextCallback?.Invoke(text);

        // A missing callback, or one that returns null, falls back to the raw text.
        if (processed == null)
        {
            processed = text;
        }

        if (m_AdditionalText != null)
        {
            if (!string.IsNullOrWhiteSpace(processed))
            {
                int additionalTextStartIndex = processed.IndexOf("[", StringComparison.Ordinal);

                // Only a '[' after the first character splits the text. For example, "Accept
                // [costs 5]" shows "Accept" with "costs 5" as additional text. Text without a '[',
                // or starting with one, clears the additional text.
                if (additionalTextStartIndex > 0)
                {
                    string additionalText = processed.Substring(additionalTextStartIndex).Trim('[', ']');
                    m_AdditionalText.SetText(null, additionalText);
                    processed = processed.Substring(0, additionalTextStartIndex).Trim();
                }
                else
                {
                    m_AdditionalText.SetText(null, null);
                }
            }
        }

        return processed;
    }
}
