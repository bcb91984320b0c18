using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

[DisplayStringFormat("{vector2} To Float")]
public class Vec2ScreenCoordinateTransformation : InputProcessor<Vector2>
{
    public Space space;
    public bool isDelta;

    public enum Space
    {
        Viewport,
        World,
    }

    /// <summary>
    /// Converts a screen-space vector relative to the main camera; with no main camera it returns
    /// zero.
    /// </summary>
    public override Vector2 Process(Vector2 value, InputControl control)
    {
        var camera = Camera.main;

        if (camera == null)
            return Vector2.zero;

        switch (space)
        {
            case Space.Viewport:
                // In delta mode the value is scaled by pixel size with no origin offset, e.g. 192
                // px over a 1920-wide camera gives 0.1.
                var deltaValue = new Vector2(value.x / camera.pixelWidth, value.y / camera.pixelHeight);
                var posValue = camera.ScreenToViewportPoint(value).AsVector2();

                return isDelta ? deltaValue : posValue;

            case Space.World:
                posValue = camera.ScreenToWorldPoint(value).AsVector2();
                // In delta mode for World, the result is the world point's offset from the world
                // point of the screen origin on the x and y axes.
                deltaValue = posValue - camera.ScreenToWorldPoint(Vector3.zero).AsVector2();

                return isDelta ? deltaValue : posValue;
        }

        // Reached only for a space value outside the enum, in which case the input passes through
        // unchanged.
        return value;
    }

    static Vec2ScreenCoordinateTransformation()
    {
        InputSystem.RegisterProcessor<Vec2ScreenCoordinateTransformation>();
    }

    // ReSharper disable Unity.IncorrectMethodSignature
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    private static void Init() {} // Triggers static constructor.
}
