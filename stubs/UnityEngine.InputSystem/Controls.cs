// Stand-in for the Unity Input System: controls, the buttons, axes and vectors of a device, whose state tests and host/ set.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A control of a device, found by path ("&lt;Gamepad&gt;/leftStick/up").</summary>
    public abstract class InputControl
    {
        readonly List<KeyValuePair<string, InputControl>> m_Children = new List<KeyValuePair<string, InputControl>>();

        public string name { get; internal set; }
        public InputDevice device => this as InputDevice ?? parent?.device;
        public InputControl parent { get; internal set; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public abstract object ReadValueAsObject();
        /// <summary>How far the control is actuated: 0 at rest.</summary>
        public virtual float EvaluateMagnitude() => 0f;

        protected internal T Add<T>(string childName, T control) where T : InputControl
        {
            if (control.parent == null) { control.name = childName; control.parent = this; }
            m_Children.Add(new KeyValuePair<string, InputControl>(childName, control));
            return control;
        }

        internal InputControl Child(string childName)
        {
            foreach (var kv in m_Children)
                if (string.Equals(kv.Key, childName, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }

        internal IEnumerable<InputControl> Descendants()
        {
            foreach (var kv in m_Children)
            {
                if (kv.Value.parent != this) continue;
                yield return kv.Value;
                foreach (var d in kv.Value.Descendants()) yield return d;
            }
        }

        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float m_Value;
        public override float ReadValue() => m_Value;
        public override float EvaluateMagnitude() => Math.Abs(ReadValue());
        /// <summary>Sets the axis (a test or host/ moving it).</summary>
        public void Set(float value) => m_Value = value;
    }

    public class ButtonControl : AxisControl
    {
        public const float pressPoint = 0.5f;
        public bool isPressed => ReadValue() >= pressPoint;
        public void Press() => Set(1f);
        public void Release() => Set(0f);
    }

    public sealed class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    /// <summary>Pressed while any key of its keyboard is.</summary>
    public sealed class AnyKeyControl : ButtonControl
    {
        public override float ReadValue()
        {
            foreach (var c in device.Descendants())
                if (c is KeyControl k && k.isPressed) return 1f;
            return 0f;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public AxisControl x { get; }
        public AxisControl y { get; }
        public Vector2Control() { x = Add("x", new AxisControl()); y = Add("y", new AxisControl()); }
        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());
        public override float EvaluateMagnitude() => ReadValue().magnitude;
        public void Set(Vector2 value) { x.Set(value.x); y.Set(value.y); }
    }

    /// <summary>A stick: a vector with up/down/left/right buttons read from it.</summary>
    public class StickControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }
        public StickControl()
        {
            up = Add("up", new StickDirection(this, v => v.y));
            down = Add("down", new StickDirection(this, v => -v.y));
            left = Add("left", new StickDirection(this, v => -v.x));
            right = Add("right", new StickDirection(this, v => v.x));
        }

        sealed class StickDirection : ButtonControl
        {
            readonly StickControl m_Stick; readonly Func<Vector2, float> m_Part;
            public StickDirection(StickControl stick, Func<Vector2, float> part) { m_Stick = stick; m_Part = part; }
            public override float ReadValue() => Math.Max(0f, m_Part(m_Stick.ReadValue()));
        }
    }

    /// <summary>A d-pad: four buttons read together as a vector.</summary>
    public class DpadControl : Vector2Control
    {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }
        public DpadControl()
        {
            up = Add("up", new ButtonControl()); down = Add("down", new ButtonControl());
            left = Add("left", new ButtonControl()); right = Add("right", new ButtonControl());
        }
        public override Vector2 ReadValue() => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
    }

    public class TouchControl : InputControl<Vector2>
    {
        public ButtonControl press { get; }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public TouchControl()
        {
            press = Add("press", new ButtonControl());
            position = Add("position", new Vector2Control());
            delta = Add("delta", new Vector2Control());
        }
        public override Vector2 ReadValue() => position.ReadValue();
        public override float EvaluateMagnitude() => press.ReadValue();
    }
}
