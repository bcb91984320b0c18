/*
 * Keeps one asset, loaded from Resources, that owns the gameplay and misc input action collections
 * and controls which action maps run and whether the cursor shows. Before the first scene loads it
 * creates both collections, detects a starting control scheme from the connected devices, and
 * masks bindings to that scheme. Components count their use of action maps and ask for the mouse
 * to be shown or hidden. Each such change, and each raise of one of four blocking flags, re-runs a
 * sync that enables or disables the counted maps and sets cursor visibility. Outside play mode the
 * syncs clear every registration instead.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

/// <summary>
///     Manages input across the application.
/// </summary>
[CreateAssetMenu(fileName = "Input Manager", menuName = "Input Manager")]
public class InputManager : GameEvent, IGameEventListener
{
    public enum Scheme
    {
        /// <summary>
        /// None is the unlocked value of m_LockedScheme; Initialise never passes it to
        /// UpdateControlScheme, and if it were passed, the binding-mask switch would leave the
        /// masks unchanged.
        /// </summary>
        None = -1,

        // Do not rearrange.
        Gamepad,
        Mobile,
        MouseAndKeyboard
    }

    /// <summary>
    /// Filled lazily by the Instance getter.
    /// </summary>
    private static InputManager ms_Instance = null;
    private const  string       PATH        = "Input Manager";

    /// <summary>
    /// While None, IsSchemeValid is true whatever the active scheme is.
    /// </summary>
    private Scheme m_LockedScheme = Scheme.None;

    /// <summary>
    /// Each of these four flags reaches OnEventRaised when raised, which re-syncs the action maps
    /// from their current values.
    /// </summary>
    [SerializeField] [Header("Settings")] private   BoolVar m_BlockGameplayInput;
    [SerializeField]                       private   BoolVar m_BlockInputForDebug;
    [SerializeField]                       private   BoolVar m_BlockInputForPause;
    [SerializeField]                       private   BoolVar m_BlockInputForLoading;
    /// <summary>
    /// When false, SwitchToControlScheme ignores requests, but Initialise still sets the detected
    /// scheme.
    /// </summary>
    [SerializeField]                       private   bool    m_AllowControlSchemeSwitching;
    [SerializeField]                       public    bool    m_ShowButtonUI;
    [SerializeField] [Header("Cursor")]    public    Texture2D m_CursorTexture;
    [SerializeField]                       public    Vector2   m_CursorHotSpot;

    private MiscInputActions     m_MiscInputActions;
    private GameplayInputActions m_GameplayInputActions;
    /// <summary>
    /// Starts at the enum's default value 0, which is Gamepad, until a scheme is set.
    /// </summary>
    private Scheme               m_ActiveScheme;

    /// <summary>
    /// Empty means no restriction; when non-empty, only maps in this set can be enabled by
    /// SyncActionMaps.
    /// </summary>
    private readonly HashSet<InputActionMap> m_ExclusiveActionMaps = new HashSet<InputActionMap>();

    /// <summary>
    /// Registrants asking for the cursor hidden or shown; which set counts depends on the active
    /// scheme.
    /// </summary>
    private readonly HashSet<Object> m_MouseHideUsages = new HashSet<Object>();
    private readonly HashSet<Object> m_MouseShowUsages = new HashSet<Object>();

    // The amount of users who need to use ".Enable()" to the corresponding input action maps.
    private readonly Dictionary<InputActionMap, int> m_ActionMapUsages = new Dictionary<InputActionMap, int>();

    /// <summary>
    /// Runs once before the first scene loads, so the action collections exist before scene
    /// components register maps.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void InitializeInputManager()
    {
        Instance.Ref()?.Initialise();
    }

    protected void OnEnable()
    {
        m_BlockGameplayInput  .RegisterListener(this);
        m_BlockInputForDebug  .RegisterListener(this);
        m_BlockInputForPause  .RegisterListener(this);
        m_BlockInputForLoading.RegisterListener(this);

        SyncActionMaps();
        SyncMouseVisibility();
    }

    protected void OnDisable()
    {
        m_BlockGameplayInput  .UnregisterListener(this, true);
        m_BlockInputForDebug  .UnregisterListener(this, true);
        m_BlockInputForPause  .UnregisterListener(this, true);
        m_BlockInputForLoading.UnregisterListener(this, true);
    }

    // ---------------------------------------

    [System.Obsolete("Use InputManager.Instance instead.")]
    public static InputManager instance => Instance;
    public static InputManager Instance
    {
        get
        {
            // Unity's overloaded null check also reloads after the cached asset has been
            // destroyed; Resources.Load returns null if no asset exists at PATH.
            if (!ms_Instance)
            {
                ms_Instance = Resources.Load<InputManager>(PATH);
            }

            return ms_Instance;
        }
    }

    public Scheme           ActiveScheme         => m_ActiveScheme;
    public Scheme           LockedScheme         => m_LockedScheme;
    /// <summary>
    /// Example: lock while on MouseAndKeyboard, then switch to Gamepad, and this becomes false
    /// until UnlockScheme or a switch back.
    /// </summary>
    public bool                IsSchemeValid        => m_LockedScheme == Scheme.None || m_LockedScheme == m_ActiveScheme;
    public bool                IsBlockingGameplayInput => m_BlockGameplayInput;
    public MiscInputActions    MiscInputActions     => m_MiscInputActions;
    public GameplayInputActions GameplayInputActions => m_GameplayInputActions;
    public bool                ShowButtonUI         => m_ShowButtonUI;
    
    public IEnumerable<InputActionMap> ExclusiveActionMaps => m_ExclusiveActionMaps;
    public int GetRefCount(InputActionMap map)
    {
        // TryGetValue leaves refCount at 0 for a map never registered.
        m_ActionMapUsages.TryGetValue(map, out int refCount);
        return refCount;
    }

    // ---------------------------------------

    public static void SwitchToControlScheme(Scheme scheme)
    {
        // No check against the current scheme, so asking for the active scheme again still
        // re-raises every notification.
        if(Instance.m_AllowControlSchemeSwitching)
            Instance.UpdateControlScheme(scheme);
    }

    public void LockScheme()
    {
        // Snapshots the current scheme; later switches don't move the lock.
        m_LockedScheme = m_ActiveScheme;
    }

    public void UnlockScheme()
    {
        m_LockedScheme = Scheme.None;
    }

    /// <summary>
    /// Replaces the whole set. Null entries and a null array are skipped, so calling with no maps
    /// lifts the restriction.
    /// </summary>
    public void SetExclusiveActionMaps(params InputActionMap[] maps)
    {
        m_ExclusiveActionMaps.Clear();
        if (maps != null)
        {
            foreach (var map in maps)
            {
                if (map != null) m_ExclusiveActionMaps.Add(map);
            }
        }

        SyncActionMaps();
    }

    /// <summary>
    /// Each call adds one use. Example: two registrations give 2, and one unregister leaves 1, so
    /// the map stays enabled.
    /// </summary>
    public void RegisterActionMap(InputActionMap map)
    {
        if (map == null) return;

        m_ActionMapUsages.TryGetValue(map, out int usages);

        m_ActionMapUsages[map] = usages + 1;

        SyncActionMaps();
    }

    /// <summary>
    /// The entry is never removed. At 0 or below, the map stays in the dictionary and every sync
    /// keeps disabling it.
    /// </summary>
    public void UnregisterActionMap(InputActionMap map)
    {
        if (map == null) return;

        if (!m_ActionMapUsages.TryGetValue(map, out int usages))
        {
            Debug.LogError($"[InputManager] UnregisterActionMap: Action map '{map.name}' wasn't registered.");
            return;
        }

        m_ActionMapUsages[map] = usages - 1;

        SyncActionMaps();
    }

    /// <summary>
    /// One object can sit in both sets if registered with both values; the active scheme then
    /// decides which set is read.
    /// </summary>
    public void RegisterMouseVisibility(Object obj, bool visibility)
    {
        if (obj == null) return;

        if (visibility)
        {
            m_MouseShowUsages.Add(obj);
        }
        else
        {
            m_MouseHideUsages.Add(obj);
        }

        SyncMouseVisibility();
    }

    public void UnregisterMouseVisibility(Object obj)
    {
        if (obj == null) return;

        m_MouseShowUsages.Remove(obj);
        m_MouseHideUsages.Remove(obj);

        SyncMouseVisibility();
    }

    /// <summary>
    /// Only the four blocking flags trigger a resync; any other event is logged as an error and
    /// ignored.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent != m_BlockGameplayInput
         && raisedEvent != m_BlockInputForDebug
         && raisedEvent != m_BlockInputForPause
         && raisedEvent != m_BlockInputForLoading)
        {
            Debug.LogError($"[InputManager] OnEventRaised: Unexpected event {raisedEvent.Ref()?.name}", raisedEvent);
        }
        else
        {
            SyncActionMaps();
        }
    }

    // ---------------------------------------

    public event System.Action<Scheme> SchemeChanged = (a) => { return; };

    /// <summary>
    /// Resets registrations and the lock, because the asset and its state outlive play sessions.
    /// </summary>
    private void Initialise()
    {
        m_GameplayInputActions = new GameplayInputActions();
        m_MiscInputActions     = new MiscInputActions    ();

        m_ActionMapUsages.Clear();
        m_ExclusiveActionMaps.Clear();
        m_LockedScheme = Scheme.None;

        // Call detection for initial control scheme.
        var detectedScheme = InputControlScheme.FindControlSchemeForDevices(InputSystem.devices, m_GameplayInputActions.controlSchemes, Gamepad.current, throwOnConflict: false);
        // With no match, the scheme stays at its previous value and no binding mask is applied.
        if (detectedScheme == null) 
        {
            Debug.LogError("[InputManager] Initialise: No control scheme found!");
            return;
        }

        // Matched by scheme name. Any other name leaves the scheme unchanged without logging.
        switch(detectedScheme.Value.name)
        {
            case "Gamepad":
                UpdateControlScheme(Scheme.Gamepad);
                break;
            case "Mouse And Keyboard":
                UpdateControlScheme(Scheme.MouseAndKeyboard);
                break;
            case "Touchscreen":
                UpdateControlScheme(Scheme.Mobile);
                break;
        }
    }

    private void UpdateControlScheme(Scheme scheme)
    {
        // Set first so every listener notified below reads the new scheme through ActiveScheme.
        m_ActiveScheme = scheme;
        InputUIManager.SchemeChanged(m_ActiveScheme);
        Raise       ();
        SchemeChanged(m_ActiveScheme);
        SyncMouseVisibility();

        // The binding masks change only after the notifications, so listeners run while the old
        // bindings are still in force. Each mask limits both collections to that scheme's binding
        // group.
        switch (scheme)
        {
            case Scheme.Gamepad:
                m_GameplayInputActions.bindingMask = InputBinding.MaskByGroup(m_GameplayInputActions.GamepadScheme.bindingGroup);
                m_MiscInputActions.bindingMask     = InputBinding.MaskByGroup(m_MiscInputActions    .GamepadScheme.bindingGroup);
                break;
            case Scheme.Mobile:
                m_GameplayInputActions.bindingMask = InputBinding.MaskByGroup(m_GameplayInputActions.TouchscreenScheme.bindingGroup);
                m_MiscInputActions.bindingMask     = InputBinding.MaskByGroup(m_MiscInputActions    .TouchscreenScheme.bindingGroup);
                break;
            case Scheme.MouseAndKeyboard:
                m_GameplayInputActions.bindingMask = InputBinding.MaskByGroup(m_GameplayInputActions.MouseAndKeyboardScheme.bindingGroup);
                m_MiscInputActions.bindingMask     = InputBinding.MaskByGroup(m_MiscInputActions    .MouseAndKeyboardScheme.bindingGroup);
                break;
        }
    }

    private void SyncActionMaps()
    {
        // Since ScriptableObjects exists the whole time, all of the references would still remain when out of play mode. Gross.
        if (!Application.isPlaying)
        {
            m_ActionMapUsages     .Clear  ();
            m_ExclusiveActionMaps .Clear  ();
            m_MiscInputActions    ?.Disable();
            m_GameplayInputActions?.Disable();
            return;
        }

        bool isDebugging        = m_BlockInputForDebug  .Ref()?.value ?? false;
        bool blockForLoading    = m_BlockInputForLoading.Ref()?.value ?? false;

        // Debug or loading blocks disable both whole collections, whatever the counts or exclusive
        // set say.
        if (isDebugging || blockForLoading)
        {
            m_MiscInputActions    .Disable();
            m_GameplayInputActions.Disable();
            return;
        }

        bool blockGameplayInput = m_BlockGameplayInput.Ref()?.value ?? false;
        bool isPaused           = m_BlockInputForPause.Ref()?.value ?? false;

        // Pause and the gameplay block only affect maps from the gameplay asset; misc maps follow
        // their counts.
        bool blockPlayInput = blockGameplayInput || isPaused;

        // Only maps registered at least once are touched; other maps keep whatever state they had.
        foreach(var kvp in m_ActionMapUsages)
        {
            var map          = kvp.Key;
            var syncedStatus = kvp.Value > 0;

            if (map.asset == m_GameplayInputActions.asset && blockPlayInput) 
            {
                syncedStatus = false;
            }

            // Example: exclusives hold only a UI map, so a gameplay map with count 3 is disabled.
            bool isExclusiveAndNotExlusive = m_ExclusiveActionMaps.Any() && !m_ExclusiveActionMaps.Contains(map);

            if(isExclusiveAndNotExlusive)
            {
                syncedStatus = false;
            }

            if(syncedStatus)
            {
                map.Enable();
            }
            else
            {
                map.Disable();
            }
        }
    }

    private void SyncMouseVisibility()
    {
        if(!Application.isPlaying)
        {
            // Outside play mode requests are dropped, and the cursor is forced visible.
            m_MouseShowUsages    .Clear();
            m_MouseHideUsages    .Clear();
            Cursor.visible = true;
            ApplyMouseCursor();
            return;
        }

        // Cleanup before sync.
        m_MouseShowUsages.RemoveWhere(o => o == null);
        m_MouseHideUsages.RemoveWhere(o => o == null);

        // Under mouse and keyboard the cursor shows unless someone asks to hide it. Under other
        // schemes it stays hidden unless someone asks to show it.
        if (ActiveScheme == Scheme.MouseAndKeyboard)
        {
            Cursor.visible = !m_MouseHideUsages.Any();
            ApplyMouseCursor();
        }
        else
        {
            Cursor.visible = m_MouseShowUsages.Any();
            ApplyMouseCursor();
        }
    }
    
    private void ApplyMouseCursor()
    {
        // The custom texture and hotspot are set only while the cursor is visible.
        if (Cursor.visible) Cursor.SetCursor(m_CursorTexture, m_CursorHotSpot, CursorMode.Auto);
    }

    // ---------------------------------------

    [ExposedFunction("Input/Is Active Scheme Gamepad")]
    private static bool IsActiveSchemeGamepad()
    {
        // These checks read the shared asset; before any scheme is set they report Gamepad, the
        // field's default.
        return Instance.ActiveScheme == Scheme.Gamepad;
    }

    [ExposedFunction("Input/Is Active Scheme Mouse And Keyboard")]
    private static bool IsActiveSchemeMouseAndKeyboard()
    {
        return Instance.ActiveScheme == Scheme.MouseAndKeyboard;
    }

    [ExposedFunction("Input/Is Active Scheme Mobile")]
    private static bool IsActiveSchemeMobile()
    {
        return Instance.ActiveScheme == Scheme.Mobile;
    }
}
