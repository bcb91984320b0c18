/*
 * Hint menu showing the current hint's instructions. The player can open either a controls panel
 * or a glossary panel, one at a time, through buttons or the West and North actions, and close it
 * with Back or Cancel. m_Mode records which panel is open. SyncButtons derives the visibility of
 * every button and prompt from the mode and from what the hint offers for the active scheme. On
 * enable the menu loads HintBinding.Current and hooks the UI actions, and it unhooks them on
 * disable.
 */
using UI;
using UnityEngine;
using UnityEngine.InputSystem;

public class HintMenuVM : MonoBehaviour
{
    /// <summary>
    /// None means no panel is open and only the instructions are showing.
    /// </summary>
    private enum Modes
    {
        None = 0,
        Controls = 1,
        Glossary = 2,

    }

    [SerializeField] private HintInstructionsVM m_Instructions;
    [SerializeField] private HintControlsVM m_Controls;
    [SerializeField] private HintGlossaryVM m_Glossary;
    [SerializeField] private UIButton m_ControlsButton;
    [SerializeField] private UIButton m_GlossaryButton;
    [SerializeField] private UIButton m_BackButton;
    [SerializeField] private GameObject m_ExitButton;
    [SerializeField] private UIInputPrompts m_ShowPanelsPrompts;
    [SerializeField] private UIInputPrompts m_BackPrompts;

    private HintUIState m_Technique;

    private Modes m_Mode;

    private const string TEXT_BACK = "BUTTON_BACK";
    private const string TEXT_CONTROLS = "BUTTON_CONTROLS";
    private const string TEXT_GLOSSARY = "BUTTON_GLOSSARY";
    private const InputUIManager.Buttons BUTTON_CONTROLS = InputUIManager.Buttons.West;
    private const InputUIManager.Buttons BUTTON_GLOSSARY = InputUIManager.Buttons.North;
    private const InputUIManager.Buttons BUTTON_BACK = InputUIManager.Buttons.Cancel;

    protected void Start()
    {
        HidePanels(true);

        m_ControlsButton.Ref()?.Clicked.AddListener(ControlsButton_Clicked);
        m_GlossaryButton.Ref()?.Clicked.AddListener(GlossaryButton_Clicked);
        m_BackButton.Ref()?.Clicked.AddListener(BackButton_Clicked);
        
        // The back prompts list only Cancel. The panel prompts list West, North and Cancel, and
        // SyncButtons later toggles the West and North entries.
        m_BackPrompts.Register(InputUIManager.Buttons.Cancel, TEXT_BACK);

        m_ShowPanelsPrompts.Register(InputUIManager.Buttons.West, TEXT_CONTROLS);
        m_ShowPanelsPrompts.Register(InputUIManager.Buttons.North, TEXT_GLOSSARY);
        m_ShowPanelsPrompts.Register(InputUIManager.Buttons.Cancel, TEXT_BACK);

        SyncButtons();
    }

    protected void OnEnable()
    {
        // Reading the binding on each enable makes a reopened menu reflect the hint bound at that
        // moment, with mode reset to None.
        SetTechnique(HintBinding.Current);

        InputManager.Instance.MiscInputActions.UI.North.performed += North_Performed;
        InputManager.Instance.MiscInputActions.UI.West.performed += West_Performed;
        InputManager.Instance.MiscInputActions.UI.Cancel.performed += Cancel_Performed;
    }

    protected void OnDisable()
    {
        InputManager.Instance.MiscInputActions.UI.North.performed -= North_Performed;
        InputManager.Instance.MiscInputActions.UI.West.performed -= West_Performed;
        InputManager.Instance.MiscInputActions.UI.Cancel.performed -= Cancel_Performed;

        // While a panel is open SyncButtons hides the exit button, so it is restored here when the
        // menu goes away.
        m_ExitButton.Ref()?.SetActive(true);
    }

    public void SetTechnique(HintUIState technique)
    {
        m_Technique = technique;
        m_Mode = Modes.None;

        m_Instructions.Ref()?.SetState(technique);
        m_Controls.Ref()?.SetState(technique);
        m_Glossary.Ref()?.SetState(technique);

        HidePanels(true);
    }

    private void ShowGlossary()
    {
        // With no technique or no glossary nothing changes, and the mode stays None.
        if (m_Technique.Ref()?.HasGlossary ?? false)
        {
            m_Mode = Modes.Glossary;

            m_Controls.Ref()?.SetVisible(false);
            m_Glossary.Ref()?.SetVisible(true);

            SyncButtons();
        }
    }

    private void ShowControls()
    {
        // Controls are checked against the active scheme, so the controls panel can be available
        // under one scheme and not another.
        if (m_Technique.Ref()?.HasControls(InputManager.Instance.ActiveScheme) ?? false)
        {
            m_Mode = Modes.Controls;

            m_Controls.Ref()?.SetVisible(true);
            m_Glossary.Ref()?.SetVisible(false);

            SyncButtons();
        }
    }

    private void HidePanels(bool immediately = false)
    {
        m_Mode = Modes.None;

        m_Controls.Ref()?.Hide(immediately);
        m_Glossary.Ref()?.Hide(immediately);

        SyncButtons();
    }

    private void SyncButtons()
    {
        bool inMenu = m_Mode != Modes.None;
        bool hasControls = m_Technique.Ref()?.HasControls(InputManager.Instance.ActiveScheme) ?? false;
        bool hasGlossary = m_Technique.Ref()?.HasGlossary ?? false;

        // For example, with controls open, inMenu is true, so both show flags are false, Back is
        // shown and Exit is hidden.
        bool showControlsButton = !inMenu & hasControls;
        bool showGlossaryButton = !inMenu & hasGlossary;

        m_ControlsButton.Ref()?.gameObject.SetActive(showControlsButton);
        m_GlossaryButton.Ref()?.gameObject.SetActive(showGlossaryButton);
        m_BackButton.Ref()?.gameObject.SetActive(inMenu);
        m_ExitButton.Ref()?.SetActive(!inMenu);

        m_ShowPanelsPrompts.SetVisible(InputUIManager.Buttons.West, showControlsButton);
        m_ShowPanelsPrompts.SetVisible(InputUIManager.Buttons.North, showGlossaryButton);
        // The whole panel-prompt object is hidden when neither the West entry nor the North entry
        // is visible.
        m_ShowPanelsPrompts.Ref()?.gameObject.SetActive(showControlsButton | showGlossaryButton);

        m_BackPrompts.Ref()?.gameObject.SetActive(inMenu);
    }

    private void ControlsButton_Clicked()
    {
        // These mode checks make the open actions do nothing while a panel is already open.
        if(m_Mode == Modes.None)
        {
            ShowControls();
        }
    }

    private void GlossaryButton_Clicked()
    {
        if (m_Mode == Modes.None)
        {
            ShowGlossary();
        }
    }

    private void BackButton_Clicked()
    {
        if (m_Mode != Modes.None)
        {
            HidePanels();
        }
    }

    private void North_Performed(InputAction.CallbackContext context)
    {
        if(m_Mode == Modes.None)
        {
            ShowGlossary();
        }
    }

    private void West_Performed(InputAction.CallbackContext context)
    {
        if (m_Mode == Modes.None)
        {
            ShowControls();
        }
    }

    private void Cancel_Performed(InputAction.CallbackContext context)
    {
        // Cancel closes an open panel first; only when no panel is open does it go back a screen.
        if(m_Mode != Modes.None)
        {
            HidePanels();
        }
        else
        {
            UIScreenManager.Instance.GoBack();
        }
    }
}
