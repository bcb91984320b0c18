// Rename to InputTests.Pending.cs once InputManager builds (it waits for the core's Resources, Cursor and Texture2D, the
// UI's TMP_SpriteAsset.spriteGlyphTable for InputUIManager, and the vars: BoolVar).
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[Collection("Engine")]
public class InputPendingTests
{
    /// <summary>The input manager asset as the engine loads it from Resources, set up at start-up as the engine does.</summary>
    static InputManager StartInputManager()
    {
        var manager = InputManager.Instance;
        if (manager == null)
        {
            manager = ScriptableObject.CreateInstance<InputManager>();
            foreach (var flag in new[] { "m_BlockGameplayInput", "m_BlockInputForDebug", "m_BlockInputForPause", "m_BlockInputForLoading" })
                typeof(InputManager).GetField(flag, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, ScriptableObject.CreateInstance<BoolVar>());
            typeof(InputManager).GetField("m_AllowControlSchemeSwitching", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, true);
            manager.Reload();
            Resources.Register("Input Manager", manager);
        }
        typeof(InputManager).GetMethod("InitializeInputManager", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        return InputManager.Instance;
    }

    [Fact]
    public void KeyPressReachesGameplayActionThroughInputManager()
    {
        EngineLoop.Reset();
        var manager = StartInputManager();
        Assert.Equal(InputManager.Scheme.MouseAndKeyboard, manager.ActiveScheme);
        int validations = 0;
        var pointer = manager.GameplayInputActions.Pointer;
        pointer.ValidateBinding.performed += _ => validations++;
        manager.RegisterActionMap(pointer.Get());
        try
        {
            Keyboard.current.Press(Key.Space);
            EngineLoop.RunFrame();
            Assert.Equal(1, validations);

            // Blocking gameplay input turns the gameplay maps off.
            Keyboard.current.Release(Key.Space);
            EngineLoop.RunFrame();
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
        EngineLoop.Reset();
        var manager = StartInputManager();
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            var go = new GameObject("Prompt");
            go.SetActive(false);
            var timer = go.AddComponent<Interactions.TimedPressBehaviour>();
            var prompt = go.AddComponent<Interactions.InteractionController>();
            void Set(string field, object value) => typeof(Interactions.InteractionController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(prompt, value);
            Set("m_Behaviours", new Interactions.InteractionBehaviour[] { timer });
            Set("m_GamepadButton", InputUIManager.Buttons.South);
            Set("m_IgnoreGamepadStick", true);
            go.SetActive(true);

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
}
