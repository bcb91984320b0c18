// Stand-in for the Unity Input System: actions, action maps, assets, bindings and control schemes. Enabled actions read their
// bound controls once a frame (InputSystem's update on the engine loop) and raise started, performed and canceled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public string groups { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        /// <summary>A mask that lets through the bindings of one group (a control scheme's binding group).</summary>
        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        internal bool Passes(InputBinding? mask)
        {
            if (mask == null || string.IsNullOrEmpty(mask.Value.groups)) return true;
            foreach (var g in (groups ?? "").Split(';'))
                if (string.Equals(g, mask.Value.groups, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputActionPhase m_Phase;
            internal object m_Value;
            internal float m_Magnitude;
            internal InputControl m_Control;

            public InputActionPhase phase => m_Phase;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public TValue ReadValue<TValue>() where TValue : struct => Cast<TValue>(m_Value, m_Control);
            public bool ReadValueAsButton() => m_Magnitude >= ButtonControl.pressPoint;
        }

        /// <summary>A binding found on the devices: its controls, or its composite and the composite's parts.</summary>
        internal sealed class Bound
        {
            public int index;
            public List<InputControl> controls = new List<InputControl>();
            public InputBindingComposite composite;
            public List<KeyValuePair<int, InputControl>> parts;
            public List<InputProcessor> processors = new List<InputProcessor>();
            public bool pressAndRelease;
            public object lastValue;
            public bool hasLast;

            public object Read(out float magnitude, out InputControl control)
            {
                object value;
                control = null;
                if (composite != null)
                {
                    var ctx = new InputBindingCompositeContext { m_Parts = parts };
                    value = composite.ReadValueAsObject(ref ctx);
                    magnitude = composite.EvaluateMagnitude(ref ctx);
                    if (magnitude < 0) magnitude = value is Vector2 v ? v.magnitude : value is float f ? Math.Abs(f) : 0f;
                    float most = -1;
                    foreach (var p in parts)
                        if (p.Value.EvaluateMagnitude() > most) { most = p.Value.EvaluateMagnitude(); control = p.Value; }
                }
                else
                {
                    magnitude = -1;
                    foreach (var c in controls)
                        if (c.EvaluateMagnitude() > magnitude) { magnitude = c.EvaluateMagnitude(); control = c; }
                    value = control.ReadValueAsObject();
                }
                foreach (var p in processors) value = p.ProcessAsObject(value, control);
                return value;
            }
        }

        readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        List<Bound> m_Bound;
        int m_BoundVersion;
        InputBinding? m_BoundMask;
        Bound m_Active;
        bool m_WasActuated;
        object m_LastPerformedValue;

        readonly InputActionType type;
        readonly string interactions;
        InputActionPhase phase;
        InputControl activeControl;

        /// <summary>
        /// Unlike the Input System's constructor, this one takes no binding, processors or expected
        /// control type. Bindings come only through AddBinding and AddCompositeBinding.
        /// </summary>
        public InputAction(string name = null, InputActionType type = default, string interactions = null)
        {
            this.name = name;
            this.type = type;
            this.interactions = interactions;
        }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            m_Bindings.Add(new InputBinding { path = path, interactions = interactions, processors = processors, groups = groups });
            m_Bound = null;
        }

        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
        {
            m_Bindings.Add(new InputBinding { path = composite, interactions = interactions, processors = processors, isComposite = true });
            m_Bound = null;
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            readonly InputAction m_Action;
            internal CompositeSyntax(InputAction action) { m_Action = action; }
            public CompositeSyntax With(string part, string path, string groups = null)
            {
                m_Action.m_Bindings.Add(new InputBinding { name = part, path = path, groups = groups, isPartOfComposite = true });
                return this;
            }
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            phase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
            // A button held while the action is enabled does not count as a press; a value already away from rest does.
            m_WasActuated = false;
            foreach (var b in Resolve())
            {
                b.lastValue = b.Read(out var magnitude, out _);
                b.hasLast = true;
                if (type == InputActionType.Button && magnitude >= ButtonControl.pressPoint) m_WasActuated = true;
            }
        }

        public void Disable()
        {
            if (!enabled) return;
            if (phase == InputActionPhase.Started || phase == InputActionPhase.Performed)
                Raise(canceled, InputActionPhase.Canceled, Default(), 0f, activeControl);
            enabled = false;
            phase = InputActionPhase.Disabled;
            m_Active = null;
            InputSystem.enabledActions.Remove(this);
        }

        /// <summary>The action's current value: the actuated control's (the last changed one for pass-through actions); the default when at rest or disabled.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled) return default;
            var bound = Resolve();
            var b = m_Active ?? (type == InputActionType.PassThrough && bound.Count > 0 ? bound[0] : null);
            if (b == null || (type != InputActionType.PassThrough && phase == InputActionPhase.Waiting)) return default;
            var value = b.Read(out _, out var control);
            return Cast<TValue>(value, control);
        }

        /// <summary>
        /// Called once per InputSystem update, this compares the bound controls' current values
        /// with the last ones it saw. A press and release within one update are therefore never
        /// seen, whereas the Input System follows each queued state change and raises both.
        /// </summary>
        internal void Evaluate()
        {
            Bound best = null;
            object bestValue = null;
            InputControl bestControl = null;
            float bestMagnitude = -1;
            foreach (var b in Resolve())
            {
                var value = b.Read(out var magnitude, out var control);
                bool changed = b.hasLast && !Equals(value, b.lastValue);
                b.lastValue = value;
                b.hasLast = true;
                if (type == InputActionType.PassThrough)
                {
                    if (changed && enabled) { m_Active = b; activeControl = control; Raise(performed, InputActionPhase.Performed, value, magnitude, control); }
                    continue;
                }
                if (magnitude > bestMagnitude) { best = b; bestValue = value; bestControl = control; bestMagnitude = magnitude; }
            }
            if (type == InputActionType.PassThrough || !enabled) return;

            bool actuated = type == InputActionType.Button ? bestMagnitude >= ButtonControl.pressPoint : bestMagnitude > 0;
            bool wasActuated = m_WasActuated;
            m_WasActuated = actuated;
            if (phase == InputActionPhase.Waiting)
            {
                if (!actuated || (type == InputActionType.Button && wasActuated)) return;
                m_Active = best;
                activeControl = bestControl;
                Raise(started, InputActionPhase.Started, bestValue, bestMagnitude, bestControl);
                if (phase != InputActionPhase.Started) return;
                m_LastPerformedValue = bestValue;
                Raise(performed, InputActionPhase.Performed, bestValue, bestMagnitude, bestControl);
            }
            else if (phase == InputActionPhase.Performed)
            {
                if (actuated)
                {
                    if (type == InputActionType.Value && !Equals(bestValue, m_LastPerformedValue))
                    {
                        m_Active = best;
                        activeControl = bestControl;
                        m_LastPerformedValue = bestValue;
                        Raise(performed, InputActionPhase.Performed, bestValue, bestMagnitude, bestControl);
                    }
                    return;
                }
                float magnitude = 0f;
                var release = m_Active != null ? m_Active.Read(out magnitude, out _) : Default();
                if (m_Active != null && m_Active.pressAndRelease)
                {
                    // A press-and-release binding is performed again on release, then waits for the next press.
                    Raise(performed, InputActionPhase.Performed, release, magnitude, activeControl);
                    if (phase == InputActionPhase.Performed) phase = InputActionPhase.Waiting;
                }
                else
                {
                    Raise(canceled, InputActionPhase.Canceled, release, 0f, activeControl);
                    if (phase == InputActionPhase.Canceled) phase = InputActionPhase.Waiting;
                }
                m_Active = null;
            }
        }

        void Raise(Action<CallbackContext> handlers, InputActionPhase newPhase, object value, float magnitude, InputControl control)
        {
            phase = newPhase;
            if (handlers == null) return;
            var ctx = new CallbackContext { m_Phase = newPhase, m_Value = value, m_Magnitude = magnitude, m_Control = control };
            foreach (Action<CallbackContext> h in handlers.GetInvocationList())
            {
                try { h(ctx); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        object Default() => m_Active?.lastValue is object v ? Activator.CreateInstance(v.GetType()) : null;

        internal static TValue Cast<TValue>(object value, InputControl control) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue t) return t;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from control '{control}' bound to it (its values are '{value.GetType().Name}')");
        }

        /// <summary>Finds the bindings' controls on the devices there are now, through the binding mask of the map or its asset.</summary>
        List<Bound> Resolve()
        {
            var mask = actionMap?.bindingMask ?? actionMap?.asset?.bindingMask;
            if (m_Bound != null && m_BoundVersion == InputSystem.deviceVersion && Nullable.Equals(mask, m_BoundMask)) return m_Bound;
            var list = new List<Bound>();
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                var path = m_Bindings[i].path;
                try
                {
                    var bound = Resolve(ref i, mask);
                    if (bound != null) list.Add(bound);
                }
                catch (Exception ex)
                {
                    // As the engine does, a binding that cannot be resolved is left out with an error.
                    Debug.LogError($"[InputSystem] Binding '{path}' of action '{this}' left out: {ex.Message}");
                    while (i + 1 < m_Bindings.Count && m_Bindings[i + 1].isPartOfComposite) i++;
                }
            }
            m_Active = m_Active == null ? null : list.Find(b => b.index == m_Active.index);
            m_Bound = list;
            m_BoundVersion = InputSystem.deviceVersion;
            m_BoundMask = mask;
            return list;
        }

        /// <summary>The binding at <paramref name="i"/> with its controls (and a composite's parts, moving past them); null when it has none.</summary>
        Bound Resolve(ref int i, InputBinding? mask)
        {
            var binding = m_Bindings[i];
            var bound = new Bound { index = i };
            if (binding.isComposite)
            {
                var nap = NameAndParameters.Parse(binding.path);
                bound.composite = (InputBindingComposite)InputSystem.Create("composite", nap, true);
                bound.parts = new List<KeyValuePair<int, InputControl>>();
                var numbers = new List<string>();
                for (; i + 1 < m_Bindings.Count && m_Bindings[i + 1].isPartOfComposite; i++)
                {
                    var part = m_Bindings[i + 1];
                    var field = bound.composite.GetType().GetField(part.name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                        ?? throw new InvalidOperationException($"composite '{nap.name}' has no part '{part.name}'");
                    if (!numbers.Contains(field.Name)) numbers.Add(field.Name);
                    int number = numbers.IndexOf(field.Name) + 1;
                    field.SetValue(bound.composite, number);
                    if (part.Passes(mask))
                        foreach (var c in InputSystem.FindControls(part.path)) bound.parts.Add(new KeyValuePair<int, InputControl>(number, c));
                }
                if (bound.parts.Count == 0) return null;
            }
            else
            {
                if (binding.isPartOfComposite || !binding.Passes(mask)) return null;
                bound.controls = InputSystem.FindControls(binding.path);
                if (bound.controls.Count == 0) return null;
            }
            foreach (var p in NameAndParameters.ParseMany(binding.processors))
                bound.processors.Add((InputProcessor)InputSystem.Create("processor", p, false));
            foreach (var p in NameAndParameters.ParseMany(binding.interactions + ";" + interactions))
            {
                // Only the press interaction is known here. Hold, tap, slow tap, multi-tap and the
                // others the Input System provides throw, and Resolve then leaves the whole
                // binding out with an error.
                if (!string.Equals(p.name, "press", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException($"interaction '{p.name}' is not one this stand-in knows");
                // Of the press parameters only behavior is read, and only 2 (press and release)
                // changes anything. Release-only (1), which the Input System performs on release
                // alone, acts here as press-only. The pressPoint parameter is ignored, and
                // Evaluate compares against the global ButtonControl.pressPoint instead.
                bound.pressAndRelease = p.parameters.TryGetValue("behavior", out var behavior) && behavior == "2";
            }
            return bound;
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;
    }

    public sealed class InputActionMap : IEnumerable<InputAction>
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public InputBinding? bindingMask { get; set; }

        public InputAction this[string actionName] => FindAction(actionName, true);

        /// <summary>
        /// This matches names only, ignoring case. The Input System's FindAction also takes an
        /// action's ID, which actions here do not have.
        /// </summary>
        public InputAction FindAction(string actionName, bool throwIfNotFound = false)
        {
            var action = m_Actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionName}' in map '{name}'");
            return action;
        }

        /// <summary>
        /// No check on the name here. The Input System's AddAction throws for an empty name or one
        /// already in the map, while this adds a duplicate, and FindAction then returns the first.
        /// </summary>
        public InputAction AddAction(string actionName, InputActionType type = default, string interactions = null)
        {
            var action = new InputAction(actionName, type, interactions) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        public void Enable() { foreach (var a in m_Actions) a.Enable(); }
        public void Disable() { foreach (var a in m_Actions) a.Disable(); }

        public IEnumerator<InputAction> GetEnumerator() => m_Actions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        InputBinding? bindingMask { get; set; }
        ReadOnlyArray<InputControlScheme> controlSchemes { get; }
        bool Contains(InputAction action);
        void Enable();
        void Disable();
    }

    public class InputActionAsset : ScriptableObject, IInputActionCollection
    {
        readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> m_ControlSchemes = new List<InputControlScheme>();

        public ReadOnlyArray<InputControlScheme> controlSchemes => new ReadOnlyArray<InputControlScheme>(m_ControlSchemes.ToArray());
        public InputBinding? bindingMask { get; set; }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            m_ActionMaps.Add(map);
            return map;
        }

        public ControlSchemeSyntax AddControlScheme(string name)
        {
            m_ControlSchemes.Add(new InputControlScheme(name));
            return new ControlSchemeSyntax(this, m_ControlSchemes.Count - 1);
        }

        public InputControlScheme? FindControlScheme(string name)
        {
            foreach (var s in m_ControlSchemes)
                if (string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        public struct ControlSchemeSyntax
        {
            readonly InputActionAsset m_Asset;
            readonly int m_Index;
            internal ControlSchemeSyntax(InputActionAsset asset, int index) { m_Asset = asset; m_Index = index; }
            public ControlSchemeSyntax WithBindingGroup(string group)
            {
                var s = m_Asset.m_ControlSchemes[m_Index];
                s.bindingGroup = group;
                m_Asset.m_ControlSchemes[m_Index] = s;
                return this;
            }
            public ControlSchemeSyntax WithRequiredDevice(string controlPath)
            {
                m_Asset.m_ControlSchemes[m_Index].m_RequiredDevices.Add(controlPath);
                return this;
            }
        }

        public bool Contains(InputAction action) => action?.actionMap != null && action.actionMap.asset == this;
        public void Enable() { foreach (var m in m_ActionMaps) m.Enable(); }
        public void Disable() { foreach (var m in m_ActionMaps) m.Disable(); }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (var m in m_ActionMaps)
                foreach (var a in m) yield return a;
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct InputControlScheme
    {
        internal readonly List<string> m_RequiredDevices;

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = bindingGroup ?? name;
            m_RequiredDevices = new List<string>();
        }

        public string name { get; }
        public string bindingGroup { get; set; }

        /// <summary>The scheme whose required devices are all among <paramref name="devices"/> (and include <paramref name="mustIncludeDevice"/>);
        /// among several, the one requiring the most devices. Null when none fits.</summary>
        public static InputControlScheme? FindControlSchemeForDevices(IReadOnlyList<InputDevice> devices, IEnumerable<InputControlScheme> schemes,
            InputDevice mustIncludeDevice = null, bool throwOnConflict = false)
        {
            InputControlScheme? best = null;
            int bestScore = -1;
            bool conflict = false;
            foreach (var scheme in schemes)
            {
                bool fits = true, includes = mustIncludeDevice == null;
                foreach (var required in scheme.m_RequiredDevices)
                {
                    bool present = false;
                    foreach (var device in devices)
                        if (InputSystem.IsOfLayout(device, required.Trim('<', '>')))
                        {
                            present = true;
                            if (device == mustIncludeDevice) includes = true;
                        }
                    fits &= present;
                }
                if (!fits || !includes) continue;
                if (scheme.m_RequiredDevices.Count > bestScore) { best = scheme; bestScore = scheme.m_RequiredDevices.Count; conflict = false; }
                else if (scheme.m_RequiredDevices.Count == bestScore) conflict = true;
            }
            if (conflict && throwOnConflict) throw new InvalidOperationException($"Several control schemes fit the devices equally well as '{best?.name}'");
            return best;
        }

        public override string ToString() => name;
    }
}
