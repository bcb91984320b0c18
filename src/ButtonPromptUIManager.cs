using UnityEngine;

/// <summary>
/// The button prompts an act puts on screen: a primary and a secondary one, hidden together.
/// Calls made while no prompts are in the scene do nothing.
/// </summary>
public class ButtonPromptUIManager : MonoBehaviour
{
    [SerializeField] private UIInputPrompt m_Primary;
    [SerializeField] private UIInputPrompt m_Secondary;

    static ButtonPromptUIManager ms_Instance;

    protected void Awake()
    {
        ms_Instance = this;
    }

    public static void ShowPrimary(string text, InputUIManager.Buttons button) => Show(ms_Instance.Ref()?.m_Primary, text, button);
    public static void ShowSecondary(string text, InputUIManager.Buttons button) => Show(ms_Instance.Ref()?.m_Secondary, text, button);

    public static void Hide()
    {
        ms_Instance.Ref()?.m_Primary.Ref()?.gameObject.SetActive(false);
        ms_Instance.Ref()?.m_Secondary.Ref()?.gameObject.SetActive(false);
    }

    static void Show(UIInputPrompt prompt, string text, InputUIManager.Buttons button)
    {
        if (prompt == null) return;
        prompt.Set(button, text);
        prompt.gameObject.SetActive(true);
    }
}
