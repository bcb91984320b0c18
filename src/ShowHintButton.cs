/*
 * Shows a button that requests a pause, visible only while a hint is bound and nothing is paused.
 * Visibility is rechecked on enable, on each hint binding change and on each pause change.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class ShowHintButton : MonoBehaviour
{
    [SerializeField] private UIClickable m_Button;

    protected void Start()
    {
        m_Button.Ref()?.Clicked.AddListener(Button_Clicked);

        HintBinding.Changed += HintBinding_Changed;

        if (PauseManager.Instance != null)
        {
            PauseManager.Instance.IsPausedChanged += PauseManager_IsPausedChanged;
        }
    }

    protected void OnEnable()
    {
        Sync();
    }

    protected void OnDisable()
    {

    }

    protected void OnDestroy()
    {
        HintBinding.Changed -= HintBinding_Changed;

        var pm = PauseManager.Instance;

        if (pm != null)
        {
            pm.IsPausedChanged -= PauseManager_IsPausedChanged;
        }
    }

    private void Pause()
    {
        // The resulting pause raises IsPausedChanged, which makes Sync hide this button.
        PauseManager.Instance.Ref()?.Pause("pause", 100);
    }

    private void Sync()
    {
        // A missing pause manager counts as not paused.
        bool isPaused = PauseManager.Instance.Ref()?.IsPaused ?? false;
        bool showButton = HintBinding.Current != null && !isPaused;

        m_Button.gameObject.SetActive(showButton);
    }

    private void HintBinding_Changed()
    {
        Sync();
    }

    private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
    {
        Sync();
    }

    private void Button_Clicked()
    {
        Pause();
    }

    private void Input_Performed(InputAction.CallbackContext obj)
    {
        Pause();
    }
}
