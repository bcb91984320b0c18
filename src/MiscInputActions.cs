/*
 * Builds one input action asset in code, with three control schemes and ten action maps, then
 * exposes each map through a small struct whose properties fetch actions by name. Each property
 * looks its action up by the string used in the constructor, so the two must stay in step.
 * Bindings carry a group string naming their scheme, so a mask set through bindingMask lets one
 * scheme's bindings through, while the scheme-switch map lists every group so its bindings pass
 * any such mask. Enable and Disable act on the whole asset at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// The input actions outside gameplay (menus, dialogue, map screen, pause, debug), in the shape the
/// engine's tooling generates from an input actions asset: one struct per action map with a
/// property per action. The asset is built here in code; every binding belongs to one control
/// scheme's group, so InputManager's binding mask picks the bindings of the active scheme.
/// </summary>
public class MiscInputActions : IInputActionCollection
{
    /// <summary>
    /// Binding groups are a semicolon-separated list, so All puts a binding in all three groups at
    /// once; each scheme's group name equals the scheme name.
    /// </summary>
    private const string G = "Gamepad", K = "Mouse And Keyboard", T = "Touchscreen", All = G + ";" + K + ";" + T;
    private const InputActionType Button = InputActionType.Button, Value = InputActionType.Value, PassThrough = InputActionType.PassThrough;

    public InputActionAsset asset { get; }

    public MiscInputActions()
    {
        // The asset is created in memory each time this class is constructed, so two instances
        // hold separate assets with their own enable states and masks.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "MiscInputActions";
        // Each scheme lists the devices it requires; the keyboard scheme needs both keyboard and
        // mouse, which is why mouse bindings below carry the K group.
        asset.AddControlScheme(G).WithBindingGroup(G).WithRequiredDevice("<Gamepad>");
        asset.AddControlScheme(K).WithBindingGroup(K).WithRequiredDevice("<Keyboard>").WithRequiredDevice("<Mouse>");
        asset.AddControlScheme(T).WithBindingGroup(T).WithRequiredDevice("<Touchscreen>");

        m_UI = asset.AddActionMap("UI");
        // As a Value action, Navigate follows whichever bound control is actuated most, so stick
        // and dpad do not fight each other.
        Bind(m_UI.AddAction("Navigate", Value), ("<Gamepad>/leftStick", G), ("<Gamepad>/dpad", G));
        // The four arrow keys join into one 2D vector; pressing up and right together gives a
        // diagonal, as tilting the stick would.
        m_UI["Navigate"].AddCompositeBinding("2DVector")
            .With("up", "<Keyboard>/upArrow", K).With("down", "<Keyboard>/downArrow", K).With("left", "<Keyboard>/leftArrow", K).With("right", "<Keyboard>/rightArrow", K);
        // Submit shares the south button with South below, and Cancel shares the east button with
        // East, so one gamepad press triggers both actions while the map is enabled.
        Bind(m_UI.AddAction("Submit", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/enter", K), ("<Keyboard>/space", K));
        Bind(m_UI.AddAction("Cancel", Button), ("<Gamepad>/buttonEast", G), ("<Keyboard>/escape", K));
        // North, South, East and West have gamepad bindings only, so while the mask lets just the
        // keyboard or touch group through they never fire.
        Bind(m_UI.AddAction("North", Button), ("<Gamepad>/buttonNorth", G));
        Bind(m_UI.AddAction("South", Button), ("<Gamepad>/buttonSouth", G));
        Bind(m_UI.AddAction("East", Button), ("<Gamepad>/buttonEast", G));
        Bind(m_UI.AddAction("West", Button), ("<Gamepad>/buttonWest", G));
        Bind(m_UI.AddAction("Prev", Button), ("<Gamepad>/leftShoulder", G), ("<Keyboard>/q", K));
        Bind(m_UI.AddAction("Next", Button), ("<Gamepad>/rightShoulder", G), ("<Keyboard>/e", K));

        m_SceneTransition = asset.AddActionMap("SceneTransition");
        // Any key, a left click, a touch or the south button all continue, each under its own
        // scheme's group.
        Bind(m_SceneTransition.AddAction("Continue", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/anyKey", K), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T));

        m_Map = asset.AddActionMap("Map");
        Bind(m_Map.AddAction("Journal", Button), ("<Gamepad>/buttonNorth", G), ("<Keyboard>/j", K));
        Bind(m_Map.AddAction("Travel", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/enter", K));
        Bind(m_Map.AddAction("Navigate", Value), ("<Gamepad>/leftStick", G), ("<Gamepad>/dpad", G));
        // Each direction is named twice, once for WASD and once for the arrows, so either key set
        // moves the map.
        m_Map["Navigate"].AddCompositeBinding("2DVector")
            .With("up", "<Keyboard>/w", K).With("down", "<Keyboard>/s", K).With("left", "<Keyboard>/a", K).With("right", "<Keyboard>/d", K)
            .With("up", "<Keyboard>/upArrow", K).With("down", "<Keyboard>/downArrow", K).With("left", "<Keyboard>/leftArrow", K).With("right", "<Keyboard>/rightArrow", K);

        m_DebugGUI = asset.AddActionMap("DebugGUI");
        // The debug actions are bound only to function keys in the keyboard group, so gamepad and
        // touch schemes cannot reach them.
        Bind(m_DebugGUI.AddAction("ToggleUI", Button), ("<Keyboard>/f1", K));
        Bind(m_DebugGUI.AddAction("ToggleAssists", Button), ("<Keyboard>/f2", K));
        Bind(m_DebugGUI.AddAction("ShowHide", Button), ("<Keyboard>/f3", K));

        m_Pause = asset.AddActionMap("Pause");
        Bind(m_Pause.AddAction("Pause", Button), ("<Gamepad>/start", G));
        // Escape is also bound to UI Cancel and Transaction Cancel; which of these reacts depends
        // on which maps are enabled at the time.
        Bind(m_Pause.AddAction("PauseOrCancel", Button), ("<Keyboard>/escape", K));

        m_Dialogue = asset.AddActionMap("Dialogue");
        Bind(m_Dialogue.AddAction("Next", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K), ("<Keyboard>/enter", K), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T));

        // Suspicion: debug steps of the suspicion meter.
        m_Suspicion = asset.AddActionMap("Suspicion");
        Bind(m_Suspicion.AddAction("Increase", Button), ("<Keyboard>/equals", K));
        Bind(m_Suspicion.AddAction("Decrease", Button), ("<Keyboard>/minus", K));

        // Transaction: the value changes every time the direction changes, back to 0 included.
        m_Transaction = asset.AddActionMap("Transaction");
        Bind(m_Transaction.AddAction("Accept", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/enter", K));
        Bind(m_Transaction.AddAction("Cancel", Button), ("<Gamepad>/buttonEast", G), ("<Keyboard>/escape", K));
        // PassThrough skips the conflict resolution a Value action does, so every change on any of
        // its bindings is reported, including the drop back to 0 when a control is released.
        var change = m_Transaction.AddAction("ChangeValue", PassThrough);
        // A 1DAxis gives -1 for the negative part and +1 for the positive; holding dpad left reads
        // -1, and releasing it reads 0.
        change.AddCompositeBinding("1DAxis").With("negative", "<Gamepad>/dpad/left", G).With("positive", "<Gamepad>/dpad/right", G);
        // The stick feeds the same action through the Vec2ToAxis composite, with its xScale
        // parameter set to 1.
        change.AddCompositeBinding("Vec2ToAxis(xScale=1)").With("vector2", "<Gamepad>/leftStick", G);
        // Arrow keys give the keyboard scheme the same -1, 0 or +1 axis the dpad gives.
        change.AddCompositeBinding("1DAxis").With("negative", "<Keyboard>/leftArrow", K).With("positive", "<Keyboard>/rightArrow", K);
        Bind(m_Transaction.AddAction("AutoWin", Button), ("<Keyboard>/f9", K));
        Bind(m_Transaction.AddAction("AutoLose", Button), ("<Keyboard>/f10", K));

        m_TouchResponse = asset.AddActionMap("TouchResponse");
        // Touch position and mouse position feed one action; as PassThrough it reports each
        // movement rather than only the strongest control.
        Bind(m_TouchResponse.AddAction("PointerInteraction", PassThrough), ("<Touchscreen>/primaryTouch/position", T), ("<Mouse>/position", K));
        Bind(m_TouchResponse.AddAction("PointerPress", Button), ("<Touchscreen>/primaryTouch/press", T), ("<Mouse>/leftButton", K));

        // ControlSchemeSwitch: use of a device whose scheme is not active; its bindings are in every group so no mask hides them.
        m_ControlSchemeSwitch = asset.AddActionMap("ControlSchemeSwitch");
        // As a Button action, the dpad and stick trigger once their actuation crosses the press
        // point, so moving them counts as using the gamepad.
        Bind(m_ControlSchemeSwitch.AddAction("Gamepad", Button), ("<Gamepad>/buttonSouth", All), ("<Gamepad>/buttonEast", All), ("<Gamepad>/start", All), ("<Gamepad>/dpad", All), ("<Gamepad>/leftStick", All));
        // Any key or a left click marks the mouse and keyboard scheme as in use.
        Bind(m_ControlSchemeSwitch.AddAction("MouseAndKeyboard", Button), ("<Keyboard>/anyKey", All), ("<Mouse>/leftButton", All));
        Bind(m_ControlSchemeSwitch.AddAction("Touchscreen", Button), ("<Touchscreen>/primaryTouch/press", All));
    }

    /// <summary>
    /// Adds one binding per tuple, in order, putting each in the given groups; with no tuples the
    /// action gets no binding. Composite bindings are added at the call sites instead.
    /// </summary>
    private static void Bind(InputAction action, params (string path, string groups)[] bindings)
    {
        foreach (var (path, groups) in bindings) action.AddBinding(path, groups: groups);
    }

    /// <summary>
    /// Forwards to the asset, so a mask applies to every map at once; setting null removes masking.
    /// </summary>
    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;
    public bool Contains(InputAction action) => asset.Contains(action);
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    /// <summary>
    /// Enable and Disable act on all ten maps, debug maps included; a single map is switched
    /// through its struct's Get().
    /// </summary>
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    /// <summary>
    /// The constructor always adds these three schemes, so FindControlScheme finds them and .Value
    /// does not throw.
    /// </summary>
    public InputControlScheme GamepadScheme => asset.FindControlScheme(G).Value;
    public InputControlScheme MouseAndKeyboardScheme => asset.FindControlScheme(K).Value;
    public InputControlScheme TouchscreenScheme => asset.FindControlScheme(T).Value;

    // UI
    private readonly InputActionMap m_UI;
    /// <summary>
    /// Holds only the map; each property looks its action up by name on every access, so a name
    /// that differs from the one used in the constructor throws when read.
    /// </summary>
    public struct UIActions
    {
        private readonly InputActionMap m_Map;
        public UIActions(MiscInputActions wrapper) { m_Map = wrapper.m_UI; }
        public InputAction Navigate => m_Map["Navigate"];
        public InputAction Submit => m_Map["Submit"];
        public InputAction Cancel => m_Map["Cancel"];
        public InputAction North => m_Map["North"];
        public InputAction South => m_Map["South"];
        public InputAction East => m_Map["East"];
        public InputAction West => m_Map["West"];
        public InputAction Prev => m_Map["Prev"];
        public InputAction Next => m_Map["Next"];
        public InputActionMap Get() => m_Map;
        /// <summary>
        /// The implicit conversion lets this struct be passed wherever an InputActionMap is
        /// expected.
        /// </summary>
        public static implicit operator InputActionMap(UIActions set) => set.Get();
    }
    /// <summary>
    /// Building a new struct on each read is cheap, since it copies one reference.
    /// </summary>
    public UIActions UI => new UIActions(this);

    // SceneTransition
    private readonly InputActionMap m_SceneTransition;
    public struct SceneTransitionActions
    {
        private readonly InputActionMap m_Map;
        public SceneTransitionActions(MiscInputActions wrapper) { m_Map = wrapper.m_SceneTransition; }
        public InputAction Continue => m_Map["Continue"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(SceneTransitionActions set) => set.Get();
    }
    public SceneTransitionActions SceneTransition => new SceneTransitionActions(this);

    // Map
    private readonly InputActionMap m_Map;
    public struct MapActions
    {
        private readonly InputActionMap m_Map;
        /// <summary>
        /// wrapper.m_Map here is the outer class's Map field; the bare m_Map is this struct's own
        /// copy of it.
        /// </summary>
        public MapActions(MiscInputActions wrapper) { m_Map = wrapper.m_Map; }
        public InputAction Journal => m_Map["Journal"];
        public InputAction Travel => m_Map["Travel"];
        public InputAction Navigate => m_Map["Navigate"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(MapActions set) => set.Get();
    }
    public MapActions Map => new MapActions(this);

    // DebugGUI
    private readonly InputActionMap m_DebugGUI;
    public struct DebugGUIActions
    {
        private readonly InputActionMap m_Map;
        public DebugGUIActions(MiscInputActions wrapper) { m_Map = wrapper.m_DebugGUI; }
        public InputAction ToggleUI => m_Map["ToggleUI"];
        public InputAction ToggleAssists => m_Map["ToggleAssists"];
        public InputAction ShowHide => m_Map["ShowHide"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(DebugGUIActions set) => set.Get();
    }
    public DebugGUIActions DebugGUI => new DebugGUIActions(this);

    // Pause
    private readonly InputActionMap m_Pause;
    public struct PauseActions
    {
        private readonly InputActionMap m_Map;
        public PauseActions(MiscInputActions wrapper) { m_Map = wrapper.m_Pause; }
        public InputAction Pause => m_Map["Pause"];
        public InputAction PauseOrCancel => m_Map["PauseOrCancel"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(PauseActions set) => set.Get();
    }
    public PauseActions Pause => new PauseActions(this);

    // Dialogue
    private readonly InputActionMap m_Dialogue;
    public struct DialogueActions
    {
        private readonly InputActionMap m_Map;
        public DialogueActions(MiscInputActions wrapper) { m_Map = wrapper.m_Dialogue; }
        public InputAction Next => m_Map["Next"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(DialogueActions set) => set.Get();
    }
    public DialogueActions Dialogue => new DialogueActions(this);

    // Suspicion
    private readonly InputActionMap m_Suspicion;
    public struct SuspicionActions
    {
        private readonly InputActionMap m_Map;
        public SuspicionActions(MiscInputActions wrapper) { m_Map = wrapper.m_Suspicion; }
        public InputAction Increase => m_Map["Increase"];
        public InputAction Decrease => m_Map["Decrease"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(SuspicionActions set) => set.Get();
    }
    public SuspicionActions Suspicion => new SuspicionActions(this);

    // Transaction
    private readonly InputActionMap m_Transaction;
    public struct TransactionActions
    {
        private readonly InputActionMap m_Map;
        public TransactionActions(MiscInputActions wrapper) { m_Map = wrapper.m_Transaction; }
        public InputAction Accept => m_Map["Accept"];
        public InputAction Cancel => m_Map["Cancel"];
        public InputAction ChangeValue => m_Map["ChangeValue"];
        public InputAction AutoWin => m_Map["AutoWin"];
        public InputAction AutoLose => m_Map["AutoLose"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(TransactionActions set) => set.Get();
    }
    public TransactionActions Transaction => new TransactionActions(this);

    // TouchResponse
    private readonly InputActionMap m_TouchResponse;
    public struct TouchResponseActions
    {
        private readonly InputActionMap m_Map;
        public TouchResponseActions(MiscInputActions wrapper) { m_Map = wrapper.m_TouchResponse; }
        public InputAction PointerInteraction => m_Map["PointerInteraction"];
        public InputAction PointerPress => m_Map["PointerPress"];
        public InputActionMap Get() => m_Map;
        /// <summary>
        /// Unlike the other structs, this one can enable or disable its map alone without going
        /// through Get().
        /// </summary>
        public void Enable() => m_Map.Enable();
        public void Disable() => m_Map.Disable();
        public static implicit operator InputActionMap(TouchResponseActions set) => set.Get();
    }
    public TouchResponseActions TouchResponse => new TouchResponseActions(this);

    // ControlSchemeSwitch
    private readonly InputActionMap m_ControlSchemeSwitch;
    public struct ControlSchemeSwitchActions
    {
        private readonly InputActionMap m_Map;
        public ControlSchemeSwitchActions(MiscInputActions wrapper) { m_Map = wrapper.m_ControlSchemeSwitch; }
        public InputAction Gamepad => m_Map["Gamepad"];
        public InputAction MouseAndKeyboard => m_Map["MouseAndKeyboard"];
        public InputAction Touchscreen => m_Map["Touchscreen"];
        public InputActionMap Get() => m_Map;
        public static implicit operator InputActionMap(ControlSchemeSwitchActions set) => set.Get();
    }
    public ControlSchemeSwitchActions ControlSchemeSwitch => new ControlSchemeSwitchActions(this);
}
