// Tests of the game's screens, run on the engine stand-in: screens are made in code as a loaded scene holds them,
// and input goes in through the event system or the input stand-in.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

[Collection("Engine")]
public class ScreensTests
{
    /// <summary>Sets a serialised field, as the engine does when it loads a scene.</summary>
    static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static T Add<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>The input manager asset as the engine loads it from Resources, set up at start-up as the engine does.</summary>
    static InputManager StartInputManager()
    {
        var manager = InputManager.Instance;
        if (manager == null)
        {
            manager = ScriptableObject.CreateInstance<InputManager>();
            foreach (var flag in new[] { "m_BlockGameplayInput", "m_BlockInputForDebug", "m_BlockInputForPause", "m_BlockInputForLoading" })
                Set(manager, flag, ScriptableObject.CreateInstance<BoolVar>());
            Set(manager, "m_AllowControlSchemeSwitching", true);
            manager.Reload();
            Resources.Register("Input Manager", manager);
        }
        typeof(InputManager).GetMethod("InitializeInputManager", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        return InputManager.Instance;
    }

    /// <summary>A saved UIAnimations holds empty effect lists where a new one holds none.</summary>
    static void Loaded(UIAnimations animations)
    {
        foreach (var name in new[] { "m_States", "m_Actions" })
            foreach (var data in (IEnumerable)typeof(UIAnimations).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animations))
                foreach (var f in data.GetType().GetFields().Where(f => f.FieldType.IsArray && f.GetValue(data) == null))
                    f.SetValue(data, Array.CreateInstance(f.FieldType.GetElementType(), 0));
    }

    /// <summary>A scene's UI root: the event system, the screen manager and a canvas, with the input manager started.
    /// The canvas stays inactive while the test fills it, as a scene is loaded before its objects wake; Run wakes it.</summary>
    static Canvas StartUI()
    {
        EngineLoop.Reset();
        StartInputManager();
        Add<EventSystem>("EventSystem").gameObject.AddComponent<RegisterUIInput>();
        Add<UIScreenManager>("UIScreenManager");
        var canvas = Add<Canvas>("Canvas");
        canvas.gameObject.SetActive(false);
        return canvas;
    }

    /// <summary>Wakes the scene and runs its first frames, till the panels have registered.</summary>
    static void Run(Canvas canvas)
    {
        canvas.gameObject.SetActive(true);
        EngineLoop.RunFrame();
        EngineLoop.RunFrame();
    }

    static T Panel<T>(string id, Component parent) where T : UIBasePanel
    {
        var panel = Add<T>(id, parent);
        Set(panel, "m_PanelID", id);
        Loaded(panel.GetComponent<UIAnimations>());
        return panel;
    }

    static UIButton Button(string name, Component parent)
    {
        var button = Add<UIButton>(name, parent);
        Loaded(button.gameObject.GetComponent<UIAnimations>() ?? button.gameObject.AddComponent<UIAnimations>());
        return button;
    }

