// Stand-in for the Unity Input System: binding composites (one value made from several part controls) and processors, with the
// built-in "2DVector" and "1DAxis" composites.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Layouts;

namespace UnityEngine.InputSystem
{
    public abstract class InputBindingComposite
    {
        public abstract object ReadValueAsObject(ref InputBindingCompositeContext context);
        /// <summary>How far the composite is actuated; below zero when the composite does not say (the value's size is used).</summary>
        public virtual float EvaluateMagnitude(ref InputBindingCompositeContext context) => -1f;
    }

    public abstract class InputBindingComposite<TValue> : InputBindingComposite where TValue : struct
    {
        public abstract TValue ReadValue(ref InputBindingCompositeContext context);
        public override object ReadValueAsObject(ref InputBindingCompositeContext context) => ReadValue(ref context);
    }

    /// <summary>What a composite reads its parts through; a part number is the value the action gave the composite's part field.</summary>
    public struct InputBindingCompositeContext
    {
        internal List<KeyValuePair<int, InputControl>> m_Parts;

        /// <summary>The value of the part's most actuated control; the default when the part has none.</summary>
        public TValue ReadValue<TValue>(int partNumber) where TValue : struct
        {
            InputControl best = null;
            float most = -1;
            foreach (var p in m_Parts)
                if (p.Key == partNumber && p.Value.EvaluateMagnitude() > most) { best = p.Value; most = p.Value.EvaluateMagnitude(); }
            return best == null ? default : InputAction.Cast<TValue>(best.ReadValueAsObject(), best);
        }

        /// <summary>The largest of the part's values by <typeparamref name="TComparer"/>.</summary>
        public TValue ReadValue<TValue, TComparer>(int partNumber, TComparer comparer = default) where TValue : struct where TComparer : IComparer<TValue>
        {
            TValue result = default;
            bool any = false;
            foreach (var p in m_Parts)
            {
                if (p.Key != partNumber) continue;
                var value = InputAction.Cast<TValue>(p.Value.ReadValueAsObject(), p.Value);
                if (!any || comparer.Compare(value, result) > 0) result = value;
                any = true;
            }
            return result;
        }

        public bool ReadValueAsButton(int partNumber)
        {
            foreach (var p in m_Parts)
                if (p.Key == partNumber && p.Value.EvaluateMagnitude() >= ButtonControl.pressPoint) return true;
            return false;
        }
    }

    public abstract class InputProcessor
    {
        public abstract object ProcessAsObject(object value, InputControl control);
    }

    public abstract class InputProcessor<TValue> : InputProcessor where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
        public override object ProcessAsObject(object value, InputControl control) => Process(InputAction.Cast<TValue>(value, control), control);
    }

    /// <summary>"2DVector": up, down, left and right buttons as one vector, normalised.</summary>
    public class Vector2Composite : InputBindingComposite<Vector2>
    {
        [InputControl(layout = "Button")] public int up;
        [InputControl(layout = "Button")] public int down;
        [InputControl(layout = "Button")] public int left;
        [InputControl(layout = "Button")] public int right;

        public override Vector2 ReadValue(ref InputBindingCompositeContext context)
        {
            float Part(ref InputBindingCompositeContext c, int part) => c.ReadValueAsButton(part) ? 1f : 0f;
            var v = new Vector2(Part(ref context, right) - Part(ref context, left), Part(ref context, up) - Part(ref context, down));
            return v.normalized;
        }
    }

    /// <summary>"1DAxis": a negative and a positive button as one axis from -1 to 1.</summary>
    public class AxisComposite : InputBindingComposite<float>
    {
        [InputControl(layout = "Button")] public int negative;
        [InputControl(layout = "Button")] public int positive;

        public override float ReadValue(ref InputBindingCompositeContext context)
            => (context.ReadValueAsButton(positive) ? 1f : 0f) - (context.ReadValueAsButton(negative) ? 1f : 0f);
    }
}
