/*
 * Builds a settings menu at runtime from prefabs and binds each control to a getter and a setter
 * over the shared Settings store or scriptable variables. Awake instantiates the controls in
 * display order, and the Hook overloads seed each control from its getter and send later changes
 * to its setter. OnEnable selects the first selectable control and subscribes to input. Update
 * refreshes visibility, interactability and mouse scrolling every frame, and OnDisable commits any
 * pending resolution and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fentafen.Audio;
using Fentafen.Localisation;
using Save;
using Scenes;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class SettingsVM : MonoBehaviour
{
    #region Fields -------------------------------------------------------------

    [Header("Settings")]
    [SerializeField] private bool m_CanQuitToTitle = true;
    /// <summary>
    /// When false, the difficulty and hint steppers are never created, so their fields stay null
    /// and the Ref()?. chains in Update skip them.
    /// </summary>
    [SerializeField] private bool m_CanEditGameplay = true;

    [Header("Prefabs")]
    [SerializeField] private GameObject m_DividerPrefab;
    [SerializeField] private SettingsButton m_ButtonPrefab;
    [SerializeField] private SettingsSlider m_SliderPrefab;
    [SerializeField] private SettingsStepper m_StepperPrefab;
    [SerializeField] private UIScrollRect m_ScrollRect;

    [Header("Components")]
    [SerializeField] private RectTransform m_Container;
    [SerializeField] private UIInputPrompts m_Prompts;

    [Header("Vars")]
    [SerializeField] private DifficultySettingVar m_DifficultyVar;
    [SerializeField] private BoolVar m_ShowHintsVar;

    [Header("Refs")]
    [SerializeField] private BoolRef m_LockDifficultyToHard;

    [SerializeField] private HapticsEffect m_HapticsEffect;
    [SerializeField] private SoundEffect m_MasterVolumeSfx;
    [SerializeField] private SoundEffect m_MusicVolumeSfx;
    [SerializeField] private SoundEffect m_EffectsVolumeSfx;
    [SerializeField] private SoundEffect m_AmbientVolumeSfx;
    [SerializeField] private SoundEffect m_UIVolumeSfx;

    [Header("Dialogs")]
    [SerializeField] private ConfirmDialogVM m_ConfirmQuitToTitleDialog;
    private SettingsButton m_QuitControl;

    private SettingsButton m_ReloadSceneControl;
    private SettingsButton m_ReloadCampaignControl;
    private SettingsStepper m_HintControl;
    private SettingsStepper m_DifficultyControl;

    private SettingsStepper m_VSyncControl;

    /// <summary>
    /// Holds every control in creation order, so OnEnable can find the first selectable one.
    /// Dividers are not added.
    /// </summary>
    private readonly List<GameObject> m_Controls = new List<GameObject>();
    /// <summary>
    /// The last control navigated to. It is restored after the quit dialog is canceled and is the
    /// scroll target in Update.
    /// </summary>
    private GameObject m_SelectedControl;

    /// <summary>
    /// Set in OnEnable to suppress scroll reactions to its own selection. The next Update clears
    /// it.
    /// </summary>
    private bool m_PreventAutoScroll;

    /// <summary>
    /// The pending delayed resolution change. SetScreenResolution stops and replaces it, so only
    /// the latest choice is applied.
    /// </summary>
    private Coroutine m_ScreenResolutionCoroutine;

    /// <summary>
    /// The chosen resolution, which can run ahead of Settings.ScreenSize until
    /// ApplyScreenResolution copies it across.
    /// </summary>
    private Vector2Int m_ScreenResolution;

    /// <summary>
    /// A copy of m_LockDifficultyToHard taken in OnEnable. The difficulty getter, setter and
    /// editability check all read this copy, not the live reference.
    /// </summary>
    private bool m_InitialLockDifficultyToHard;


    /// <summary>
    /// Flipped by the ToggleAssists debug action, and decides whether the two restart buttons are
    /// shown.
    /// </summary>
    private bool m_CanRestart;

    #endregion

    #region Messages -----------------------------------------------------------

    protected void Awake()
    {
        // Seeds the pending resolution from the applied one, so ApplyScreenResolution does nothing
        // unless the user picks another size.
        m_ScreenResolution = Settings.ScreenSize;

        if (m_CanQuitToTitle)
        {
            m_QuitControl = AddButton("OPTIONS_QUITTOTITLE", ShowQuitToTitleDialog);
            m_ReloadSceneControl = AddButton("Restart Scene", ReloadScene);
            m_ReloadCampaignControl = AddButton("Restart From Map", ReloadCampaign);
            AddDivider();
        }

        // The order of these Add calls is the on-screen order, because each call instantiates into
        // m_Container.
        AddStepper("OPTIONS_LANGUAGE", GetLanguage, SetLanguage, GetLanguages());
        AddDivider();

        AddSlider("OPTIONS_MASTERVOLUME", GetMasterVolume, SetMasterVolume);
        AddSlider("OPTIONS_MUSICVOLUME", GetMusicVolume, SetMusicVolume);
        AddSlider("OPTIONS_AMBIENTVOLUME", GetAmbientVolume, SetAmbientVolume);
        AddSlider("OPTIONS_SFXVOLUME", GetSfxVolume, SetSfxVolume);
        AddSlider("OPTIONS_UIVOLUME", GetUIVolume, SetUIVolume);

        AddDivider();
        AddStepper("OPTIONS_HAPTICS", GetHaptics, SetHaptics, GetOffOn());

        if (m_CanEditGameplay)
        {
            AddDivider();
            // Wrapping is off, so stepping past the last difficulty does not cycle back to the
            // first.
            m_DifficultyControl = AddStepper("OPTIONS_DIFFICULTY", GetDifficulty, SetDifficulty, GetDifficulties(),
                wrap: false);
            m_HintControl = AddStepper("MISC_HINT", GetShowHint, SetShowHint, GetOffOn());
        }

        // The resolution, full-screen and vsync controls are only built where
        // Settings.IsVsyncSupported is true.
        if (Settings.IsVsyncSupported)
        {
            AddDivider();

            AddStepper("OPTIONS_SCREENRESOLUTION", GetScreenResolution, SetScreenResolution, GetScreenResolutions(),
                wrap: false);

            AddStepper("OPTIONS_FULLSCREEN", GetFullScreen, SetFullScreen, GetOffOn());

            m_VSyncControl = AddStepper("OPTIONS_VSYNC", GetVSync, SetVSync, GetOffOn());
        }

        // Confirming the dialog returns to the title screen; canceling restores selection to the
        // last navigated control.
        m_ConfirmQuitToTitleDialog
            .Ref()?.Confirmed
            ?.AddListener(ConfirmQuitToTitleDialog_Confirmed);

        m_ConfirmQuitToTitleDialog
            .Ref()?.Canceled
            ?.AddListener(ConfirmQuitToTitleDialog_Canceled);
    }

    protected void OnEnable()
    {
        // While the menu is enabled, Cancel goes back a screen. OnDisable removes the same
        // handler.
        InputManager.Instance.MiscInputActions.UI.Cancel.performed += Cancel_Performed;
        m_Prompts.Ref()?.Register(InputUIManager.Buttons.Submit, "BUTTON_SELECT");
        m_Prompts.Ref()?.Register(InputUIManager.Buttons.Cancel, "BUTTON_BACK");

        // Attempt to auto-scroll to the first option
        if (m_Controls.Any())
        {
            // The explicit OnNavigatedTo call below fires the NavigatedTo handlers. This flag
            // keeps them, and the next Update, from scrolling, so the jump to the top stands.
            m_PreventAutoScroll = true;
            m_SelectedControl = m_Controls
                .FirstOrDefault(c => SelectionHelper.CanSelect(c))
                .Ref()?.gameObject;

            SelectionHelper.SetSelected(m_SelectedControl);
            m_SelectedControl.Ref()?
                .GetComponent<UISelectable>()
                .Ref()?.OnNavigatedTo(null);

            if (m_ScrollRect != null)
            {
                // Layout is rebuilt first so the content size is current before the normalised
                // position is set; 1 is the top.
                m_ScrollRect.transform.UpdateLayout();
                m_ScrollRect.VerticalNormalisedPosition = 1;
            }
        }

        // Takes the reference's current bool. Later changes to it have no effect until the menu is
        // enabled again.
        m_InitialLockDifficultyToHard = m_LockDifficultyToHard;

        InputManager itm = InputManager.Instance;
        if (itm != null)
        {
            // While the menu is enabled, the debug map is registered so that ToggleAssists can
            // show or hide the restart buttons.
            MiscInputActions.DebugGUIActions gui = itm.MiscInputActions.DebugGUI;
            itm.RegisterActionMap(gui);
            gui.ToggleAssists.performed += InputManager_ToggleAssists;
        }
    }

    protected void OnDisable()
    {
        InputManager itm = InputManager.Instance;
        if (itm != null)
        {
            MiscInputActions.DebugGUIActions gui = itm.MiscInputActions.DebugGUI;
            itm.UnregisterActionMap(gui);
            gui.ToggleAssists.performed -= InputManager_ToggleAssists;
        }

        // Commits a resolution still waiting on its one-second delay, before the settings are
        // saved.
        ApplyScreenResolution();

        InputManager.Instance.MiscInputActions.UI.Cancel.performed -= Cancel_Performed;
        m_Prompts.Ref()?.Unregister(InputUIManager.Buttons.Submit, "BUTTON_SELECT");
        m_Prompts.Ref()?.Unregister(InputUIManager.Buttons.Cancel, "BUTTON_BACK");

        Settings.Save();
    }

    protected void Update()
    {
        // These fields are null when m_CanQuitToTitle is false, so these lines then do nothing.
        m_ReloadSceneControl.Ref()?.gameObject.SetActive(m_CanRestart);
        m_ReloadCampaignControl.Ref()?.gameObject.SetActive(m_CanRestart);

        // Interactability is recomputed every frame, so moving difficulty to Hard or above greys
        // out the hint stepper at once.
        m_HintControl.Ref()?
            .Stepper.Ref()?.Interactable.Ref()?
            .SetInteractable(IsHintSettingEditable());
        
        m_DifficultyControl.Ref()?
            .Stepper.Ref()?.Interactable.Ref()?
            .SetInteractable(IsDifficultyEditable());

        m_VSyncControl.Ref()?
            .Stepper.Ref()?.Interactable.Ref()?
            .SetInteractable(Settings.IsFullScreen);

        // With mouse and keyboard, the view drifts toward the selected control every frame. Other
        // schemes scroll once per navigation, in the NavigatedTo handler.
        if (!m_PreventAutoScroll
            && InputManager.Instance.ActiveScheme == InputManager.Scheme.MouseAndKeyboard
            && m_ScrollRect != null
            && m_SelectedControl != null)
        {
            m_ScrollRect.ScrollTowardsCentre(m_SelectedControl.GetRT());
        }

        // Cleared every frame, so the suppression from OnEnable lasts for a single Update.
        m_PreventAutoScroll = false;
    }

    #endregion

    #region Setup --------------------------------------------------------------

    private void AddDivider()
    {
        Instantiate(m_DividerPrefab, m_Container, false);
    }

    /// <summary>
    /// The button calls handler when clicked. Because it passes canSubmit true, the Submit prompt
    /// is shown when it is navigated to.
    /// </summary>
    private SettingsButton AddButton(string label, Action handler)
    {
        SettingsButton control = Instantiate(m_ButtonPrefab, m_Container, false);
        control.name = "SettingsButton: " + label;
        control.Label = label;

        Hook(control.Button, handler);

        m_Controls.Add(control.gameObject);

        return control;
    }

    /// <summary>
    /// setHandler receives the value and whether the change is final, which is false while the
    /// slider is being dragged.
    /// </summary>
    private SettingsSlider AddSlider(string label, Func<float> getHandler, Action<float, bool> setHandler)
    {
        SettingsSlider control = Instantiate(m_SliderPrefab, m_Container, false);
        control.name = "SettingsIntSlider: " + label;
        control.Label = label;

        Hook(control.Slider, getHandler, setHandler);

        m_Controls.Add(control.gameObject);

        return control;
    }

    private SettingsStepper AddStepper(
        string label,
        Func<int> getHandler,
        Action<int> setHandler,
        IReadOnlyCollection<string> values,
        bool wrap = true)
    {
        SettingsStepper control = Instantiate(m_StepperPrefab, m_Container, false);
        control.name = "SettingsIntStepper: " + label;
        control.Label = label;

        if (control.Stepper != null)
        {
            // MaxValue is set to the label count, for example 2 for the two labels from GetOffOn.
            control.Stepper.MaxValue = values.Count;
            control.Stepper.ValueLabels = values;
            control.Stepper.CanWrap = wrap;
        }

        Hook(control.Stepper, getHandler, setHandler);

        m_Controls.Add(control.gameObject);

        return control;
    }

    #endregion

    #region Data Binding -------------------------------------------------------

    private void ConfirmQuitToTitleDialog_Confirmed(ConfirmDialogVM dialog)
    {
        SceneLoadManager.Instance.ShowLoadingScreen();
        SaveManager.Instance.ResetGame();
        SceneLoadManager.Instance.LoadTitle();
    }

    private void ConfirmQuitToTitleDialog_Canceled(ConfirmDialogVM dialog)
        => SelectionHelper.SetSelected(m_SelectedControl);

    // ReSharper disable once UnusedParameter.Local
    private void Cancel_Performed(InputAction.CallbackContext context)
        => UIScreenManager.Instance.GoBack();

    /// <summary>
    /// Toggles the visibility of the restart buttons and moves selection to the quit button. It
    /// passes null when that button was never created.
    /// </summary>
    private void InputManager_ToggleAssists(InputAction.CallbackContext obj)
    {
        m_CanRestart = !m_CanRestart;
        SelectionHelper.SetSelected(m_QuitControl.Ref()?.gameObject);
    }

    private string[] GetOffOn()
        => new[] {"OPTIONS_OFF", "OPTIONS_ON"};

    private string[] GetDifficulties()
        => new[] {"OPTIONS_DIFFICULTY1", "OPTIONS_DIFFICULTY2", "OPTIONS_DIFFICULTY3"};

    private string[] GetLanguages()
    {
        // Builds localisation keys from language names; for example, a language whose ToString is
        // French gives LANGUAGE_FRENCH. The order follows AvailableLanguages, so stepper indices
        // match GetLanguage and SetLanguage.
        return Settings.AvailableLanguages
            .Select(l => "LANGUAGE_" + l.ToString().ToUpper())
            .ToArray();
    }

    private string[] GetScreenResolutions()
        => Settings.AvailableResolutions
            .Select(r => string.Format("{0} x {1}", r.x, r.y))
            .ToArray();

    #endregion

    #region Hooking Methods ----------------------------------------------------

    private void Hook(UIButton button, Action handler)
    {
        if (button != null)
        {
            button.Ref().Clicked?.AddListener(() => handler?.Invoke());

            Hook(button.Ref()?.Selectable, true);
        }
    }

    private void Hook(UIStepper stepper, Func<int> getter, Action<int> setter)
    {
        if (stepper != null)
        {
            // The initial value is written before subscribing, so this handler never passes it
            // back into the setter.
            stepper.Value = getter();
            stepper.ValueChanged += (_, value) => setter(value);

            Hook(stepper.GetComponent<UISelectable>(), false);
        }
    }

    private void Hook(UISlider slider, Func<float> getter, Action<float, bool> setter)
    {
        if (slider != null)
        {
            slider.Value = getter();
            // isDragging is inverted into the setter's isFinished flag, so the volume sounds play
            // once when a drag ends, not on every step of it.
            slider.ValueChanged += (_, value, isDragging) => setter(value, !isDragging);

            Hook(slider.GetComponent<UISelectable>(), false);
        }
    }

    private void Hook(UISelectable selectable, bool canSubmit)
    {
        if (selectable != null)
        {
            // Records the last navigated control and shows the Submit prompt only for controls
            // hooked with canSubmit true.
            selectable.NavigatedTo += s =>
            {
                m_SelectedControl = s.gameObject;
                m_Prompts.Ref()?.SetVisible(InputUIManager.Buttons.Submit, canSubmit);

                if (!m_PreventAutoScroll
                    && InputManager.Instance.ActiveScheme != InputManager.Scheme.MouseAndKeyboard
                    && m_ScrollRect != null)
                {
                    m_ScrollRect.EnsureVisibility(selectable.GetRT(), 200f, 0.3f);
                }
            };
        }
    }

    #endregion

    #region Handlers -----------------------------------------------------------

    /// <summary>
    /// Follows the same loading-screen, reset and load order as quitting to title, but ends in
    /// LoadReloadFromCampaign.
    /// </summary>
    private void ReloadCampaign()
    {
        SceneLoadManager.Instance.ShowLoadingScreen();
        SaveManager.Instance.ResetGame();
        SceneLoadManager.Instance.LoadReloadFromCampaign();
    }

    private void ReloadScene()
    {
        SceneLoadManager.Instance.ShowLoadingScreen();
        SaveManager.Instance.ResetGame();
        SceneLoadManager.Instance.LoadReloadFromScene();
    }

    private void ShowQuitToTitleDialog() => m_ConfirmQuitToTitleDialog.Ref()?.Show();

    #endregion

    #region Getters & Setters --------------------------------------------------

    /// <summary>
    /// Returns -1 when Settings.Language is not in AvailableLanguages.
    /// </summary>
    private int GetLanguage() => Settings.AvailableLanguages.ToList().IndexOf(Settings.Language);

    /// <summary>
    /// An index out of range falls back to the default value of the element type.
    /// </summary>
    private void SetLanguage(int value)
        => Settings.Language = Settings.AvailableLanguages.ToList().ElementAtOrDefault(value);

    private float GetMasterVolume() => Settings.MasterVolume;

    /// <summary>
    /// The volume is applied on every change, including mid-drag. The preview sound plays only once
    /// the change is final.
    /// </summary>
    private void SetMasterVolume(float value, bool isFinished)
    {
        Settings.MasterVolume = value;

        if (isFinished)
        {
            m_MasterVolumeSfx.Ref()?.Play();
        }
    }

    private float GetMusicVolume() => Settings.MusicVolume;

    private void SetMusicVolume(float value, bool isFinished)
    {
        Settings.MusicVolume = value;
        if (isFinished)
        {
            m_MusicVolumeSfx.Ref()?.Play();
        }
    }

    private float GetAmbientVolume() => Settings.AmbientVolume;

    private void SetAmbientVolume(float value, bool isFinished)
    {
        Settings.AmbientVolume = value;
        if (isFinished)
        {
            m_AmbientVolumeSfx.Ref()?.Play();
        }
    }

    private float GetSfxVolume() => Settings.SfxVolume;

    private void SetSfxVolume(float value, bool isFinished)
    {
        Settings.SfxVolume = value;
        if (isFinished)
        {
            m_EffectsVolumeSfx.Ref()?.Play();
        }
    }

    private float GetUIVolume() => Settings.UIVolume;

    private void SetUIVolume(float value, bool isFinished)
    {
        Settings.UIVolume = value;
        if (isFinished)
        {
            m_UIVolumeSfx.Ref()?.Play();
        }
    }

    /// <summary>
    /// Steppers work in indices, so the bool maps to 0 for OPTIONS_OFF and 1 for OPTIONS_ON,
    /// matching the order of GetOffOn.
    /// </summary>
    private int GetHaptics() => Settings.IsHapticsEnabled ? 1 : 0;

    private void SetHaptics(int value)
    {
        bool hapticValue = value != 0;
        Settings.IsHapticsEnabled = hapticValue;
        // Turning haptics on plays the sample effect; turning them off plays nothing.
        if (hapticValue && m_HapticsEffect != null)
        {
            HapticsManager.Instance.Play(m_HapticsEffect);
        }
    }

    /// <summary>
    /// Reads Hard while locked. Otherwise it reads the variable's value, or Normal when no variable
    /// is assigned.
    /// </summary>
    private int GetDifficulty()
        => m_InitialLockDifficultyToHard
            ? (int) DifficultySetting.Hard
            : (int?) m_DifficultyVar.Ref()?.value ?? (int) DifficultySetting.Normal;

    private void SetDifficulty(int value)
    {
        if (m_DifficultyVar != null)
        {
            // While locked, any stepper value is overridden to Hard.
            m_DifficultyVar.value = m_InitialLockDifficultyToHard
                ? DifficultySetting.Hard
                : (DifficultySetting) value;
        }
        
        // A change of difficulty can force hints off, so the hint stepper is refreshed from
        // GetShowHint.
        m_HintControl.Ref()?
            .Stepper.Ref()?
            .Set(GetShowHint(), false);
    }

    private bool IsDifficultyEditable() => !m_InitialLockDifficultyToHard;
    
    private int GetShowHint()
    {
        // At Hard or above, hints read as off whatever m_ShowHintsVar holds. A missing hints
        // variable also reads as off.
        if (m_DifficultyVar != null
            && m_DifficultyVar.value >= DifficultySetting.Hard)
        {
            return 0;
        }
        
        return m_ShowHintsVar.Ref()?.value == true ? 1 : 0;
    }

    private void SetShowHint(int value)
    {
        // Writes are ignored at Hard or above, so the stored hint preference survives a visit to
        // Hard.
        if (m_ShowHintsVar != null && IsHintSettingEditable())
        {
            m_ShowHintsVar.value = value != 0;
        }
    }

    private bool IsHintSettingEditable()
    {
        if (m_DifficultyVar != null
            && m_DifficultyVar.value >= DifficultySetting.Hard)
        {
            return false;
        }

        return true;
    }
    
    private int GetScreenResolution()
        => Settings.GetScreenResolutionID(m_ScreenResolution);

    private void SetScreenResolution(int value)
    {
        Vector2Int resolutionAtIndex = Settings.AvailableResolutions.ElementAtOrDefault(value);
        m_ScreenResolution = resolutionAtIndex;

        // Restarting the delay means rapid stepping applies only the last resolution, one
        // real-time second after the final change.
        if (m_ScreenResolutionCoroutine != null)
        {
            StopCoroutine(m_ScreenResolutionCoroutine);
            m_ScreenResolutionCoroutine = null;
        }

        m_ScreenResolutionCoroutine = StartCoroutine(SetScreenResolution_Coroutine(resolutionAtIndex));
    }
    
    private int GetFullScreen()
        => Settings.IsFullScreen ? 1 : 0;

    private void SetFullScreen(int value)
    {
        // Commits any pending resolution before the full-screen flag changes.
        ApplyScreenResolution();
        
        Settings.IsFullScreen = value > 0;
    }
    
    private int GetVSync()
        => Settings.IsVsync ? 1 : 0;

    private void SetVSync(int value)
        => Settings.IsVsync = value > 0;

    #endregion
    
    #region Utility Methods --------------------------------------------------
    
    private void ApplyScreenResolution()
    {
        // Skips the write when nothing changed, so repeated calls from OnDisable, SetFullScreen
        // and the coroutine do not reassign ScreenSize.
        if (Settings.ScreenSize != m_ScreenResolution)
        {
            Settings.ScreenSize = m_ScreenResolution;
        }
    }

    private IEnumerator SetScreenResolution_Coroutine(Vector2Int resolution)
    {
        // The wait uses real time, so the delay still passes when the time scale is zero.
        yield return new WaitForSecondsRealtime(1);
        ApplyScreenResolution();
    }
    
    #endregion
}
