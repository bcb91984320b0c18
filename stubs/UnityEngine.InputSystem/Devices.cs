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
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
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
                    m_Keys[(int)k] = Add(char.ToLowerInvariant(n[0]) + n.Substring(1), new KeyControl { keyCode = k });
                }
            anyKey = Add("anyKey", new AnyKeyControl());
        }

        public KeyControl this[Key key] => m_Keys[(int)key];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];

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

        Vector2 m_PendingDelta, m_PendingScroll;
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public Mouse()
        {
            position = Add("position", new Vector2Control());
            delta = Add("delta", new Vector2Control());
            scroll = Add("scroll", new Vector2Control());
            leftButton = Add("leftButton", new ButtonControl());
            rightButton = Add("rightButton", new ButtonControl());
            middleButton = Add("middleButton", new ButtonControl());
            Add("press", leftButton);
        }

        /// <summary>Moves the pointer; the movement shows in <see cref="delta"/> on the next frame.</summary>
        public void MoveTo(Vector2 screenPosition)
        {
            m_PendingDelta += screenPosition - position.ReadValue();
            position.Set(screenPosition);
        }

        public void Scroll(Vector2 amount) => m_PendingScroll += amount;

        internal override void OnFrame()
        {
            delta.Set(m_PendingDelta); scroll.Set(m_PendingScroll);
            m_PendingDelta = m_PendingScroll = Vector2.zero;
        }

        internal override void MakeCurrent() => s_Current = this;
        internal override void OnRemoved() { if (s_Current == this) s_Current = null; }
    }

    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West,
        LeftStick, RightStick, LeftShoulder, RightShoulder, Start, Select, LeftTrigger, RightTrigger
    }

    public class Gamepad : InputDevice
    {
        static Gamepad s_Current;
        public static Gamepad current { get { InputSystem.Touch(); return s_Current; } }

        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl rightStickButton { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }

        public Gamepad()
        {
            dpad = Add("dpad", new DpadControl());
            leftStick = Add("leftStick", new StickControl());
            rightStick = Add("rightStick", new StickControl());
            buttonNorth = Add("buttonNorth", new ButtonControl());
            buttonEast = Add("buttonEast", new ButtonControl());
            buttonSouth = Add("buttonSouth", new ButtonControl());
            buttonWest = Add("buttonWest", new ButtonControl());
            leftStickButton = Add("leftStickPress", new ButtonControl());
            rightStickButton = Add("rightStickPress", new ButtonControl());
            leftShoulder = Add("leftShoulder", new ButtonControl());
            rightShoulder = Add("rightShoulder", new ButtonControl());
            startButton = Add("start", new ButtonControl());
            selectButton = Add("select", new ButtonControl());
            leftTrigger = Add("leftTrigger", new ButtonControl());
            rightTrigger = Add("rightTrigger", new ButtonControl());
        }

        public ButtonControl this[GamepadButton button]
        {
            get
            {
                switch (button)
                {
                    case GamepadButton.DpadUp: return dpad.up;
                    case GamepadButton.DpadDown: return dpad.down;
                    case GamepadButton.DpadLeft: return dpad.left;
                    case GamepadButton.DpadRight: return dpad.right;
                    case GamepadButton.North: return buttonNorth;
                    case GamepadButton.East: return buttonEast;
                    case GamepadButton.South: return buttonSouth;
                    case GamepadButton.West: return buttonWest;
                    case GamepadButton.LeftStick: return leftStickButton;
                    case GamepadButton.RightStick: return rightStickButton;
                    case GamepadButton.LeftShoulder: return leftShoulder;
                    case GamepadButton.RightShoulder: return rightShoulder;
                    case GamepadButton.Start: return startButton;
                    case GamepadButton.Select: return selectButton;
                    case GamepadButton.LeftTrigger: return leftTrigger;
                    default: return rightTrigger;
                }
            }
        }

        public void Press(GamepadButton button) => this[button].Press();
        public void Release(GamepadButton button) => this[button].Release();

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
        public Vector2Control delta => primaryTouch.delta;
        public ButtonControl press => primaryTouch.press;

        public Touchscreen()
        {
            primaryTouch = Add("primaryTouch", new TouchControl());
            m_Touches = new[] { Add("touch0", new TouchControl()), Add("touch1", new TouchControl()) };
            Add("position", primaryTouch.position); Add("delta", primaryTouch.delta); Add("press", primaryTouch.press);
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
