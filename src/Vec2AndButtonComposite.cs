using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// The vector is always read, but the action only counts as active while the button is held.
/// </summary>
[DisplayStringFormat("{vector2} And {button}")]
public class Vec2AndButtonComposite : InputBindingComposite<Vector2>
{
    [InputControl(layout = "Vector2")] public int vector2;
    [InputControl(layout = "Button")] public int button;

    public override Vector2 ReadValue(ref InputBindingCompositeContext context)
    {
        // Simply read the composite's vector2 value.
        return context.ReadValue<Vector2, Vector2MagnitudeComparer>(vector2);
    }

    /// <summary>
    /// Only whether the button is pressed matters, so the magnitude is always 0 or 1 and the
    /// stick's size has no effect.
    /// </summary>
    public override float EvaluateMagnitude(ref InputBindingCompositeContext context)
    {
        // Only write out something as active if our button part is actually pressed. We don't
        // care how much, just that it is pressed.
        if (context.ReadValueAsButton(button))
            return 1;
        return 0;
    }

    /// <summary>
    /// Registered before the splash screen so that bindings using this composite resolve.
    /// </summary>
    static Vec2AndButtonComposite()
    {
        InputSystem.RegisterBindingComposite<Vec2AndButtonComposite>();
    }

    // ReSharper disable Unity.IncorrectMethodSignature
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void Init() {} // Triggers static constructor.
}
