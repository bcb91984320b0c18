/*
 * Defines an input composite that reads five button parts and reports the smallest of their
 * values, so the binding only reads fully pressed when all five are held together; its magnitude
 * is that same value. The static constructor registers the composite with the input system, and
 * the empty Init, run before the splash screen, forces that constructor to run at startup.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Utilities;

[DisplayStringFormat("{btnOne} + {btnTwo} + {btnThree} + {btnFour} + {btnFive}")]
public class QuintupleButtonComposite : InputBindingComposite<float>
{
    [InputControl(layout = "Button")]
    public int btnOne;

    [InputControl(layout = "Button")]
    public int btnTwo;

    [InputControl(layout = "Button")]
    public int btnThree;

    [InputControl(layout = "Button")]
    public int btnFour;

    [InputControl(layout = "Button")]
    public int btnFive;

    public override float ReadValue(ref InputBindingCompositeContext context)
    {
        var valueOne = context.ReadValue<float>(btnOne);
        var valueTwo = context.ReadValue<float>(btnTwo);
        var valueThree = context.ReadValue<float>(btnThree);
        var valueFour = context.ReadValue<float>(btnFour);
        var valueFive = context.ReadValue<float>(btnFive);

        // Example: values 1, 1, 0.4, 1, 1 give 0.4, and any released button yields 0.
        return Mathf.Min(valueOne, valueTwo, valueThree, valueFour, valueFive);
    }

    public override float EvaluateMagnitude(ref InputBindingCompositeContext context)
    {
        return ReadValue(ref context);
    }

    static QuintupleButtonComposite()
    {
        InputSystem.RegisterBindingComposite<QuintupleButtonComposite>();
    }

    // ReSharper disable Unity.IncorrectMethodSignature
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void Init() {} // Triggers static constructor.
}
