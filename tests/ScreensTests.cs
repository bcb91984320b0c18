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

/// <summary>
/// This class shares the xUnit collection of the input tests, so neither runs alongside the other
/// over the same engine state.
/// </summary>
[Collection("Engine")]
public class ScreensTests
{
    /// <summary>
    /// Every helper below builds on this one: each component gets a new object of its own, which is
    /// optionally a child of another component's object.
    /// </summary>
    static T Add<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>A saved UIAnimations holds empty effect lists where a new one holds none.</summary>
    static void Loaded(UIAnimations animations)
    {
        // Walks each element of the private m_States and m_Actions lists and gives each public
        // array field that is still null a zero-length array of its element type. Code reading
        // those lists then finds them as a saved asset has them.
        foreach (var name in new[] { "m_States", "m_Actions" })
            foreach (var data in (IEnumerable)typeof(UIAnimations).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(animations))
                foreach (var f in data.GetType().GetFields().Where(f => f.FieldType.IsArray && f.GetValue(data) == null))
                    f.SetValue(data, Array.CreateInstance(f.FieldType.GetElementType(), 0));
    }

    /// <summary>A scene's UI root: the event system, the screen manager and a canvas, after the game's start-up with the managers' assets.
    /// The canvas stays inactive while the test fills it, as a scene is loaded before its objects wake; Run wakes it.</summary>
    static Canvas StartUI()
    {
        TestKit.Started();
        Add<EventSystem>("EventSystem").gameObject.AddComponent<RegisterUIInput>();
        Add<UIScreenManager>("UIScreenManager");
        var canvas = Add<Canvas>("Canvas");
        // The canvas is inactive so that panels added under it, with fields set by reflection,
        // wake only in Run, after they are filled.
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
        // The id is both the object's name and m_PanelID, the key that ShowScreen, ShowDialog and
        // CloseScreen take, as ShowDialog("Next") below shows.
        TestKit.Set(panel, "m_PanelID", id);
        // The panel object must already hold a UIAnimations, because Loaded reads its instance
        // fields; Button below adds one where it is missing.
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
        // The view model is wired through private fields, and Run comes after, so it wakes with
        // those fields set.
        var vm = dialog.gameObject.AddComponent<ConfirmDialogVM>();
        TestKit.Set(vm, "m_Dialog", dialog);
        TestKit.Set(vm, "m_ConfirmButton", confirm);
        TestKit.Set(vm, "m_CancelButton", cancel);
        int confirmed = 0, cancelled = 0;
        vm.Confirmed.AddListener(d => confirmed++);
        vm.Canceled.AddListener(d => cancelled++);
        Run(canvas);

        vm.Show();
        // Half a second of frames lets the dialog finish opening before the checks.
        EngineLoop.RunSeconds(0.5f);
        Assert.Same(dialog, UIScreenManager.Instance.CurrentDialog);
        // Focus puts the selection on the confirm button; submit presses it.
        Assert.Same(confirm.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(0.5f);
        // The tuple compares both counters at once: one confirm and no cancel.
        Assert.Equal((1, 0), (confirmed, cancelled));
        Assert.Null(UIScreenManager.Instance.CurrentDialog);
        Assert.False(dialog.IsShown);

        vm.Show();
        EngineLoop.RunSeconds(0.5f);
        // The selection is moved by hand to the cancel button, so the same Submit now presses it.
        EventSystem.current.SetSelectedGameObject(cancel.gameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal((1, 1), (confirmed, cancelled));
        Assert.Null(UIScreenManager.Instance.CurrentDialog);
    }

    [Fact]
    public void ConfirmDialog_ListenerShowingAnotherDialogLeavesThatDialogOpen()
    {
        var canvas = StartUI();
        var dialog = Panel<UIDialog>("Confirm", canvas);
        var confirm = Button("Yes", dialog);
        var next = Panel<UIDialog>("Next", canvas);
        var vm = dialog.gameObject.AddComponent<ConfirmDialogVM>();
        TestKit.Set(vm, "m_Dialog", dialog);
        TestKit.Set(vm, "m_ConfirmButton", confirm);
        // The listener opens another dialog while the confirm dialog is closing, so the test
        // checks that the close does not undo the new one.
        vm.Confirmed.AddListener(d => UIScreenManager.Instance.ShowDialog("Next"));
        Run(canvas);

        vm.Show();
        EngineLoop.RunSeconds(0.5f);
        EventSystem.current.Submit();
        // A full second covers the first dialog closing and the second one opening.
        EngineLoop.RunSeconds(1f);
        Assert.Same(next, UIScreenManager.Instance.CurrentDialog);
        Assert.True(next.IsShown);
        Assert.False(dialog.IsShown);
    }

    /// <summary>A hint asset with the given control rows for the keyboard and the gamepad, and a glossary.</summary>
    static HintUIState Hint(int keyboardRows, int gamepadRows)
    {
        var hint = ScriptableObject.CreateInstance<HintUIState>();
        // SchemeControls is private and nested, so its instances and the array that holds them are
        // made through reflection rather than typed code.
        var controlsType = typeof(HintUIState).GetNestedType("SchemeControls", BindingFlags.NonPublic);
        var controls = Array.CreateInstance(controlsType, 2);
        foreach (var (i, scheme, rows) in new[] { (0, InputManager.Scheme.MouseAndKeyboard, keyboardRows), (1, InputManager.Scheme.Gamepad, gamepadRows) })
        {
            var c = Activator.CreateInstance(controlsType);
            TestKit.Set(c, "m_Scheme", scheme);
            var list = new HintUIState.InputRow[rows];
            // Rows are labelled by scheme and index through the enum's ToString; for example, the
            // third gamepad row reads "Gamepad 2".
            for (int r = 0; r < rows; r++) { list[r] = new HintUIState.InputRow(); TestKit.Set(list[r], "m_Label", scheme + " " + r); }
            TestKit.Set(c, "m_Rows", list);
            controls.SetValue(c, i);
        }
        TestKit.Set(hint, "m_Controls", controls);
        TestKit.Set(hint, "m_Glossaries", new[] { "GLOSSARY_FALSE_SHUFFLE" });
        return hint;
    }

    static UIInputPrompts Prompts(string name, Component parent)
    {
        var prompts = Add<UIInputPrompts>(name, parent);
        // The prompt template is a child of the prompts object and stays inactive; the hint menu
        // and the save slots screen both use this helper.
        var template = Add<UIInputPrompt>("Prompt", prompts);
        template.gameObject.SetActive(false);
        TestKit.Set(prompts, "m_Template", template);
        return prompts;
    }

    [Fact]
    public void HintMenu_ListsTheControlsOfTheCurrentInputAndOpensThem()
    {
        var canvas = StartUI();
        // HintBinding carries the hint asset, with 2 keyboard rows and 3 gamepad rows;
        // HintBinding.Current is handed to SetTechnique further down.
        var binding = Add<HintBinding>("Technique", canvas);
        TestKit.Set(binding, "m_State", Hint(keyboardRows: 2, gamepadRows: 3));
        var menu = Add<HintMenuVM>("HintMenu", canvas);
        var controls = Add<HintControlsVM>("Controls", menu);
        var showable = controls.gameObject.AddComponent<UIShowable>();
        // The controls view is a UIShowable, which gets its own UIAnimations when it has none.
        Loaded(showable.GetComponent<UIAnimations>() ?? showable.gameObject.AddComponent<UIAnimations>());
        TestKit.Set(controls, "m_Showable", showable);
        var row = Add<HintInputRowVM>("Row", Add<RectTransform>("Rows", controls));
        // The row template is inactive and sits in its own Rows container, so Rows() counts only
        // the active copies beside it, never the template itself.
        row.gameObject.SetActive(false);
        TestKit.Set(controls, "m_InputItemTemplate", row);
        var controlsButton = Button("ControlsButton", menu);
        TestKit.Set(menu, "m_Controls", controls);
        TestKit.Set(menu, "m_ControlsButton", controlsButton);
        TestKit.Set(menu, "m_ShowPanelsPrompts", Prompts("ShowPanelsPrompts", menu));
        TestKit.Set(menu, "m_BackPrompts", Prompts("BackPrompts", menu));
        Run(canvas);
        int Rows() => row.transform.parent.Cast<Transform>().Count(t => t.gameObject.activeSelf);

        // On the keyboard scheme there are two rows, the keyboard count given to Hint.
        Assert.Equal(2, Rows());
        Assert.True(controlsButton.gameObject.activeSelf);
        Assert.False(showable.IsShown);
        EventSystem.current.SetSelectedGameObject(controlsButton.gameObject);
        // Submit acts at once, without running a frame: the controls view shows and its button
        // hides.
        EventSystem.current.Submit();
        Assert.True(showable.IsShown);
        Assert.False(controlsButton.gameObject.activeSelf);

        // On the gamepad the list follows the scheme, and West opens the controls from the main view.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            EngineLoop.RunFrame();
            // One frame after the scheme change, the list is rebuilt with the three gamepad rows.
            Assert.Equal(3, Rows());
            // Setting the technique again returns the menu to its main view with the controls
            // hidden, which is the state West is checked from.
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
        TestKit.Set(item, "m_Text", text);
        // The template is inactive, so only the entries copied from it are active.
        item.gameObject.SetActive(false);
        return item;
    }

    /// <summary>The credits crawl with its scroll view, one template per kind of line, and its text.</summary>
    static CreditsCrawl Crawl(Component parent, string credits)
    {
        var crawl = Add<CreditsCrawl>("Credits", parent);
        // Scroll/Viewport/Content is the path that the credits test looks up with Find.
        var scroll = Add<UnityEngine.UI.ScrollRect>("Scroll", crawl);
        var viewport = Add<RectTransform>("Viewport", scroll);
        var content = Add<RectTransform>("Content", viewport);
        // The scroll view and the crawl both point at the same Content, where the templates and
        // the entries sit side by side.
        TestKit.Set(scroll, "m_Viewport", viewport);
        TestKit.Set(scroll, "m_Content", content);
        TestKit.Set(crawl, "m_ScrollRect", scroll);
        TestKit.Set(crawl, "m_Content", content);
        // The four templates differ only in colour: title red, header green, role blue and name
        // white.
        TestKit.Set(crawl, "m_TitleTemplate", CreditsTemplate("Title", content, Color.red));
        TestKit.Set(crawl, "m_HeaderTemplate", CreditsTemplate("Header", content, Color.green));
        TestKit.Set(crawl, "m_RoleTemplate", CreditsTemplate("Role", content, Color.blue));
        TestKit.Set(crawl, "m_NameTemplate", CreditsTemplate("Name", content, Color.white));
        TestKit.Set(crawl, "m_CreditsList", new TextAsset(credits));
        return crawl;
    }

    [Fact]
    public void CreditsCrawl_FillsTheListFromItsTextLineByLine()
    {
        var canvas = StartUI();
        // The "// not shown" line gives no entry, and the blank line gives an empty name entry, so
        // seven lines of text yield six entries.
        var content = Crawl(canvas, "**The Game\n// not shown\n*Programming\n!Lead\nAda\n\nGrace").transform.Find("Scroll/Viewport/Content");
        Run(canvas);

        // The templates are inactive, so the active children of Content are just the entries, in
        // the order of the text.
        var entries = content.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<CreditsItemVM>()).ToList();
        Assert.Equal(new[] { "The Game", "Programming", "Lead", "Ada", "", "Grace" },
            entries.Select(e => e.GetComponent<TMPro.TMP_Text>().text));
        // Each line is copied from the template its mark names: ** title, * header, ! role, else a name.
        Assert.Equal(new[] { Color.red, Color.green, Color.blue, Color.white, Color.white, Color.white },
            entries.Select(e => e.GetComponent<TMPro.TMP_Text>().color));
    }

    [Fact]
    public void ScreenManager_AnExclusiveScreenHidesTheOnesBelowUntilItCloses()
    {
        var canvas = StartUI();
        var map = Panel<UIScreen>("Map", canvas);
        var journal = Panel<UIScreen>("Journal", canvas);
        // Only Journal is exclusive; Map is a plain screen beneath it.
        TestKit.Set(journal, "m_IsExclusive", true);
        Run(canvas);
        var screens = UIScreenManager.Instance;

        // ShowScreen returns true when it finds the id.
        Assert.True(screens.ShowScreen("Map"));
        Assert.True(screens.ShowScreen("Journal"));
        EngineLoop.RunSeconds(0.5f);
        // Map was shown first, then hidden once the exclusive Journal came up on top of it.
        Assert.False(map.IsShown);
        Assert.True(journal.IsShown && journal.IsFocused);
        Assert.Same(journal, screens.CurrentScreen);

        screens.CloseScreen("Journal");
        EngineLoop.RunSeconds(0.5f);
        Assert.False(journal.IsShown);
        Assert.True(map.IsShown && map.IsFocused);
        Assert.Same(map, screens.CurrentScreen);
        // An id that no panel registered gives false rather than throwing.
        Assert.False(screens.ShowScreen("Nowhere"));

        // Going back from it shows the one below again, as closing it does.
        screens.ShowScreen("Journal");
        EngineLoop.RunSeconds(0.5f);
        screens.GoBack();
        EngineLoop.RunSeconds(0.5f);
        Assert.True(map.IsShown && map.IsFocused);
    }

    [Fact]
    public void ScreenManager_GoBackClosesTheDialogFirstAndReportsWhenThereIsNothingToGoBackTo()
    {
        var canvas = StartUI();
        var title = Panel<UIScreen>("Title", canvas);
        // With going back turned off, Title is the case that GoBack cannot leave.
        TestKit.Set(title, "m_CanGoBack", false);
        var dialog = Panel<UIDialog>("Quit", canvas);
        Run(canvas);
        var screens = UIScreenManager.Instance;
        int cannot = 0;
        screens.CannotGoBack += () => cannot++;

        screens.ShowScreen("Title", false);
        screens.ShowDialog("Quit");
        EngineLoop.RunSeconds(0.5f);
        // The dialog over Title leaves Title shown but takes the focus from it.
        Assert.True(title.IsShown && !title.IsFocused);
        screens.GoBack();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(dialog.IsShown);
        Assert.True(title.IsFocused);
        // Closing the dialog counts as going back, so CannotGoBack is not raised.
        Assert.Equal(0, cannot);

        screens.GoBack();
        EngineLoop.RunSeconds(0.5f);
        Assert.True(title.IsShown);
        // With nothing to go back to, Title stays shown and CannotGoBack fires once.
        Assert.Equal(1, cannot);
    }

    [Fact]
    public void Stepper_StepsWithTheArrowsAndStopsAtItsEndsUnlessItWraps()
    {
        var canvas = StartUI();
        var stepper = Add<UIStepper>("Difficulty", canvas);
        stepper.gameObject.AddComponent<UINavigable>();
        var label = Add<TMPro.TextMeshProUGUI>("Value", stepper);
        // The label shows the entry of m_ValueLabels at the current value; for example, value 2
        // shows HARD.
        TestKit.Set(stepper, "m_ValueLabel", label);
        TestKit.Set(stepper, "m_ValueLabels", new System.Collections.Generic.List<string> { "EASY", "NORMAL", "HARD" });
        // There are three values and a count of 3, so the valid values are 0 to 2; the stepper
        // starts at 0, as the first change being to 1 shows.
        TestKit.Set(stepper, "m_Count", 3);
        var changes = new System.Collections.Generic.List<int>();
        stepper.ValueChanged += (s, v) => changes.Add(v);
        Run(canvas);
        // The stepper is selected so that the event system's moves go to it.
        EventSystem.current.SetSelectedGameObject(stepper.gameObject);

        EventSystem.current.Move(MoveDirection.Right);
        EventSystem.current.Move(MoveDirection.Right);
        EventSystem.current.Move(MoveDirection.Right);
        // Right from 0 goes to 1, then to 2; the third Right hits the end without wrap, so it
        // changes nothing and raises no event.
        Assert.Equal(new[] { 1, 2 }, changes);
        Assert.Equal("HARD", label.text);

        stepper.CanWrap = true;
        // With wrap on, Right from 2 goes to 0 and Left from 0 goes back to 2, each raising
        // ValueChanged.
        EventSystem.current.Move(MoveDirection.Right);
        Assert.Equal("EASY", label.text);
        EventSystem.current.Move(MoveDirection.Left);
        Assert.Equal(new[] { 1, 2, 0, 2 }, changes);

        // A count lowered past the value wraps the value into the new range.
        stepper.MaxValue = 2;
        // Value 2 against a new count of 2 wraps to 0, the start of the 0 to 1 range.
        Assert.Equal(0, stepper.Value);
        Assert.Equal("EASY", label.text);
    }

    [Fact]
    public void PauseMenu_OpensOnThePauseButtonStoppingTimeAndResumesOnTheNextPress()
    {
        var canvas = StartUI();
        Add<PauseManager>("PauseManager");
        var screen = Panel<UIScreen>("Pause", canvas);
        TestKit.Set(screen.gameObject.AddComponent<PauseMenuVM>(), "m_Screen", screen);
        Run(canvas);
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            EngineLoop.RunFrame();

            // This is a full press: the button is down for one frame and then up, followed by half
            // a second for the screen to open.
            pad.Press(GamepadButton.Start);
            EngineLoop.RunFrame();
            pad.Release(GamepadButton.Start);
            EngineLoop.RunSeconds(0.5f);
            Assert.True(PauseManager.Instance.IsPaused);
            // Pausing stops game time through timeScale, and resuming sets it back to 1.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(screen.IsShown && screen.IsFocused);
            Assert.Same(screen, UIScreenManager.Instance.CurrentScreen);

            pad.Press(GamepadButton.Start);
            EngineLoop.RunFrame();
            pad.Release(GamepadButton.Start);
            EngineLoop.RunSeconds(0.5f);
            Assert.False(PauseManager.Instance.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(screen.IsShown);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }

    [Fact]
    public void Settings_AVolumeChangedOnItsSliderIsAppliedToTheMixerAndKept()
    {
        var canvas = StartUI();
        // The volume is stored before the menu is built, so the volume slider starts at 0.5, as
        // the first assert shows.
        PlayerPrefs.SetFloat("Settings.MasterVolume", 0.5f);

        // The prefabs the menu fills itself from.
        var prefabs = Add<RectTransform>("Prefabs", canvas);
        // The prefabs sit under an inactive parent, so they never wake as live controls; the
        // menu's own controls are found later among its children.
        prefabs.gameObject.SetActive(false);
        var slider = Add<UISlider>("Slider", prefabs);
        slider.gameObject.AddComponent<UINavigable>();
        TestKit.Set(slider.gameObject.AddComponent<SettingsSlider>(), "m_Slider", slider);
        var stepper = Add<UIStepper>("Stepper", prefabs);
        // The stepper prefab gets an empty label list; this test checks only the sliders.
        TestKit.Set(stepper, "m_ValueLabels", new System.Collections.Generic.List<string>());
        TestKit.Set(stepper.gameObject.AddComponent<SettingsStepper>(), "m_Stepper", stepper);
        var menu = Add<SettingsVM>("Options", canvas);
        TestKit.Set(menu, "m_CanQuitToTitle", false);
        TestKit.Set(menu, "m_CanEditGameplay", false);
        TestKit.Set(menu, "m_DividerPrefab", Add<RectTransform>("Divider", prefabs).gameObject);
        TestKit.Set(menu, "m_SliderPrefab", slider.GetComponent<SettingsSlider>());
        TestKit.Set(menu, "m_StepperPrefab", stepper.GetComponent<SettingsStepper>());
        TestKit.Set(menu, "m_Container", Add<RectTransform>("Controls", menu));
        TestKit.Set(menu, "m_LockDifficultyToHard", new BoolRef());
        Run(canvas);

        // The menu's controls are found by the ending of their names, and Single fails the test if
        // no slider, or more than one, ends that way.
        var volume = menu.GetComponentsInChildren<SettingsSlider>().Single(c => c.name.EndsWith("OPTIONS_MASTERVOLUME")).Slider;
        Assert.Equal(0.5f, volume.Value, 3);
        EventSystem.current.SetSelectedGameObject(volume.gameObject);
        // One Left step lowers the volume by 0.1, so 0.5 becomes 0.4, checked to three decimals on
        // both the slider and the master mixer.
        EventSystem.current.Move(MoveDirection.Left);
        Assert.Equal(0.4f, volume.Value, 3);
        Assert.Equal(0.4f, Fentafen.Audio.AudioManager.MasterMixer.Volume, 3);

        // Closing the menu writes the settings out.
        menu.gameObject.SetActive(false);
        // Deactivating the menu must have written PlayerPrefs.json in the persistent data path,
        // holding the new volume.
        var kept = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        Assert.Equal(0.4f, kept.RootElement.GetProperty("Settings.MasterVolume").GetSingle(), 3);
    }

    static SaveSlotButton SlotButton(int slot, Component parent)
    {
        var toggle = Add<UIToggle>("Slot " + slot, parent);
        toggle.gameObject.AddComponent<UIClickable>();
        Loaded(toggle.GetComponent<UIAnimations>() ?? toggle.gameObject.AddComponent<UIAnimations>());
        var button = toggle.gameObject.AddComponent<SaveSlotButton>();
        TestKit.Set(button, "m_SlotButton", toggle);
        // Each container and label is a child object of its own, so the test can find them by name
        // under the slot.
        TestKit.Set(button, "m_EmptyContainer", Add<RectTransform>("Empty", toggle).gameObject);
        TestKit.Set(button, "m_OccupiedContainer", Add<RectTransform>("Occupied", toggle).gameObject);
        TestKit.Set(button, "m_CoinsLabel", Add<TMPro.TextMeshProUGUI>("Coins", toggle));
        TestKit.Set(button, "m_CompletedIndicator", Add<RectTransform>("Completed", toggle).gameObject);
        return button;
    }

    [Fact]
    public void SaveSlots_ListTheSlotsWithTheirSavesAndLoadTheOneClicked()
    {
        var canvas = StartUI();
        var map = MapManager.Instance;
        // The map's tavern location is taken from MapManager's private m_Tavern field.
        var tavern = TestKit.Get<MapLocation>(map, "m_Tavern");
        var visits = typeof(MapLocation).GetField("m_Visits", BindingFlags.Instance | BindingFlags.NonPublic);
        // The tavern's visits become an empty array and the map's locations the tavern alone, so
        // loading a campaign has one location to go to.
        visits.SetValue(tavern, Array.CreateInstance(visits.FieldType.GetElementType(), 0));
        TestKit.Set(map.Data, "m_Locations", new[] { tavern });
        // This scene builder runs when "tavern" is loaded and makes a single object in it.
        UnityEngine.SceneManagement.SceneManager.AddScene("tavern", () => new GameObject("Tavern"));
        // A game finished in the second slot: DoCompletedGame saves its campaign on the host's Save Manager; the others empty.
        for (int slot = 0; slot < SaveSlots.NumSlots; slot++) SaveSlots.DeleteAllFiles(slot);
        // The loop has just deleted every slot's files, so only what is saved next exists, and
        // slot 1 is chosen so that DoCompletedGame saves there.
        SaveSystem.SetSlotID(1);
        // Slot 1 holds 250 coins, the amount its slot button must then show.
        TestKit.Get<IntVar>(Save.SaveManager.Instance, "m_PlayerMoney").value = 250;
        TestKit.Make<Save.DoCompletedGame>("Completed", ("m_CompletedGameVar", TestKit.Get<BoolVar>(Save.SaveManager.Instance, "m_CompletedGameVar")),
            ("m_TotalTimeVar", ScriptableObject.CreateInstance<FloatVar>()), ("m_CompletedTimeVar", ScriptableObject.CreateInstance<FloatVar>()));
        // The test returns to slot 0 before the screen opens, so Submit must switch to slot 1 by
        // itself.
        SaveSystem.SetSlotID(0);
        try
        {
            var screen = Panel<UIScreen>("SaveSlots", canvas);
            var buttons = new[] { SlotButton(0, screen), SlotButton(1, screen), SlotButton(2, screen) };
            var vm = screen.gameObject.AddComponent<SaveSlotVM>();
            TestKit.Set(vm, "m_Screen", screen);
            TestKit.Set(vm, "m_SlotButtons", buttons);
            TestKit.Set(vm, "m_InputPrompts", Prompts("Prompts", screen));
            Run(canvas);

            UIScreenManager.Instance.ShowScreen("SaveSlots");
            EngineLoop.RunSeconds(0.5f);
            // Only slot 1 has a save id, and only that slot shows as occupied and carries the
            // completed mark; slot 0 shows as empty.
            Assert.Equal(new[] { false, true, false }, buttons.Select(b => b.SaveID != null));
            Assert.True(buttons[1].transform.Find("Occupied").gameObject.activeSelf);
            Assert.True(buttons[0].transform.Find("Empty").gameObject.activeSelf);
            // The coin label's text must end with the slot's 250 coins, whatever comes before
            // them.
            Assert.EndsWith(" 250", buttons[1].GetComponentInChildren<TMPro.TMP_Text>().text);
            Assert.Equal(new[] { false, true, false }, buttons.Select(b => b.transform.Find("Completed").gameObject.activeSelf));

            EventSystem.current.SetSelectedGameObject(buttons[1].gameObject);
            EventSystem.current.Submit();
            // Submitting slot 1 selects that slot at once and starts loading.
            Assert.Equal(1, SaveSystem.SlotID);
            Assert.True(Save.SaveManager.Instance.IsLoading);
            // A campaign goes on in the tavern until the tavern is done.
            Assert.True(EngineLoop.RunUntil(() => !Save.SaveManager.Instance.IsLoading, 600));
            Assert.Equal("tavern", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        finally
        {
            // Slot 1's files are removed again and slot 0 selected, so later tests find no save.
            SaveSlots.DeleteAllFiles(1);
            SaveSystem.SetSlotID(0);
        }
    }

    [Fact]
    public void Credits_ContinueSkipsTheCrawlAndClosesTheScreen()
    {
        var canvas = StartUI();
        var screen = Panel<UIScreen>("Credits", canvas);
        // The crawl is two lines long: a title and one name.
        var crawl = Crawl(screen, "**The Game\nAda");
        var skip = Button("Continue", screen);
        var vm = screen.gameObject.AddComponent<CreditsMenuVM>();
        TestKit.Set(vm, "m_Screen", screen);
        TestKit.Set(vm, "m_CreditsCrawl", crawl);
        TestKit.Set(vm, "m_ContinueButton", skip);
        Run(canvas);

        UIScreenManager.Instance.ShowScreen("Credits");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(screen.IsShown);
        // Showing the screen puts the selection on Continue, so Submit presses it.
        Assert.Same(skip.gameObject, EventSystem.current.currentSelectedGameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(screen.IsShown);
        // Skipping closes the credits screen itself, leaving no current screen.
        Assert.Null(UIScreenManager.Instance.CurrentScreen);
    }

    /// <summary>A location whose first visit is unlocked, with a minimum bet of 10, played in <paramref name="scene"/>.</summary>
    static MapLocation Location(string scene = null) =>
        TestKit.Location(null, ("MinimumBet", TechniqueKit.Int(10)), ("MainScene", scene));

    /// <summary>A map node at <paramref name="x"/> for a location whose first visit is unlocked.</summary>
    static MapLocationUI MapNode(float x)
    {
        var location = Location();
        var go = new GameObject("Node " + x);
        // The node is inactive while its fields are set, so MapLocationUI wakes with its location
        // and child objects in place.
        go.SetActive(false);
        // Nodes differ only in x; the map test places them at 0, 2 and 4.
        go.transform.position = new Vector3(x, 0f, 0f);
        var node = go.AddComponent<MapLocationUI>();
        node.interaction = go.AddComponent<Interaction>();
        // The node's Interaction is added to the same object and filled by TechniqueKit.Fill
        // before the node wakes.
        TechniqueKit.Fill(node.interaction);
        // Each listed field gets a child object of its own, named after the field and holding the
        // component.
        foreach (var field in new[] { "localisedMainName", "localisedLocationName" }) TestKit.Set(node, field, Add<Fentafen.Localisation.LocalisedText>(field, node));
        foreach (var field in new[] { "icon", "selectionRing" }) TestKit.Set(node, field, Add<SpriteRenderer>(field, node));
        TestKit.Set(node, "locationData", location);
        go.SetActive(true);
        return node;
    }

    [Fact]
    public void Map_OnTheGamepadEachDPadPressSelectsTheNextLocation()
    {
        TestKit.Started();
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            // The camera is tagged MainCamera, the tag that Camera.main looks up.
            Add<Camera>("Main Camera").gameObject.tag = "MainCamera";
            var nodes = new[] { MapNode(0f), MapNode(2f), MapNode(4f) };
            // The first node's location is set as the last location, so the map starts with that
            // node selected.
            MapManager.Instance.State.SetLastLocation(nodes[0].location, 0);
            var panel = Add<RectTransform>("Location Panel");
            var map = TestKit.Make<MapController>("Map", ("map", Add<Transform>("Nodes")), ("locationPanel", panel), ("amount", Add<TMPro.TextMeshProUGUI>("Amount", panel)),
                ("greyedAmount", Add<TMPro.TextMeshProUGUI>("Greyed", panel)), ("localisedLocationName", Add<Fentafen.Localisation.LocalisedText>("Location", panel)),
                ("localisedCharacterName", Add<Fentafen.Localisation.LocalisedText>("Character", panel)), ("characterPortrait", Add<UnityEngine.UI.Image>("Portrait", panel)),
                ("locationPanelButton", new GameObject("Go")), ("locationPanelGreyedButton", new GameObject("Greyed Go")), ("playerLocation", Add<Transform>("Player")),
                ("money", TestKit.Asset<IntVar>()));
            EngineLoop.RunFrame();
            // After one frame the first node is selected, as read from the controller's private
            // selectedLocationUI field.
            Assert.Same(nodes[0], TestKit.Get<MapLocationUI>(map, "selectedLocationUI"));

            foreach (var next in nodes.Skip(1))
            {
                // Each step is a full press: the button is down for one frame, then up, then two
                // more frames let the selection move one node right, from 0 to 2 to 4.
                pad.Press(GamepadButton.DpadRight);
                EngineLoop.RunFrame();
                pad.Release(GamepadButton.DpadRight);
                EngineLoop.RunFrame();
                EngineLoop.RunFrame();
                Assert.Same(next, TestKit.Get<MapLocationUI>(map, "selectedLocationUI"));
            }
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }

    /// <summary>The map screen's scene as it is saved: the screen, its cursor, one marker for <paramref name="location"/>, and the status panel with its travel button.</summary>
    static void MapScene(MapLocation location)
    {
        var money = TestKit.Get<IntVar>(Save.SaveManager.Instance, "m_PlayerMoney");
        var root = new GameObject("Map Screen");
        // The root is built inactive, marked loaded, then woken, as a scene's objects are when the
        // scene loads.
        root.SetActive(false);
        var group = Add<UIToggleGroup>("Locations", root.transform);
        // A single marker in the toggle group stands for the given location.
        var marker = Add<MapUI.MapLocationMarker>("Marker", group);
        TestKit.Set(marker, "m_Location", location);
        TestKit.Set(marker, "m_Toggleable", marker.gameObject.AddComponent<UIToggleable>());
        var cursor = Add<MapUI.MapCursor>("Cursor", root.transform);
        // Each part of the cursor is a RectTransform child named after its field.
        foreach (var field in new[] { "m_Container", "m_MapContainer", "m_CursorLocation", "m_NormalCursor", "m_LockingCursor" }) TestKit.Set(cursor, field, Add<RectTransform>(field, cursor));
        var status = Add<MapUI.MapStatusPanel>("Status", root.transform);
        var shown = Add<UIShowable>("Panel", status);
        Loaded(shown.GetComponent<UIAnimations>());
        TestKit.Set(status, "m_Panel", shown);
        TestKit.Set(status, "m_TravelButton", Button("Travel", status));
        TestKit.Set(status, "m_Portraits", new MapUI.MapPortrait[0]);
        TestKit.Set(status, "m_PlayerMoney", money);
        var screen = root.AddComponent<MapUI.MapScreen>();
        TestKit.Set(screen, "m_StatusPanel", status);
        TestKit.Set(screen, "m_Cursor", cursor);
        TestKit.Set(screen, "m_LocationGroup", group);
        // The screen shares MapManager's last-location variable, so it sees the location set by
        // the test.
        TestKit.Set(screen, "m_LastLocation", TestKit.Get<MapLocationVar>(MapManager.Instance, "m_LastLocation"));
        TestKit.Set(screen, "m_PlayerMoney", money);
        // Passing true includes inactive objects, so every object under the inactive root is
        // marked loaded.
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) TestKit.Loaded(t.gameObject);
        root.SetActive(true);
    }

    [Fact]
    public void Map_TravelOnTheStatusPanelLoadsTheVisitsSceneAndTheMapSceneUnloadsWithNoError()
    {
        TestKit.Started();
        var destination = Location("tavern");
        // The player stands at the destination with 10 money, equal to its minimum bet.
        MapManager.Instance.State.SetLastLocation(destination, 0);
        TestKit.Get<IntVar>(Save.SaveManager.Instance, "m_PlayerMoney").value = 10;
        // MapScene builds the map scene when it is loaded, so its objects wake as a loaded scene's
        // objects do.
        UnityEngine.SceneManagement.SceneManager.AddScene("map", () => MapScene(destination));
        UnityEngine.SceneManagement.SceneManager.AddScene("tavern", () => new GameObject("Tavern"));
        var errors = new System.Collections.Generic.List<string>();
        // Errors logged from here on land in the list; the handler returned here is removed in the
        // finally block.
        var log = TestKit.CollectErrors(errors);
        try
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("map");
            // A second of frames loads the map scene, whose status panel then shows the
            // destination.
            EngineLoop.RunSeconds(1f);
            Assert.Same(destination, UnityEngine.Object.FindObjectOfType<MapUI.MapStatusPanel>().Location);

            // Travel (Enter) presses the panel's travel button; the visit's scene replaces the map's.
            Keyboard.current.Press(Key.Enter);
            EngineLoop.RunFrame();
            Keyboard.current.Release(Key.Enter);
            EngineLoop.RunSeconds(1f);
            Assert.Equal("tavern", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            // No status panel is left, so the map scene was unloaded, and the next check shows
            // that nothing logged an error.
            Assert.Null(UnityEngine.Object.FindObjectOfType<MapUI.MapStatusPanel>());
            Assert.Empty(errors);
        }
        finally
        {
            // The error handler is taken off the log event and the keyboard is reset, so later
            // tests start without either.
            Application.logMessageReceived -= log;
            InputSystem.ResetDevice(Keyboard.current);
        }
    }
}
