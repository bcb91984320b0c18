/*
 * Projects a Vector2 part onto one axis as x * xScale + y * yScale, and reports the absolute
 * result clamped to 0..1 as its magnitude, with values at or below 0.001 counting as zero. The
 * static constructor registers the composite, and the empty Init forces it to run at startup.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// Composite that allows for a Stick's 2D input value to be used as a 1D input.
/// </summary>
[DisplayStringFormat("{vector2} To Float")]
public class Vec2ToAxisComposite : InputBindingComposite<float>
{
    [InputControl(layout = "Vector2")] public int vector2;

    public double minimumMagnitude = 0.001d;
    public float xScale;
    public float yScale;

    public override float ReadValue(ref InputBindingCompositeContext context)
    {
        var value = context.ReadValue<Vector2, Vector2MagnitudeComparer>(vector2);

        // Example: (0.6, 0.8) with xScale 1 and yScale 0 reads 0.6; both scales default to zero,
        // so it reads 0 unless they are set.
        return value.x * xScale + value.y * yScale;
    }

    public override float EvaluateMagnitude(ref InputBindingCompositeContext context)
    {
        var composedValue = Mathf.Abs(ReadValue(ref context));

        minimumMagnitude = 0.001d;
        if (composedValue > minimumMagnitude)
            return Mathf.Clamp01(composedValue);

        return 0;
    }

    static Vec2ToAxisComposite()
    {
        InputSystem.RegisterBindingComposite<Vec2ToAxisComposite>();
    }

    // ReSharper disable Unity.IncorrectMethodSignature
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void Init() {} // Triggers static constructor.
}
