/*
 * Shows one control hint as icon, label and input texts. Each text passes through a processing
 * callback that untokenises it. The icon gets a trailing space and the input a leading space, so
 * the three parts read as one spaced line. Any part that is empty or whitespace has its text
 * object hidden.
 */
using Fentafen.Localisation;
using UI;
using UnityEngine;
using UnityEngine.Serialization;

public class HintInputRowVM : MonoBehaviour
{
    [SerializeField, FormerlySerializedAs("m_Left")] private LocalisedText m_Icon;
    [SerializeField, FormerlySerializedAs("m_Middle")] private LocalisedText m_Label;
    [SerializeField, FormerlySerializedAs("m_Right")] private LocalisedText m_Input;

    private bool m_CallbacksHooked;

    protected void Start()
    {
        HookCallbacks();
    }

    private void HookCallbacks()
    {
        // Both Start and Show call this method, so the guard keeps each text to a single
        // processing handler.
        if (m_CallbacksHooked)
        {
            return;
        }
        m_CallbacksHooked = true;

        if (m_Icon != null)
        {
            // Hooked on first Start or Show, so text set before the first frame is processed too.
            m_Icon.ProcessTextCallback += Text_ProcessLeftText;
        }

        if (m_Label != null)
        {
            m_Label.ProcessTextCallback += Text_ProcessMiddleText;
        }

        if(m_Input != null)
        {
            m_Input.ProcessTextCallback += Text_ProcessRightText;
        }
    }

    public void Show(HintUIState.InputRow row)
    {
        // Show can run on a fresh clone before its Start has run, so the hook is also made here.
        HookCallbacks();
        m_Icon.Ref()?.SetText(row.Icon);
        m_Label.Ref()?.SetText(row.Label);
        m_Input.Ref()?.SetText(row.Input);

        // Text is set even for blank parts, and only visibility depends on content; for example, a
        // row with Icon "" shows only its label and input.
        m_Icon.Ref()?.gameObject.SetActive(!string.IsNullOrWhiteSpace(row.Icon));
        m_Label.Ref()?.gameObject.SetActive(!string.IsNullOrWhiteSpace(row.Label));
        m_Input.Ref()?.gameObject.SetActive(!string.IsNullOrWhiteSpace(row.Input));
    }

    private static string Text_ProcessLeftText(string text)
    {
        return TextTokens.Untokenise(text) + " ";
    }

    private static string Text_ProcessMiddleText(string text)
    {
        return TextTokens.Untokenise(text);
    }

    private static string Text_ProcessRightText(string text)
    {
        return " " + TextTokens.UntokeniseInput(text);
    }
}
