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
        /// <summary>
        /// Unity's ButtonControl.pressPoint is a per-control setting that falls back to the global
        /// default button press point. Here it is a constant 0.5 for every button, so it cannot be
        /// changed per control or globally.
        /// </summary>
        public const float pressPoint = 0.5f;
        public bool isPressed => ReadValue() >= pressPoint;
        public void Press() => Set(1f);
        public void Release() => Set(0f);
    }

    /// <summary>
    /// Unity's KeyControl carries its keyCode and a display name that follows the keyboard layout.
    /// This stub adds nothing to ButtonControl.
    /// </summary>
    public sealed class KeyControl : ButtonControl { }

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
        Vector2 m_Value;
        public override Vector2 ReadValue() => m_Value;
        public override float EvaluateMagnitude() => ReadValue().magnitude;
        /// <summary>Sets the vector (a test or host/ moving it).</summary>
        public void Set(Vector2 value) => m_Value = value;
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
