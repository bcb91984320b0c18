/*
 * Lets the player toggle a pause with the "pause" ID at priority 100, and shows the pause screen
 * while that ID is the top pause request. Input handlers call PauseManager.Pause or Unpause, and
 * PauseManager's IsPausedChanged event then opens or closes the screen. The screen's shown event
 * swaps the active input maps, and its focus event hooks tab navigation and picks the starting
 * tab. Screen events are hooked in Awake and the pause event in Start, by which time Awake has run
 * for objects in the loaded scene. The pause input map is hooked in OnEnable.
 */
using Fentafen.Audio;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class PauseMenuVM : MonoBehaviour
{
    [Header("Components")]
    [SerializeField]
    private UIScreen m_Screen;
    [SerializeField]
    private UITabPanel m_TabPanel;
    [SerializeField]
    private UIShowable m_OptionsPanel;
    [SerializeField]
    private UIShowable m_StrategyPanel;
    [SerializeField]
    private UIShowable m_HintPanel;

    [Header("Sound Effects")]
    [SerializeField]
    private SoundEffect m_EnterSfx;
    [SerializeField]
    private SoundEffect m_LeaveSfx;

    protected void Awake()
    {
        if (m_Screen != null)
        {
            m_Screen.IsShownChanged += Screen_ShownChanged;
            m_Screen.IsFocusedChanged += Screen_FocusChanged;
        }
    }

    protected void Start()
    {
        var manager = PauseManager.Instance;
        if (manager != null)
        {
            manager.IsPausedChanged += PauseManager_IsPausedChanged;
        }
    }

    protected void OnEnable()
    {
        var inputManager = InputManager.Instance;
        // The pause map is registered on enable whether or not the screen is shown, so its actions
        // can fire during play.
        var actions = inputManager.MiscInputActions.Pause;
        inputManager.RegisterActionMap(actions);
        actions.Pause.performed += InputManager_Pause;
        actions.PauseOrCancel.performed += InputManager_PauseOrCancel;

        var screenManager = UIScreenManager.Instance;
        if (screenManager != null)
        {
            screenManager.CannotGoBack += UIScreenManager_CannotGoBack;
        }
    }

    protected void OnDisable()
    {
        var inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            var actions = inputManager.MiscInputActions.Pause;
            inputManager.UnregisterActionMap(actions);
            actions.Pause.performed -= InputManager_Pause;
            actions.PauseOrCancel.performed -= InputManager_PauseOrCancel;
        }

        var screenManager = UIScreenManager.Instance;
        if (screenManager != null)
        {
            screenManager.CannotGoBack -= UIScreenManager_CannotGoBack;
        }
    }

    protected void OnDestroy()
    {
        var manager = PauseManager.Instance;
        if (manager != null)
        {
            manager.IsPausedChanged -= PauseManager_IsPausedChanged;
        }

        InputManager.Instance.SetExclusiveActionMaps();
    }

    private void GoToStrategy()
    {
        if (m_TabPanel != null)
        {
            m_TabPanel.SelectedID = m_TabPanel.GetPanelID(m_StrategyPanel);
        }
    }

    private void GoToOptions()
    {
        if (m_TabPanel != null)
        {
            m_TabPanel.SelectedID = m_TabPanel.GetPanelID(m_OptionsPanel);
        }
    }

    private void GoToHint()
    {
        if (m_TabPanel != null)
        {
            m_TabPanel.SelectedID = m_TabPanel.GetPanelID(m_HintPanel);
        }
    }

    private void InputManager_Pause(InputAction.CallbackContext context)
    {
        var manager = PauseManager.Instance;
        // IsPausing is true for any pause ID. If another system holds a pause, this only removes
        // "pause", and the game stays paused.
        if (!manager.IsPausing)
        {
            manager.Pause("pause", 100);
        }
        else
        {
            manager.Unpause("pause");
        }
    }

    private void InputManager_PauseOrCancel(InputAction.CallbackContext context)
    {
        var manager = PauseManager.Instance;
        // While the screen manager can go back, this input is left to screen navigation. It only
        // toggles the pause when going back is not possible.
        if (UIScreenManager.Instance.CanGoBack)
        {
            return;
        }

        if (!manager.IsPausing)
        {
            manager.Pause("pause", 100);
        }
        else
        {
            manager.Unpause("pause");
        }
    }

    private void UIScreenManager_CannotGoBack()
    {
        var manager = PauseManager.Instance;
        var scheme = InputManager.Instance.ActiveScheme;
        if (scheme != InputManager.Scheme.MouseAndKeyboard)
        {
            // We shouldn't get here while pausing because of our handlers handling input.
            // We should never get here, since it is a UI action, unless you switch between
            // input schemes between pausing and unpausing, which will leave us in a bad state.
            manager.HasPauseID("pause");
        }
    }

    private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
    {
        // Any change whose top ID is not "pause" closes the screen, for example a request with
        // priority above 100 added while the menu is open.
        if (isPaused && pauseID == "pause")
        {
            UIScreenManager.Instance.ShowScreen(m_Screen.ID);
        }
        else
        {
            UIScreenManager.Instance.CloseScreen(m_Screen.ID);
        }
    }

    private void Screen_ShownChanged(UIBasePanel dialog, bool isShown)
    {
        if (isShown)
        {
            var inputManager = InputManager.Instance;
            var actions = inputManager.MiscInputActions.UI;
            inputManager.RegisterActionMap(actions);
            // While the screen is shown, only the UI, pause, debug GUI and scheme-switch maps are
            // passed as exclusive.
            inputManager.SetExclusiveActionMaps(actions,
                inputManager.MiscInputActions.Pause,
                inputManager.MiscInputActions.DebugGUI,
                inputManager.MiscInputActions.ControlSchemeSwitch);
        }
        else
        {
            // Defensive: in the case that we weren't removed some other way, like changing scenes, etc.
            PauseManager.Instance.Unpause("pause");

            var inputManager = InputManager.Instance;
            var actions = inputManager.MiscInputActions.UI;
            inputManager.UnregisterActionMap(actions);
            // Called with no maps, the same call OnDestroy makes.
            inputManager.SetExclusiveActionMaps();
        }
    }

    private void Screen_FocusChanged(UIBasePanel dialog, bool isFocused)
    {
        if (isFocused)
        {
            m_EnterSfx.Ref()?.Play();

            var actions = InputManager.Instance.MiscInputActions.UI;
            // Added on focus and removed on focus loss, so tab navigation only acts while the
            // pause screen has focus. The two branches must stay paired or the handlers would run
            // twice.
            actions.Prev.performed += InputManager_Prev;
            actions.Next.performed += InputManager_Next;
            actions.Cancel.performed += InputManager_Cancel;

            if (m_TabPanel != null)
            {
                // With a current hint binding, the hint tab is shown and selected; otherwise it is
                // hidden and the options tab opens.
                if (HintBinding.Current != null)
                {
                    var panelID = m_TabPanel.GetPanelID(m_HintPanel);
                    m_TabPanel.SetTabVisible(panelID, true);
                    GoToHint();
                }
                else
                {
                    var panelID = m_TabPanel.GetPanelID(m_HintPanel);
                    m_TabPanel.SetTabVisible(panelID, false);
                    GoToOptions();
                }
            }
        }
        else
        {
            m_LeaveSfx.Ref()?.Play();

            var actions = InputManager.Instance.MiscInputActions.UI;
            actions.Prev.performed -= InputManager_Prev;
            actions.Next.performed -= InputManager_Next;
            actions.Cancel.performed -= InputManager_Cancel;
        }
    }

    private void InputManager_Prev(InputAction.CallbackContext context)
    {
        m_TabPanel.Ref()?.Previous();
    }

    private void InputManager_Next(InputAction.CallbackContext context)
    {
        m_TabPanel.Ref()?.Next();
    }

    private void InputManager_Cancel(InputAction.CallbackContext context)
    {

    }
}
