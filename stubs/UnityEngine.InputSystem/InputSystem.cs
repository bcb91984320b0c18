// Stand-in for the Unity Input System: the device list, the registries of composites and processors, and the per-frame update that runs enabled actions.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static readonly List<InputDevice> s_Devices = new List<InputDevice>();
        static readonly Dictionary<string, Type> s_Composites = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> s_Processors = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        /// <summary>Changes whenever a device comes or goes, so actions find their controls again.</summary>
        internal static int deviceVersion;

        static InputSystem()
        {
            RegisterBindingComposite<Vector2Composite>("2DVector");
            RegisterBindingComposite<AxisComposite>("1DAxis");
            // A desktop: a keyboard and a mouse are there from the start.
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
            EngineLoop.BeforeUpdate += Update;
        }

        internal static void Touch() { }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_Devices.ToArray());

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            s_Devices.Add(device);
            device.MakeCurrent();
            deviceVersion++;
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (!s_Devices.Remove(device)) return;
            deviceVersion++;
            device.OnRemoved();
            // The last added device of the same kind becomes current in its place.
            for (int i = s_Devices.Count - 1; i >= 0; i--)
                if (s_Devices[i].GetType() == device.GetType()) { s_Devices[i].MakeCurrent(); break; }
        }

        /// <summary>Puts every control of the device back at rest.</summary>
        public static void ResetDevice(InputDevice device) => device.ResetState();

        public static void RegisterBindingComposite<T>(string name = null) => s_Composites[name ?? Strip(typeof(T).Name, "Composite")] = typeof(T);
        public static void RegisterProcessor<T>(string name = null) => s_Processors[name ?? Strip(typeof(T).Name, "Processor")] = typeof(T);

        static string Strip(string name, string suffix) => name.EndsWith(suffix) && name.Length > suffix.Length ? name.Substring(0, name.Length - suffix.Length) : name;

        internal static object Create(string what, NameAndParameters nameAndParameters, bool composite)
        {
            var table = composite ? s_Composites : s_Processors;
            if (!table.TryGetValue(nameAndParameters.name, out var type))
                throw new InvalidOperationException($"No {what} registered under the name '{nameAndParameters.name}'");
            var instance = Activator.CreateInstance(type);
            nameAndParameters.ApplyTo(instance);
            return instance;
        }

        /// <summary>Finds the controls a path such as "&lt;Gamepad&gt;/leftStick/up" names, on every device of that kind.</summary>
        internal static List<InputControl> FindControls(string path)
        {
            var found = new List<InputControl>();
            if (string.IsNullOrEmpty(path) || !path.StartsWith("<")) return found;
            int close = path.IndexOf('>');
            var layout = path.Substring(1, close - 1);
            var steps = path.Substring(close + 1).Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (var device in s_Devices)
            {
                if (!IsOfLayout(device, layout)) continue;
                InputControl control = device;
                foreach (var step in steps) { control = control?.Child(step); }
                if (control != null) found.Add(control);
            }
            return found;
        }

        internal static bool IsOfLayout(InputDevice device, string layout)
        {
            for (var t = device.GetType(); t != typeof(InputDevice); t = t.BaseType)
                if (string.Equals(t.Name, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>Runs at the start of each engine frame, before scripts update: devices roll their per-frame state, then enabled actions read their bindings.</summary>
        static void Update()
        {
            foreach (var device in s_Devices.ToArray()) device.OnFrame();
            foreach (var action in enabledActions.ToArray())
                if (action.enabled) action.Evaluate();
        }
    }
}
