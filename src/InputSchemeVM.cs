/*
 * Shows a blocking screen tied to a pause with the ID "input_scheme". The pause manager's change
 * event opens or closes the screen, and showing the screen requests that same pause. While the
 * screen is focused, each frame shows Continue if the input scheme is valid and Reload otherwise,
 * and selects whichever one is visible. Continue lifts the pause; Reload resets the game and
 * reloads from a snapshot.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;

public class InputSchemeVM : MonoBehaviour
{
    [SerializeField] private UIScreen m_Screen;
    [SerializeField] private UIClickable m_ContinueButton;
    [SerializeField] private UIClickable m_ReloadButton;

    private bool m_IsFocused;

    protected void Start()
    {
        var pm = PauseManager.Instance;

        if (pm != null)
        {
            pm.IsPausedChanged += PauseManager_IsPausedChanged;
        }

        m_Screen.IsShownChanged += Screen_IsShownChanged;
        m_Screen.IsFocusedChanged += Screen_IsFocusedChanged;

        m_ContinueButton.Ref()?.Clicked.AddListener(ContinueButton_Clicked);
        m_ReloadButton.Ref()?.Clicked.AddListener(ReloadButton_Clicked);
    }

    protected void OnDestroy()
    {
        var pm = PauseManager.Instance;

        if(pm != null)
        {
            pm.IsPausedChanged -= PauseManager_IsPausedChanged;
        }
    }

    protected void Update()
    {
        // Skipped while unfocused, so selection is not forced while another screen holds focus.
        if (!m_IsFocused)
            return;

        bool isValidScheme = InputManager.Instance.IsSchemeValid;

        m_ContinueButton.Ref()?.gameObject.SetActive(isValidScheme);
        m_ReloadButton.Ref()?.gameObject.SetActive(!isValidScheme);

        SelectionHelper.SetSelected(isValidScheme ? m_ContinueButton.Ref()?.gameObject : m_ReloadButton.Ref()?.gameObject, false);
    }

    private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
    {
        if (isPaused && pauseID == "input_scheme")
        {
            UIScreenManager.Instance.ShowScreen(m_Screen, false);
        }
        else
        {
            UIScreenManager.Instance.CloseScreen(m_Screen);
        }
    }

    private void Screen_IsShownChanged(UIBasePanel screen, bool isShown)
    {
        if(isShown)
        {
            // If the screen is shown by some other path, the pause is still registered here.
            PauseManager.Instance.Pause("input_scheme", 0);
        }
    }

    private void Screen_IsFocusedChanged(UIBasePanel dialog, bool isFocused)
    {
        m_IsFocused = isFocused;
    }

    private void ContinueButton_Clicked()
    {
        PauseManager.Instance.Unpause("input_scheme");
    }

    private void ReloadButton_Clicked()
    {
        UIScreenManager.Instance.CloseDialog();
        Save.SaveManager.Instance.ResetGame();
        Scenes.SceneLoadManager.Instance.LoadReloadFromSnapshot();
    }
}