    [Fact]
    public void ConfirmDialog_RaisesConfirmedOrCancelledAndCloses()
    {
        var canvas = StartUI();
        var dialog = Panel<UIDialog>("Confirm", canvas);
        var confirm = Button("Yes", dialog);
        var cancel = Button("No", dialog);
        var vm = dialog.gameObject.AddComponent<ConfirmDialogVM>();
        Set(vm, "m_Dialog", dialog);
        Set(vm, "m_ConfirmButton", confirm);
        Set(vm, "m_CancelButton", cancel);
        int confirmed = 0, cancelled = 0;
        vm.Confirmed.AddListener(d => confirmed++);
        vm.Canceled.AddListener(d => cancelled++);
        Run(canvas);

        vm.Show();
        EngineLoop.RunSeconds(0.5f);
        Assert.Same(dialog, UIScreenManager.Instance.CurrentDialog);
        // Focus puts the selection on the confirm button; submit presses it.
        Assert.Same(confirm.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal((1, 0), (confirmed, cancelled));
        Assert.Null(UIScreenManager.Instance.CurrentDialog);
        Assert.False(dialog.IsShown);

        vm.Show();
        EngineLoop.RunSeconds(0.5f);
        EventSystem.current.SetSelectedGameObject(cancel.gameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal((1, 1), (confirmed, cancelled));
        Assert.Null(UIScreenManager.Instance.CurrentDialog);
    }

    /// <summary>A hint asset with the given control rows for the keyboard and the gamepad, and a glossary.</summary>
    static HintUIState Hint(int keyboardRows, int gamepadRows)
    {
        var hint = ScriptableObject.CreateInstance<HintUIState>();
        var controlsType = typeof(HintUIState).GetNestedType("SchemeControls", BindingFlags.NonPublic);
        var controls = Array.CreateInstance(controlsType, 2);
        foreach (var (i, scheme, rows) in new[] { (0, InputManager.Scheme.MouseAndKeyboard, keyboardRows), (1, InputManager.Scheme.Gamepad, gamepadRows) })
        {
            var c = Activator.CreateInstance(controlsType);
            Set(c, "m_Scheme", scheme);
            var list = new HintUIState.InputRow[rows];
            for (int r = 0; r < rows; r++) { list[r] = new HintUIState.InputRow(); Set(list[r], "m_Label", scheme + " " + r); }
            Set(c, "m_Rows", list);
            controls.SetValue(c, i);
        }
        Set(hint, "m_Controls", controls);
        Set(hint, "m_Glossaries", new[] { "GLOSSARY_FALSE_SHUFFLE" });
        return hint;
    }

    static UIInputPrompts Prompts(string name, Component parent)
    {
        var prompts = Add<UIInputPrompts>(name, parent);
        var template = Add<UIInputPrompt>("Prompt", prompts);
        template.gameObject.SetActive(false);
        Set(prompts, "m_Template", template);
        return prompts;
    }

    [Fact]
    public void HintMenu_ListsTheControlsOfTheCurrentInputAndOpensThem()
    {
        var canvas = StartUI();
        var binding = Add<HintBinding>("Technique", canvas);
        Set(binding, "m_State", Hint(keyboardRows: 2, gamepadRows: 3));
        var menu = Add<HintMenuVM>("HintMenu", canvas);
        var controls = Add<HintControlsVM>("Controls", menu);
        var showable = controls.gameObject.AddComponent<UIShowable>();
        Loaded(showable.GetComponent<UIAnimations>() ?? showable.gameObject.AddComponent<UIAnimations>());
        Set(controls, "m_Showable", showable);
        var row = Add<HintInputRowVM>("Row", Add<RectTransform>("Rows", controls));
        row.gameObject.SetActive(false);
        Set(controls, "m_InputItemTemplate", row);
        var controlsButton = Button("ControlsButton", menu);
        Set(menu, "m_Controls", controls);
        Set(menu, "m_ControlsButton", controlsButton);
        Set(menu, "m_ShowPanelsPrompts", Prompts("ShowPanelsPrompts", menu));
        Set(menu, "m_BackPrompts", Prompts("BackPrompts", menu));
        Run(canvas);
        int Rows() => row.transform.parent.Cast<Transform>().Count(t => t.gameObject.activeSelf);

        Assert.Equal(2, Rows());
        Assert.True(controlsButton.gameObject.activeSelf);
        Assert.False(showable.IsShown);
        EventSystem.current.SetSelectedGameObject(controlsButton.gameObject);
        EventSystem.current.Submit();
        Assert.True(showable.IsShown);
        Assert.False(controlsButton.gameObject.activeSelf);

        // On the gamepad the list follows the scheme, and West opens the controls from the main view.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            EngineLoop.RunFrame();
            Assert.Equal(3, Rows());
            menu.SetTechnique(HintBinding.Current);
            Assert.False(showable.IsShown);
            pad.Press(GamepadButton.West);
            EngineLoop.RunFrame();
            Assert.True(showable.IsShown);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }

    /// <summary>An entry template; its colour tells its copies apart.</summary>
    static CreditsItemVM CreditsTemplate(string name, Component parent, Color colour)
    {
        var item = Add<CreditsItemVM>(name, parent);
        var text = item.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        text.color = colour;
        Set(item, "m_Text", text);
        item.gameObject.SetActive(false);
        return item;
    }

    [Fact]
    public void CreditsCrawl_FillsTheListFromItsTextLineByLine()
    {
        var canvas = StartUI();
        var crawl = Add<CreditsCrawl>("Credits", canvas);
        var scroll = Add<UnityEngine.UI.ScrollRect>("Scroll", crawl);
        var viewport = Add<RectTransform>("Viewport", scroll);
        var content = Add<RectTransform>("Content", viewport);
        Set(scroll, "m_Viewport", viewport);
        Set(scroll, "m_Content", content);
        Set(crawl, "m_ScrollRect", scroll);
        Set(crawl, "m_Content", content);
        Set(crawl, "m_TitleTemplate", CreditsTemplate("Title", content, Color.red));
        Set(crawl, "m_HeaderTemplate", CreditsTemplate("Header", content, Color.green));
        Set(crawl, "m_RoleTemplate", CreditsTemplate("Role", content, Color.blue));
        Set(crawl, "m_NameTemplate", CreditsTemplate("Name", content, Color.white));
        Set(crawl, "m_CreditsList", new TextAsset("**The Game\n// not shown\n*Programming\n!Lead\nAda\n\nGrace"));
        Run(canvas);

        var entries = content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<CreditsItemVM>()).ToList();
        Assert.Equal(new[] { "The Game", "Programming", "Lead", "Ada", "", "Grace" },
            entries.Select(e => e.GetComponent<TMPro.TMP_Text>().text));
        // Each line is copied from the template its mark names: ** title, * header, ! role, else a name.
        Assert.Equal(new[] { Color.red, Color.green, Color.blue, Color.white, Color.white, Color.white },
            entries.Select(e => e.GetComponent<TMPro.TMP_Text>().color));
    }
}
