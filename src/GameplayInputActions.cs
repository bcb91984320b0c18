using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
/// The gameplay input actions, in the shape the engine's tooling generates from an input actions
/// asset: one struct per action map with a property per action. The asset is built here in code;
/// every binding belongs to one control scheme's group, so InputManager's binding mask picks the
/// bindings of the active scheme.
/// </summary>
public class GameplayInputActions : IInputActionCollection
{
    private const string G = "Gamepad", K = "Mouse And Keyboard", T = "Touchscreen";
    private const InputActionType Button = InputActionType.Button, Value = InputActionType.Value, PassThrough = InputActionType.PassThrough;
    // Performed on press and again on release, so handlers read ReadValueAsButton to tell which.
    private const string PressAndRelease = "press(behavior=2)";

    public InputActionAsset asset { get; }

    public GameplayInputActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "GameplayInputActions";
        asset.AddControlScheme(G).WithBindingGroup(G).WithRequiredDevice("<Gamepad>");
        asset.AddControlScheme(K).WithBindingGroup(K).WithRequiredDevice("<Keyboard>").WithRequiredDevice("<Mouse>");
        asset.AddControlScheme(T).WithBindingGroup(T).WithRequiredDevice("<Touchscreen>");

        // Pointer: the pointer position, its press and the face buttons; on a gamepad the left stick stands for the pointer.
        m_Pointer = asset.AddActionMap("Pointer");
        Bind(m_Pointer.AddAction("PointerInteraction", PassThrough), ("<Mouse>/position", K), ("<Touchscreen>/primaryTouch/position", T), ("<Gamepad>/leftStick", G));
        Bind(m_Pointer.AddAction("PointerPress", Button), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T));
        Bind(m_Pointer.AddAction("PointerInteractionController", Value), ("<Gamepad>/leftStick", G));
        Bind(m_Pointer.AddAction("PointerDelta", Value), ("<Mouse>/delta", K), ("<Touchscreen>/primaryTouch/delta", T));
        Bind(m_Pointer.AddAction("ControllerLeftJoystick", Value), ("<Gamepad>/leftStick", G));
        Bind(m_Pointer.AddAction("Gyroscope", Value), ("<Gyroscope>/angularVelocity", T));
        Bind(m_Pointer.AddAction("ValidateBinding", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K), ("<Keyboard>/enter", K));
        Bind(m_Pointer.AddAction("QuitBinding", Button), ("<Gamepad>/buttonEast", G), ("<Keyboard>/escape", K));
        Bind(m_Pointer.AddAction("CheatBinding", Button), ("<Gamepad>/buttonNorth", G), ("<Keyboard>/e", K));
        Bind(m_Pointer.AddAction("SkipBinding", Button), ("<Gamepad>/buttonWest", G), ("<Keyboard>/q", K));

        // Interaction: the button that answers an interaction prompt.
        m_Interaction = asset.AddActionMap("Interaction");
        Bind(m_Interaction.AddAction("Zero", Button, interactions: PressAndRelease), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K));
        Bind(m_Interaction.AddAction("One", Button, interactions: PressAndRelease), ("<Gamepad>/buttonEast", G), ("<Keyboard>/escape", K));
        Bind(m_Interaction.AddAction("Two", Button, interactions: PressAndRelease), ("<Gamepad>/buttonWest", G), ("<Keyboard>/q", K));
        Bind(m_Interaction.AddAction("Three", Button, interactions: PressAndRelease), ("<Gamepad>/buttonNorth", G), ("<Keyboard>/e", K));
        Bind(m_Interaction.AddAction("Submit", Button, interactions: PressAndRelease), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/enter", K));
        Bind(m_Interaction.AddAction("Cancel", Button, interactions: PressAndRelease), ("<Gamepad>/buttonEast", G), ("<Keyboard>/escape", K));

        m_DPad = asset.AddActionMap("DPad");
        Bind(m_DPad.AddAction("Up", Button), ("<Gamepad>/dpad/up", G), ("<Keyboard>/upArrow", K), ("<Keyboard>/w", K));
        Bind(m_DPad.AddAction("Down", Button), ("<Gamepad>/dpad/down", G), ("<Keyboard>/downArrow", K), ("<Keyboard>/s", K));
        Bind(m_DPad.AddAction("Left", Button), ("<Gamepad>/dpad/left", G), ("<Keyboard>/leftArrow", K), ("<Keyboard>/a", K));
        Bind(m_DPad.AddAction("Right", Button), ("<Gamepad>/dpad/right", G), ("<Keyboard>/rightArrow", K), ("<Keyboard>/d", K));

        m_CutNullify = asset.AddActionMap("CutNullify");
        Bind(m_CutNullify.AddAction("NorthButton", Button), ("<Gamepad>/buttonNorth", G), ("<Keyboard>/upArrow", K));
        Bind(m_CutNullify.AddAction("EastButton", Button), ("<Gamepad>/buttonEast", G), ("<Keyboard>/rightArrow", K));
        Bind(m_CutNullify.AddAction("SouthButton", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/downArrow", K));
        Bind(m_CutNullify.AddAction("WestButton", Button), ("<Gamepad>/buttonWest", G), ("<Keyboard>/leftArrow", K));

        m_Cutting = asset.AddActionMap("Cutting");
        Bind(m_Cutting.AddAction("Cut", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K));

        m_ExitTechnique = asset.AddActionMap("ExitTechnique");
        Bind(m_ExitTechnique.AddAction("Exit", Button), ("<Gamepad>/start", G), ("<Keyboard>/escape", K));
        Bind(m_ExitTechnique.AddAction("Validate", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/enter", K));

        m_Fingers = asset.AddActionMap("Fingers");
        Bind(m_Fingers.AddAction("KeyboardMapping1", Button), ("<Keyboard>/digit1", K));
        Bind(m_Fingers.AddAction("KeyboardMapping2", Button), ("<Keyboard>/digit2", K));
        Bind(m_Fingers.AddAction("KeyboardMapping3", Button), ("<Keyboard>/digit3", K));
        Bind(m_Fingers.AddAction("KeyboardMapping4", Button), ("<Keyboard>/digit4", K));
        Bind(m_Fingers.AddAction("ValidateButton", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K));

        // Map: moving over the map, choosing a place, and a five-key chord that is a money cheat.
        m_Map = asset.AddActionMap("Map");
        Bind(m_Map.AddAction("DPadInteraction", PassThrough), ("<Gamepad>/dpad", G), ("<Gamepad>/leftStick", G));
        m_Map["DPadInteraction"].AddCompositeBinding("2DVector")
            .With("up", "<Keyboard>/upArrow", K).With("down", "<Keyboard>/downArrow", K).With("left", "<Keyboard>/leftArrow", K).With("right", "<Keyboard>/rightArrow", K);
        Bind(m_Map.AddAction("ValidateBinding", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K), ("<Keyboard>/enter", K));
        m_Map.AddAction("MoneyCheat", Button).AddCompositeBinding("QuintupleButton")
            .With("btnOne", "<Keyboard>/m", K).With("btnTwo", "<Keyboard>/o", K).With("btnThree", "<Keyboard>/n", K).With("btnFour", "<Keyboard>/e", K).With("btnFive", "<Keyboard>/y", K);
        m_Map["MoneyCheat"].AddCompositeBinding("QuintupleButton")
            .With("btnOne", "<Gamepad>/leftShoulder", G).With("btnTwo", "<Gamepad>/rightShoulder", G).With("btnThree", "<Gamepad>/leftTrigger", G)
            .With("btnFour", "<Gamepad>/rightTrigger", G).With("btnFive", "<Gamepad>/buttonNorth", G);

        m_PileUnpile = asset.AddActionMap("PileUnpile");
        Bind(m_PileUnpile.AddAction("LeftJoystick", Value), ("<Gamepad>/leftStick", G));
        Bind(m_PileUnpile.AddAction("ControllerValidate", Button), ("<Gamepad>/buttonSouth", G));

        // TableWiping: wiping moves with the pointer while it is pressed (the stick on a gamepad).
        m_TableWiping = asset.AddActionMap("TableWiping");
        Bind(m_TableWiping.AddAction("Active", Button), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T), ("<Gamepad>/buttonSouth", G));
        Bind(m_TableWiping.AddAction("Wipe", Value), ("<Gamepad>/leftStick", G));
        m_TableWiping["Wipe"].AddCompositeBinding("Vec2AndButton").With("vector2", "<Mouse>/delta", K).With("button", "<Mouse>/leftButton", K);
        m_TableWiping["Wipe"].AddCompositeBinding("Vec2AndButton").With("vector2", "<Touchscreen>/primaryTouch/delta", T).With("button", "<Touchscreen>/primaryTouch/press", T);
        Bind(m_TableWiping.AddAction("Drag", Button), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T));
        Bind(m_TableWiping.AddAction("DragUpdate", PassThrough), ("<Mouse>/position", K), ("<Touchscreen>/primaryTouch/position", T));

        // TableWipingAdvanced: the pose is an up/down direction from -1 to 1.
        m_TableWipingAdvanced = asset.AddActionMap("TableWipingAdvanced");
        Bind(m_TableWipingAdvanced.AddAction("Lift", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/space", K));
        foreach (var pose in new[] { m_TableWipingAdvanced.AddAction("Pose", Value), m_TableWipingAdvanced.AddAction("PosePassthrough", PassThrough) })
        {
            pose.AddCompositeBinding("Vec2ToAxis(yScale=1)").With("vector2", "<Gamepad>/leftStick", G);
            pose.AddCompositeBinding("1DAxis").With("negative", "<Keyboard>/downArrow", K).With("positive", "<Keyboard>/upArrow", K);
        }

        m_TechniqueReminder = asset.AddActionMap("TechniqueReminder");
        Bind(m_TechniqueReminder.AddAction("Show", Button), ("<Gamepad>/rightShoulder", G), ("<Keyboard>/h", K));

        m_TechniqueReset = asset.AddActionMap("TechniqueReset");
        Bind(m_TechniqueReset.AddAction("Reset", Button), ("<Gamepad>/buttonWest", G), ("<Keyboard>/r", K));

        // WinePouring: the lean is a left/right direction from -1 to 1; the delta moves the pour with the pointer.
        m_WinePouring = asset.AddActionMap("WinePouring");
        var lean = m_WinePouring.AddAction("Lean", Value);
        lean.AddCompositeBinding("Vec2ToAxis(xScale=1)").With("vector2", "<Gamepad>/leftStick", G);
        lean.AddCompositeBinding("1DAxis").With("negative", "<Keyboard>/leftArrow", K).With("positive", "<Keyboard>/rightArrow", K);
        Bind(m_WinePouring.AddAction("LeanDelta", Value), ("<Mouse>/delta", K), ("<Touchscreen>/primaryTouch/delta", T));
        var leanDeltaPress = m_WinePouring.AddAction("LeanDeltaPress", Value);
        leanDeltaPress.AddCompositeBinding("Vec2AndButton").With("vector2", "<Mouse>/delta", K).With("button", "<Mouse>/leftButton", K);
        leanDeltaPress.AddCompositeBinding("Vec2AndButton").With("vector2", "<Touchscreen>/primaryTouch/delta", T).With("button", "<Touchscreen>/primaryTouch/press", T);

        // Character: walking left and right, pointing, and interacting.
        m_Character = asset.AddActionMap("Character");
        Bind(m_Character.AddAction("PointerInteraction", Button), ("<Mouse>/leftButton", K), ("<Touchscreen>/primaryTouch/press", T));
        Bind(m_Character.AddAction("PointerMove", PassThrough), ("<Mouse>/position", K), ("<Touchscreen>/primaryTouch/position", T));
        var move = m_Character.AddAction("Move", Value);
        move.AddCompositeBinding("Vec2ToAxis(xScale=1)").With("vector2", "<Gamepad>/leftStick", G);
        move.AddCompositeBinding("1DAxis").With("negative", "<Keyboard>/a", K).With("positive", "<Keyboard>/d", K);
        move.AddCompositeBinding("1DAxis").With("negative", "<Keyboard>/leftArrow", K).With("positive", "<Keyboard>/rightArrow", K);
        Bind(m_Character.AddAction("Interact", Button), ("<Gamepad>/buttonSouth", G), ("<Keyboard>/e", K));
    }

    private static void Bind(InputAction action, params (string path, string groups)[] bindings)
    {
        foreach (var (path, groups) in bindings) action.AddBinding(path, groups: groups);
    }

    public InputBinding? bindingMask
    {
        get => asset.bindingMask;
        set => asset.bindingMask = value;
    }

    public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;
    public bool Contains(InputAction action) => asset.Contains(action);
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();

    public InputControlScheme GamepadScheme => asset.FindControlScheme(G).Value;
    public InputControlScheme MouseAndKeyboardScheme => asset.FindControlScheme(K).Value;
    public InputControlScheme TouchscreenScheme => asset.FindControlScheme(T).Value;

    // Pointer
    private readonly InputActionMap m_Pointer;
    public struct PointerActions
    {
        private readonly InputActionMap m_Map;
        public PointerActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Pointer; }
        public InputAction PointerInteraction => m_Map["PointerInteraction"];
        public InputAction PointerPress => m_Map["PointerPress"];
        public InputAction PointerInteractionController => m_Map["PointerInteractionController"];
        public InputAction PointerDelta => m_Map["PointerDelta"];
        public InputAction ControllerLeftJoystick => m_Map["ControllerLeftJoystick"];
        public InputAction Gyroscope => m_Map["Gyroscope"];
        public InputAction ValidateBinding => m_Map["ValidateBinding"];
        public InputAction QuitBinding => m_Map["QuitBinding"];
        public InputAction CheatBinding => m_Map["CheatBinding"];
        public InputAction SkipBinding => m_Map["SkipBinding"];
        public InputActionMap Get() => m_Map;
    }
    public PointerActions Pointer => new PointerActions(this);

    // Interaction
    private readonly InputActionMap m_Interaction;
    public struct InteractionActions
    {
        private readonly InputActionMap m_Map;
        public InteractionActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Interaction; }
        public InputAction Zero => m_Map["Zero"];
        public InputAction One => m_Map["One"];
        public InputAction Two => m_Map["Two"];
        public InputAction Three => m_Map["Three"];
        public InputAction Submit => m_Map["Submit"];
        public InputAction Cancel => m_Map["Cancel"];
        public InputActionMap Get() => m_Map;
    }
    public InteractionActions Interaction => new InteractionActions(this);

    // DPad
    private readonly InputActionMap m_DPad;
    public struct DPadActions
    {
        private readonly InputActionMap m_Map;
        public DPadActions(GameplayInputActions wrapper) { m_Map = wrapper.m_DPad; }
        public InputAction Up => m_Map["Up"];
        public InputAction Down => m_Map["Down"];
        public InputAction Left => m_Map["Left"];
        public InputAction Right => m_Map["Right"];
        public InputActionMap Get() => m_Map;
    }
    public DPadActions DPad => new DPadActions(this);

    // CutNullify
    private readonly InputActionMap m_CutNullify;
    public struct CutNullifyActions
    {
        private readonly InputActionMap m_Map;
        public CutNullifyActions(GameplayInputActions wrapper) { m_Map = wrapper.m_CutNullify; }
        public InputAction NorthButton => m_Map["NorthButton"];
        public InputAction EastButton => m_Map["EastButton"];
        public InputAction SouthButton => m_Map["SouthButton"];
        public InputAction WestButton => m_Map["WestButton"];
        public InputActionMap Get() => m_Map;
    }
    public CutNullifyActions CutNullify => new CutNullifyActions(this);

    // Cutting
    private readonly InputActionMap m_Cutting;
    public struct CuttingActions
    {
        private readonly InputActionMap m_Map;
        public CuttingActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Cutting; }
        public InputAction Cut => m_Map["Cut"];
        public InputActionMap Get() => m_Map;
    }
    public CuttingActions Cutting => new CuttingActions(this);

    // ExitTechnique
    private readonly InputActionMap m_ExitTechnique;
    public struct ExitTechniqueActions
    {
        private readonly InputActionMap m_Map;
        public ExitTechniqueActions(GameplayInputActions wrapper) { m_Map = wrapper.m_ExitTechnique; }
        public InputAction Exit => m_Map["Exit"];
        public InputAction Validate => m_Map["Validate"];
        public InputActionMap Get() => m_Map;
    }
    public ExitTechniqueActions ExitTechnique => new ExitTechniqueActions(this);

    // Fingers
    private readonly InputActionMap m_Fingers;
    public struct FingersActions
    {
        private readonly InputActionMap m_Map;
        public FingersActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Fingers; }
        public InputAction KeyboardMapping1 => m_Map["KeyboardMapping1"];
        public InputAction KeyboardMapping2 => m_Map["KeyboardMapping2"];
        public InputAction KeyboardMapping3 => m_Map["KeyboardMapping3"];
        public InputAction KeyboardMapping4 => m_Map["KeyboardMapping4"];
        public InputAction ValidateButton => m_Map["ValidateButton"];
        public InputActionMap Get() => m_Map;
    }
    public FingersActions Fingers => new FingersActions(this);

    // Map
    private readonly InputActionMap m_Map;
    public struct MapActions
    {
        private readonly InputActionMap m_Map;
        public MapActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Map; }
        public InputAction DPadInteraction => m_Map["DPadInteraction"];
        public InputAction ValidateBinding => m_Map["ValidateBinding"];
        public InputAction MoneyCheat => m_Map["MoneyCheat"];
        public InputActionMap Get() => m_Map;
    }
    public MapActions Map => new MapActions(this);

    // PileUnpile
    private readonly InputActionMap m_PileUnpile;
    public struct PileUnpileActions
    {
        private readonly InputActionMap m_Map;
        public PileUnpileActions(GameplayInputActions wrapper) { m_Map = wrapper.m_PileUnpile; }
        public InputAction LeftJoystick => m_Map["LeftJoystick"];
        public InputAction ControllerValidate => m_Map["ControllerValidate"];
        public InputActionMap Get() => m_Map;
    }
    public PileUnpileActions PileUnpile => new PileUnpileActions(this);

    // TableWiping
    private readonly InputActionMap m_TableWiping;
    public struct TableWipingActions
    {
        private readonly InputActionMap m_Map;
        public TableWipingActions(GameplayInputActions wrapper) { m_Map = wrapper.m_TableWiping; }
        public InputAction Active => m_Map["Active"];
        public InputAction Wipe => m_Map["Wipe"];
        public InputAction Drag => m_Map["Drag"];
        public InputAction DragUpdate => m_Map["DragUpdate"];
        public InputActionMap Get() => m_Map;
    }
    public TableWipingActions TableWiping => new TableWipingActions(this);

    // TableWipingAdvanced
    private readonly InputActionMap m_TableWipingAdvanced;
    public struct TableWipingAdvancedActions
    {
        private readonly InputActionMap m_Map;
        public TableWipingAdvancedActions(GameplayInputActions wrapper) { m_Map = wrapper.m_TableWipingAdvanced; }
        public InputAction Lift => m_Map["Lift"];
        public InputAction Pose => m_Map["Pose"];
        public InputAction PosePassthrough => m_Map["PosePassthrough"];
        public InputActionMap Get() => m_Map;
    }
    public TableWipingAdvancedActions TableWipingAdvanced => new TableWipingAdvancedActions(this);

    // TechniqueReminder
    private readonly InputActionMap m_TechniqueReminder;
    public struct TechniqueReminderActions
    {
        private readonly InputActionMap m_Map;
        public TechniqueReminderActions(GameplayInputActions wrapper) { m_Map = wrapper.m_TechniqueReminder; }
        public InputAction Show => m_Map["Show"];
        public InputActionMap Get() => m_Map;
    }
    public TechniqueReminderActions TechniqueReminder => new TechniqueReminderActions(this);

    // TechniqueReset
    private readonly InputActionMap m_TechniqueReset;
    public struct TechniqueResetActions
    {
        private readonly InputActionMap m_Map;
        public TechniqueResetActions(GameplayInputActions wrapper) { m_Map = wrapper.m_TechniqueReset; }
        public InputAction Reset => m_Map["Reset"];
        public InputActionMap Get() => m_Map;
    }
    public TechniqueResetActions TechniqueReset => new TechniqueResetActions(this);

    // WinePouring
    private readonly InputActionMap m_WinePouring;
    public struct WinePouringActions
    {
        private readonly InputActionMap m_Map;
        public WinePouringActions(GameplayInputActions wrapper) { m_Map = wrapper.m_WinePouring; }
        public InputAction Lean => m_Map["Lean"];
        public InputAction LeanDelta => m_Map["LeanDelta"];
        public InputAction LeanDeltaPress => m_Map["LeanDeltaPress"];
        public InputActionMap Get() => m_Map;
    }
    public WinePouringActions WinePouring => new WinePouringActions(this);

    // Character
    private readonly InputActionMap m_Character;
    public struct CharacterActions
    {
        private readonly InputActionMap m_Map;
        public CharacterActions(GameplayInputActions wrapper) { m_Map = wrapper.m_Character; }
        public InputAction PointerInteraction => m_Map["PointerInteraction"];
        public InputAction PointerMove => m_Map["PointerMove"];
        public InputAction Move => m_Map["Move"];
        public InputAction Interact => m_Map["Interact"];
        public InputActionMap Get() => m_Map;
    }
    public CharacterActions Character => new CharacterActions(this);
}
