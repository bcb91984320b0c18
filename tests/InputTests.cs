using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[Collection("Engine")]
public class InputTests
{
    [Fact]
    public void KeyPressReachesGameplayActionOfTheKeyboardScheme()
    {
        // There is no TestKit.Started here: the actions are built directly, without InputManager.
        EngineLoop.Reset();
        var actions = new GameplayInputActions();
        // As InputManager does for the mouse-and-keyboard scheme.
        actions.bindingMask = InputBinding.MaskByGroup(actions.MouseAndKeyboardScheme.bindingGroup);
        var phases = new List<InputActionPhase>();
        var validate = actions.Pointer.ValidateBinding;
        validate.started += ctx => phases.Add(ctx.phase);
        validate.performed += ctx => phases.Add(ctx.phase);
        validate.canceled += ctx => phases.Add(ctx.phase);
        // Only the Pointer map is enabled, and the mask above limits it to the keyboard scheme's
        // bindings.
        actions.Pointer.Get().Enable();
        try
        {
            Keyboard.current.Press(Key.Space);
            EngineLoop.RunFrame();
            Keyboard.current.Release(Key.Space);
            EngineLoop.RunFrame();
            // A button action starts and performs on the press, then cancels on the release.
            Assert.Equal(new[] { InputActionPhase.Started, InputActionPhase.Performed, InputActionPhase.Canceled }, phases);
        }
        finally
        {
            actions.Disable();
            InputSystem.ResetDevice(Keyboard.current);
        }
    }

    [Fact]
    public void CompositesTurnTheirPartsIntoOneValue()
    {
        EngineLoop.Reset();
        // The start-up methods that run before the splash screen register the project's composites.
        Host.Boot.RunInitializers(RuntimeInitializeLoadType.BeforeSplashScreen);
        var pad = InputSystem.AddDevice<Gamepad>();
        var actions = new GameplayInputActions();
        actions.Enable();
        try
        {
            // QuintupleButton: the money cheat needs all five keys held.
            int cheats = 0;
            actions.Map.MoneyCheat.performed += _ => cheats++;
            // Four of the five keys are held, so the composite must not perform yet.
            foreach (var key in new[] { Key.M, Key.O, Key.N, Key.E }) Keyboard.current.Press(key);
            EngineLoop.RunFrame();
            Assert.Equal(0, cheats);
            Keyboard.current.Press(Key.Y);
            EngineLoop.RunFrame();
            Assert.Equal(1, cheats);

            // Vec2ToAxis: the pose is the stick's vertical part.
            pad.leftStick.Set(new Vector2(0.5f, -1f));
            EngineLoop.RunFrame();
            // The x part, 0.5, is dropped.
            Assert.Equal(-1f, actions.TableWipingAdvanced.Pose.ReadValue<float>());
            // The stick is reset so it does not stay deflected.
            pad.leftStick.Set(Vector2.zero);

            // Vec2AndButton: the wipe follows the mouse only while its button is held.
            var wipes = new List<Vector2>();
            actions.TableWiping.Wipe.performed += ctx => wipes.Add(ctx.ReadValue<Vector2>());
            // A move with the button up yields no value.
            Mouse.current.MoveTo(new Vector2(100, 100));
            EngineLoop.RunFrame();
            Assert.Empty(wipes);
            Mouse.current.leftButton.Press();
            Mouse.current.MoveTo(new Vector2(130, 90));
            EngineLoop.RunFrame();
            // The value is the movement made while the button is held: (130, 90) − (100, 100) =
            // (30, −10).
            Assert.Equal(new[] { new Vector2(30, -10) }, wipes);
        }
        finally
        {
            // Devices are reset or removed even when an assertion fails, so no key, button or
            // stick state carries into the next test.
            actions.Disable();
            InputSystem.RemoveDevice(pad);
            InputSystem.ResetDevice(Keyboard.current);
            InputSystem.ResetDevice(Mouse.current);
        }
    }
}
