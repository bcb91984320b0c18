using System.Reflection;
using Fentafen.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which these need because they share the
/// engine's singletons and input devices.
/// </summary>
[Collection("Engine")]
public class InputManagerTests
{
    [Fact]
    public void KeyPressReachesGameplayActionThroughInputManager()
    {
        TestKit.Started();
        var manager = InputManager.Instance;
        Assert.Equal(InputManager.Scheme.MouseAndKeyboard, manager.ActiveScheme);
        int validations = 0;
        var pointer = manager.GameplayInputActions.Pointer;
        pointer.ValidateBinding.performed += _ => validations++;
        // The pointer map is handed to the manager, so the key press below reaches ValidateBinding
        // through it; the finally block takes it back out.
        manager.RegisterActionMap(pointer.Get());
        try
        {
            Keyboard.current.Press(Key.Space);
            EngineLoop.RunFrame();
            Assert.Equal(1, validations);

            // Blocking gameplay input turns the gameplay maps off.
            Keyboard.current.Release(Key.Space);
            // The key is released and a frame run first, so the next press is a fresh press; with
            // the key still held, an unchanged count would prove nothing about the block.
            EngineLoop.RunFrame();
            // The block flag is a private BoolVar field of the manager, read by reflection;
            // setting its value to true is what should switch the gameplay maps off.
            var block = (BoolVar)typeof(InputManager).GetField("m_BlockGameplayInput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            block.value = true;
            Keyboard.current.Press(Key.Space);
            EngineLoop.RunFrame();
            Assert.Equal(1, validations);
            block.value = false;
        }
        finally
        {
            manager.UnregisterActionMap(pointer.Get());
            InputSystem.ResetDevice(Keyboard.current);
        }
    }

    [Fact]
    public void TimedPressCompletesWhenPressedInTimeAndTimesOutOtherwise()
    {
        TestKit.Started();
        var manager = InputManager.Instance;
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            var go = new GameObject("Prompt");
            // The object is kept inactive while its components get their private fields, so their
            // start-up on SetActive(true) already sees those fields set.
            go.SetActive(false);
            var timer = go.AddComponent<Interactions.TimedPressBehaviour>();
            var prompt = go.AddComponent<Interactions.InteractionController>();
            void Set(string field, object value) => typeof(Interactions.InteractionController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prompt, value);
            Set("m_Behaviours", new Interactions.InteractionBehaviour[] { timer });
            Set("m_GamepadButton", InputUIManager.Buttons.South);
            Set("m_IgnoreGamepadStick", true);
            go.SetActive(true);

            // The duration is 1 s, and the press at 0.5 s falls inside it, so the prompt completes
            // and reports HasPressed.
            prompt.Duration = 1f;
            prompt.Activate(Interactions.InteractionFlags.Pressed);
            EngineLoop.RunSeconds(0.5f);
            pad.Press(GamepadButton.South);
            EngineLoop.RunFrame();
            Assert.False(prompt.IsActive);
            Assert.True(prompt.HasPressed);
            pad.Release(GamepadButton.South);
            EngineLoop.RunFrame();

            prompt.Activate(Interactions.InteractionFlags.Pressed);
            // There is no press for 1.5 s, longer than the 1 s duration, so the prompt times out
            // yet stays active.
            EngineLoop.RunSeconds(1.5f);
            Assert.True(prompt.IsActive);
            Assert.True(prompt.HasTimedOut);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }

    [Fact]
    public void ShowHintOnTheGamepadAnswersTheRightShoulderItsIconShows()
    {
        TestKit.Started();
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            var showing = TestKit.Asset<BoolVar>();
            var icon = new GameObject("Icon").AddComponent<UnityEngine.UI.Image>();
            // Each pair names a private field of ShowHintUI and the object put in it; the asset in
            // m_isShowingHint is what the shoulder press must set.
            TestKit.Make<ShowHintUI>("Show Hint", ("m_isShowingHint", showing), ("iconRenderer", icon), ("iconShadow", new GameObject("Shadow")), ("iconBG", new GameObject("BG")));

            pad.Press(GamepadButton.RightShoulder);
            EngineLoop.RunFrame();
            Assert.True(showing.value);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }

    [Fact]
    public void SwitchingFromKeyboardToGamepadChangesTheInstructionShown()
    {
        TestKit.Started();
        // There is one key per scheme, each with different text, so the string shown tells which
        // StringRef the instruction chose.
        Resources.Register("en/en.Hints", new TextAsset("hint.cut.mouse = Click to cut\nhint.cut.pad = Press <sprite name=ButtonSouth> to cut\n"));
        LocalisationManager.Instance.SetLanguage(Languages.English);
        LocalisationManager.Instance.LoadFiles(new[] { new TextAsset("") { name = "Hints" } });
        var padIcons = Resources.Load<InputUIManager>("Xbox InputUI").tmpIcons;
        var manager = InputManager.Instance;
        TestKit.Call(typeof(ControlSchemeSwitcher), "Create");
        var panel = new GameObject("Panel");
        var text = panel.AddComponent<TextMeshProUGUI>();
        var instruction = TestKit.Make<InputInstructionUI>("Cut Instruction", ("mouse", new StringRef { _constant = "hint.cut.mouse" }),
            ("touch", new StringRef()), ("gamepad", new StringRef { _constant = "hint.cut.pad" }),
            ("container", panel), ("text", text), ("localisedText", panel.AddComponent<LocalisedText>()));
        Assert.Equal(InputManager.Scheme.MouseAndKeyboard, manager.ActiveScheme);
        Assert.Equal("Click to cut", text.text);

        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            // There is no SetScheme here: pressing a gamepad button alone must switch the active
            // scheme, which changes the text and gives it the Xbox icon sprite asset.
            pad.Press(GamepadButton.South);
            EngineLoop.RunFrame();
            Assert.Equal(InputManager.Scheme.Gamepad, manager.ActiveScheme);
            Assert.Equal("Press <sprite name=ButtonSouth> to cut", text.text);
            Assert.Same(padIcons, text.spriteAsset);

            Keyboard.current.Press(Key.Space);
            EngineLoop.RunFrame();
            Assert.Equal("Click to cut", text.text);

            // Closed and opened again, as its menu is, it shows and follows the scheme once more.
            instruction.gameObject.SetActive(false);
            instruction.gameObject.SetActive(true);
            Assert.True(panel.activeSelf);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            Assert.Equal("Press <sprite name=ButtonSouth> to cut", text.text);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
            InputSystem.ResetDevice(Keyboard.current);
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.MouseAndKeyboard);
        }
    }
}
