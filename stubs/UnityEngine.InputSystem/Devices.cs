// Stand-in for the Unity Input System: the keyboard, mouse, gamepad and touchscreen, plain devices whose state a test or host/ sets.
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        public InputDevice() { name = GetType().Name; }
        public override object ReadValueAsObject() => null;
        /// <summary>Called once a frame before actions are read.</summary>
        internal virtual void OnFrame() { }
        internal virtual void MakeCurrent() { }
        /// <summary>Stops being its kind's current device.</summary>
        internal virtual void OnRemoved() { }
        /// <summary>Puts every control back at rest.</summary>
        internal void ResetState()
        {
            foreach (var c in Descendants())
                if (c is AxisControl a) a.Set(0f);
                else if (c is Vector2Control v) v.Set(Vector2.zero);
        }
    }

    /// <summary>
    /// Holds only a subset of Unity's Key values, numbered differently. Unity has Tab as 3, where
    /// this enum has Escape, so int casts don't carry over.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Escape, Minus, Equals, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class Keyboard : InputDevice
    {
        static Keyboard s_Current;
        public static Keyboard current { get { InputSystem.Touch(); return s_Current; } }

        readonly KeyControl[] m_Keys;
        public ButtonControl anyKey { get; }
        public event Action<char> onTextInput;

        public Keyboard()
        {
            var keys = (Key[])Enum.GetValues(typeof(Key));
            m_Keys = new KeyControl[keys.Length];
            foreach (var k in keys)
                if (k != Key.None)
                {
                    var n = k.ToString();
                    // Gives digit keys names like "digit1", where Unity's keyboard paths use "1".
                    m_Keys[(int)k] = Add(char.ToLowerInvariant(n[0]) + n.Substring(1), new KeyControl());
                }
            anyKey = Add("anyKey", new AnyKeyControl());
        }

        public KeyControl this[Key key] => m_Keys[(int)key];

        public void Press(Key key) => this[key].Press();
        public void Release(Key key) => this[key].Release();
        /// <summary>Text typed on the keyboard: raises onTextInput for each character.</summary>
        public void Type(string text) { foreach (var c in text) onTextInput?.Invoke(c); }

        internal override void MakeCurrent() => s_Current = this;
        internal override void OnRemoved() { if (s_Current == this) s_Current = null; }
    }

    public class Mouse : InputDevice
    {
        static Mouse s_Current;
        public static Mouse current { get { InputSystem.Touch(); return s_Current; } }

        Vector2 m_PendingDelta;
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl leftButton { get; }

        public Mouse()
        {
            position = Add("position", new Vector2Control());
            delta = Add("delta", new Vector2Control());
            leftButton = Add("leftButton", new ButtonControl());
        }

        /// <summary>Moves the pointer; the movement shows in <see cref="delta"/> on the next frame.</summary>
        public void MoveTo(Vector2 screenPosition)
        {
            m_PendingDelta += screenPosition - position.ReadValue();
            position.Set(screenPosition);
        }

        internal override void OnFrame()
        {
            delta.Set(m_PendingDelta);
            m_PendingDelta = Vector2.zero;
        }

        internal override void MakeCurrent() => s_Current = this;
        internal override void OnRemoved() { if (s_Current == this) s_Current = null; }
    }

    /// <summary>
    /// Unity's GamepadButton also has the stick buttons and Select, so its values differ here from
    /// LeftShoulder on.
    /// </summary>
    public enum GamepadButton { DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West, LeftShoulder, RightShoulder, LeftTrigger, RightTrigger, Start }

    public class Gamepad : InputDevice
    {
        static Gamepad s_Current;
        public static Gamepad current { get { InputSystem.Touch(); return s_Current; } }

        readonly ButtonControl[] m_Buttons;
        public DpadControl dpad { get; }
        public Vector2Control leftStick { get; }

        public Gamepad()
        {
            dpad = Add("dpad", new DpadControl());
            leftStick = Add("leftStick", new Vector2Control());
            m_Buttons = new[] { dpad.up, dpad.down, dpad.left, dpad.right,
                Add("buttonNorth", new ButtonControl()), Add("buttonEast", new ButtonControl()), Add("buttonSouth", new ButtonControl()), Add("buttonWest", new ButtonControl()),
                Add("leftShoulder", new ButtonControl()), Add("rightShoulder", new ButtonControl()), Add("leftTrigger", new ButtonControl()), Add("rightTrigger", new ButtonControl()),
                Add("start", new ButtonControl()) };
        }

        public ButtonControl this[GamepadButton button] => m_Buttons[(int)button];

        public void Press(GamepadButton button) => this[button].Press();
        public void Release(GamepadButton button) => this[button].Release();

        /// <summary>The rumble motors' speeds (low, high frequency) as last set; nothing shakes.</summary>
        public Vector2 motorSpeeds { get; private set; }
        public void SetMotorSpeeds(float lowFrequency, float highFrequency) => motorSpeeds = new Vector2(lowFrequency, highFrequency);
        public void ResetHaptics() => motorSpeeds = Vector2.zero;

        internal override void MakeCurrent() => s_Current = this;
        internal override void OnRemoved() { if (s_Current == this) s_Current = null; }
    }

    public class Touchscreen : InputDevice
    {
        static Touchscreen s_Current;
        public static Touchscreen current { get { InputSystem.Touch(); return s_Current; } }

        readonly TouchControl[] m_Touches;
        public TouchControl primaryTouch { get; }
        public ReadOnlyArray<TouchControl> touches => new ReadOnlyArray<TouchControl>(m_Touches);
        public Vector2Control position => primaryTouch.position;

        public Touchscreen()
        {
            primaryTouch = Add("primaryTouch", new TouchControl());
            // Unity's Touchscreen has ten touch controls, touch0 to touch9. This stub has two.
            m_Touches = new[] { Add("touch0", new TouchControl()), Add("touch1", new TouchControl()) };
        }

        internal override void MakeCurrent() => s_Current = this;
        internal override void OnRemoved() { if (s_Current == this) s_Current = null; }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    public class XInputController : Gamepad { }
}

namespace UnityEngine.InputSystem.Switch
{
    public class SwitchProControllerHID : Gamepad { }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
    public class DualSenseGamepadHID : DualShockGamepad { }
}
