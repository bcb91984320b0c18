/// <summary>
/// The button prompts an act shows on screen: one primary and one secondary, each a text key beside a
/// button. Hide clears both.
/// </summary>
public static class ButtonPromptUIManager
{
    private static (string text, InputUIManager.Buttons button)? s_Primary, s_Secondary;

    public static void ShowPrimary(string text, InputUIManager.Buttons button) => s_Primary = (text, button);

    public static void ShowSecondary(string text, InputUIManager.Buttons button) => s_Secondary = (text, button);

    public static void Hide()
    {
        s_Primary = null;
        s_Secondary = null;
    }
}
