/*
 * Supplies controller, keyboard and touch prompt sprites for the current input scheme from a
 * ScriptableObject kept in Resources. SchemeChanged picks a resource path from the scheme and the
 * current gamepad type, and drops the cached instance. The next read of Instance loads the asset
 * at that path and runs Sync, which fills the sprite fields by matching names in its TextMeshPro
 * sprite asset. Static accessors and the GetButton, GetInteractionButton and GetKey lookups all
 * read through Instance, so any of them can trigger that load.
 */
using TMPro;
using UnityEngine;

//----------------------------------------
//           Input UI Manager
//----------------------------------------
//
// Edit this script to match your console controller
// buttons instead of default Xbox layout:
//
//   * Xbox default: A = South, B = East
//   * Switch: A = East, B = South
//   * PlayStation: X = South, Circle = East
//
//----------------------------------------

[CreateAssetMenu(fileName = "Input UI Manager", menuName = "Input UI Manager")]
public class InputUIManager : ScriptableObject
{
    /// <summary>
    /// Each value except None has a case in GetButton; None, or any value cast from an unlisted
    /// number, yields null there.
    /// </summary>
    public enum Buttons
    {
        None,
        North,
        South,
        West,
        East,
        LeftShoulder,
        RightShoulder,
        Menu1,
        Menu2,
        Submit,
        Cancel,
        LStick,
        LStickL,
        LStickR,
        LStickU,
        LStickD,
        LStickH,
        LStickV,
        LStickAll,
        LStickClockwise,
        LStickAnticlockwise
    }

    /// <summary>
    /// Each value has a case in GetKey; a value cast from an unlisted number yields null.
    /// </summary>
    public enum Keys
    {
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow,
        Menu
    }


    /// <summary>
    /// Sync reads sprites from this asset, and tmpIcons exposes it for text that embeds icons.
    /// </summary>
    [SerializeField] TMP_SpriteAsset m_Sprites;

    /// <summary>
    /// Set by hand in the inspector rather than by Sync, so these sprites exist even when m_Sprites
    /// is unassigned.
    /// </summary>
    [SerializeField] private CardinalButtonSprites m_InteractionButtons;
    
    [System.Serializable]
    private struct CardinalButtonSprites
    {
        public Sprite NorthButton;
        public Sprite SouthButton;
        public Sprite WestButton;
        public Sprite EastButton;
    }
    


    /// <summary>
    /// Cached loaded asset; SchemeChanged sets it to null so the next Instance read loads from the
    /// new ms_Path.
    /// </summary>
    static InputUIManager ms_Instance;
    const string SWITCH_PATH = "Switch InputUI";
    const string SWITCH_INVERTED_PATH = "Switch Inverted InputUI";
    const string SWITCH_SINGLEJC_PATH = "Switch SingleJC InputUI";
    const string XBOX_PATH     = "Xbox InputUI";
    const string PS4_PATH      = "PS4 InputUI";
    const string PS5_PATH      = "PS5 InputUI";
    const string MOUSE_PATH    = "Mouse InputUI";
    const string TOUCH_PATH    = "Touch InputUI";

	/// <summary>
	/// Resource path that Instance loads from; it holds SWITCH_PATH until SchemeChanged first runs.
	/// </summary>
	static string ms_Path = SWITCH_PATH;

	/// <summary>
	/// These sprite fields are not serialized and stay null until Sync finds a matching sprite
	/// name.
	/// </summary>
	Sprite m_LStick;
	Sprite m_LStickL;
	Sprite m_LStickR;
	Sprite m_LStickU;
	Sprite m_LStickD;
	Sprite m_LStickH;
	Sprite m_LStickV;
	Sprite m_LStickAll;
	Sprite m_LStickClockwise;
	Sprite m_LStickAnticlockwise;

	Sprite m_RStick;
	Sprite m_RStickV;

	Sprite m_NorthButton;
	Sprite m_SouthButton;
	Sprite m_WestButton;
	Sprite m_EastButton;

	Sprite m_LeftShoulder;
	Sprite m_RightShoulder;

	Sprite m_Menu1;
	Sprite m_Menu2;

	Sprite m_Tap;
	Sprite m_Tap2;
	Sprite m_TapOnTime;

	Sprite m_DragL;
	Sprite m_DragR;
	Sprite m_DragD;
	Sprite m_DragU;
	Sprite m_DragH;
	Sprite m_DragV;
	Sprite m_DragAll;
	Sprite m_DragClockwise;
	Sprite m_DragAnticlockwise;

	Sprite m_UpArrowKey;
	Sprite m_DownArrowKey;
	Sprite m_LeftArrowKey;
	Sprite m_RightArrowKey;
	Sprite m_MenuKey;

    /// <summary>
    /// Kept as an alias of Instance so existing callers still compile, with a warning.
    /// </summary>
    [System.Obsolete("Use Instance instead.")]
    public static InputUIManager instance { get { return Instance; } }

    public static InputUIManager Instance
    {
	    get
	    {
			if (ms_Instance != null)
				return ms_Instance;

		    // Resources.Load returns null when no asset of this type sits at ms_Path; the getter
		    // then returns null, and every later read retries the load.
		    ms_Instance = Resources.Load<InputUIManager>(ms_Path);
			// Sync is reached through Ref()?, so it is skipped whenever Ref() yields null.
			ms_Instance.Ref()?.Sync();
		    return ms_Instance;
	    }
    }
    
    public TMP_SpriteAsset tmpIcons => m_Sprites;
    
    /// <summary>
    /// Every static accessor goes through Instance, so the first one read after a scheme change
    /// loads and syncs the new asset.
    /// </summary>
    public static Sprite LStick 			=> Instance.m_LStick;
    public static Sprite LStickL 			=> Instance.m_LStickL;
    public static Sprite LStickR 			=> Instance.m_LStickR;
    public static Sprite LStickU 			=> Instance.m_LStickU;
    public static Sprite LStickD 			=> Instance.m_LStickD;
    public static Sprite LStickH 			=> Instance.m_LStickH;
    public static Sprite LStickV 			=> Instance.m_LStickV;
    public static Sprite LStickAll 			=> Instance.m_LStickAll;
    public static Sprite LStickClockwise 	=> Instance.m_LStickClockwise;
    public static Sprite LStickAnticlockwise=> Instance.m_LStickAnticlockwise;

    public static Sprite RStick 			=> Instance.m_RStick;
    public static Sprite RStickV 			=> Instance.m_RStickV;
    
    public static Sprite NorthButton 		=> Instance.m_NorthButton;
    public static Sprite SouthButton 		=> Instance.m_SouthButton;
    public static Sprite WestButton 		=> Instance.m_WestButton;
    public static Sprite EastButton 		=> Instance.m_EastButton;
    
    public static Sprite NorthButtonInteraction => Instance.m_InteractionButtons.NorthButton;
    public static Sprite SouthButtonInteraction => Instance.m_InteractionButtons.SouthButton;
    public static Sprite WestButtonInteraction  => Instance.m_InteractionButtons.WestButton;
    public static Sprite EastButtonInteraction  => Instance.m_InteractionButtons.EastButton;
    
    public static Sprite LeftShoulder 		=> Instance.m_LeftShoulder;
    public static Sprite RightShoulder		=> Instance.m_RightShoulder;

    public static Sprite Menu1				=> Instance.m_Menu1;
    public static Sprite Menu2				=> Instance.m_Menu2;
    
    public static Sprite UpArrowKey 		=> Instance.m_UpArrowKey;
    public static Sprite DownArrowKey 		=> Instance.m_DownArrowKey;
    public static Sprite LeftArrowKey 		=> Instance.m_LeftArrowKey;
    public static Sprite RightArrowKey 		=> Instance.m_RightArrowKey;
    public static Sprite MenuKey 			=> Instance.m_MenuKey;

    public static Sprite GetButton(Buttons button)
	{
		switch (button)
		{
			case Buttons.North:		 return NorthButton;        
			case Buttons.South:		 return SouthButton;		
			case Buttons.West: 		 return WestButton;     	
			case Buttons.East: 		 return EastButton;     	
			case Buttons.LeftShoulder: return LeftShoulder;
			case Buttons.RightShoulder:return RightShoulder;
			// Submit and Cancel reuse the South and East sprites, which matches the Xbox layout in
			// the header comment (A = South, B = East).
			case Buttons.Submit: 	 return SouthButton;
			case Buttons.Cancel: 	 return EastButton;
			case Buttons.Menu1:		 return Menu1;
			case Buttons.Menu2:		 return Menu2;
			case Buttons.LStick:	 return LStick;
			case Buttons.LStickL:	 return LStickL;
			case Buttons.LStickR:	 return LStickR;
			case Buttons.LStickU:	 return LStickU;
			case Buttons.LStickD:	 return LStickD;
			case Buttons.LStickH:	 return LStickH;
			case Buttons.LStickV:	 return LStickV;
			case Buttons.LStickAll:	 return LStickAll;
			case Buttons.LStickClockwise: return LStickClockwise;
			case Buttons.LStickAnticlockwise: return LStickAnticlockwise;
		}
		// Reached for None and any unmatched value, so callers must handle a null sprite.
		return null;
	}
    
    /// <summary>
    /// The integer is an index, not a Buttons value: 0 is South, 1 East, 2 West, 3 North, and any
    /// other number returns null.
    /// </summary>
    public static Sprite GetInteractionButton(int button)
    {
	    switch (button)
	    {
		    case 0: return SouthButtonInteraction;
		    case 1: return EastButtonInteraction;
		    case 2: return WestButtonInteraction;
		    case 3: return NorthButtonInteraction;
	    }

	    return null;
    }
    
    public static Sprite GetKey(Keys key)
    {
	    switch (key)
	    {
		    case Keys.UpArrow:    return UpArrowKey;
		    case Keys.DownArrow:  return DownArrowKey;
		    case Keys.LeftArrow:  return LeftArrowKey;
		    case Keys.RightArrow: return RightArrowKey;
		    case Keys.Menu:       return MenuKey;
	    }
	    
	    return null;
    }

    public static void SchemeChanged(InputManager.Scheme scheme)
    {
	    // Only the cache is cleared here; the new asset is loaded lazily on the next Instance
	    // read.
	    ms_Instance = null;
	    switch (scheme)
	    {
		    case InputManager.Scheme.Gamepad:
		    {
			    var controller = UnityEngine.InputSystem.Gamepad.current;

			    // XInput controllers and a missing gamepad skip the type checks and land on the
			    // Xbox path below.
			    if (controller != null && controller is not UnityEngine.InputSystem.XInput.XInputController)
				{
					// For Nintendo Switch
					if (controller is UnityEngine.InputSystem.Switch.SwitchProControllerHID)
					{
						// Each matched type returns at once so the Xbox default at the end of the
						// block does not overwrite the path.
						ms_Path = SWITCH_PATH;
						return;
					}
				    else if (controller is UnityEngine.InputSystem.DualShock.DualSenseGamepadHID)
				    {
					    ms_Path = PS5_PATH;
					    return;
				    }
				    else if(controller is UnityEngine.InputSystem.DualShock.DualShockGamepad)
				    {
					    ms_Path = PS4_PATH;
					    return;
				    }
			    }

			    // Reached for no current gamepad, an XInput controller, or any unmatched gamepad
			    // type.
			    ms_Path = XBOX_PATH;
		    }
				 
				 break;
		    case InputManager.Scheme.Mobile:
			    ms_Path = TOUCH_PATH;
				break;
		    // Every scheme other than Gamepad and Mobile uses the mouse sprites.
		    default:
			    ms_Path = MOUSE_PATH;
			    break;
	    }
    }
    

    void Sync()
    {
	    // With no sprite asset assigned, every synced field keeps its previous value, which is
	    // null after a fresh load.
	    if(m_Sprites != null)
	    {
		    Sprite GetSprite(TMP_SpriteCharacter spriteChar)
		    {
			    // Uses glyphIndex as a position in spriteGlyphTable, so the table must be ordered
			    // by glyph index; for example, a character with glyphIndex 4 reads the fifth
			    // glyph.
			    return m_Sprites.spriteGlyphTable[(int)spriteChar.glyphIndex].sprite;
		    }
		    
		    // Characters whose names match no case are ignored; if two share a name, the later one
		    // in the table wins.
		    foreach (var spr in m_Sprites.spriteCharacterTable)
		    {
			    switch (spr.name)
			    {
				    case "LStick": 				m_LStick = GetSprite(spr);   break;
				    case "LStickL": 			m_LStickL = GetSprite(spr);  break;
				    case "LStickR": 			m_LStickR = GetSprite(spr);  break;
				    case "LStickU": 			m_LStickU = GetSprite(spr);  break;
				    case "LStickD": 			m_LStickD = GetSprite(spr);  break;
				    case "LStickH": 			m_LStickH = GetSprite(spr);  break;
				    case "LStickV": 			m_LStickV = GetSprite(spr);  break;
				    case "LStickAll": 			m_LStickAll = GetSprite(spr);break;
				    case "LStickClockwise": 	m_LStickClockwise = GetSprite(spr);break;
				    case "LStickAnticlockwise": m_LStickAnticlockwise = GetSprite(spr);break;
				    case "RStick": 				m_RStick = GetSprite(spr);   break;
				    case "RStickV": 			m_RStickV = GetSprite(spr);  break;
				    case "ButtonNorth": 		m_NorthButton = GetSprite(spr);  break;
				    case "ButtonEast": 			m_EastButton = GetSprite(spr);   break;
				    case "ButtonSouth": 		m_SouthButton = GetSprite(spr);  break;
				    case "ButtonWest": 			m_WestButton = GetSprite(spr);   break;
				    case "LShoulder": 			m_LeftShoulder = GetSprite(spr); break;
				    case "RShoulder": 			m_RightShoulder = GetSprite(spr);break;
				    case "Menu1": 				m_Menu1 = GetSprite(spr); 		 break;
				    case "Menu2": 				m_Menu2 = GetSprite(spr); 		 break;
				    case "Tap": 				m_Tap = GetSprite(spr);          break;
				    case "Tap2": 				m_Tap2 = GetSprite(spr);         break;
				    case "TapOnTime": 			m_TapOnTime = GetSprite(spr);    break;
				    case "DragL": 				m_DragL = GetSprite(spr);        break;
				    case "DragR": 				m_DragR = GetSprite(spr);        break;
				    case "DragU": 				m_DragU = GetSprite(spr);        break;
				    case "DragD": 				m_DragD = GetSprite(spr);        break;
				    case "DragH": 				m_DragH = GetSprite(spr);        break;
				    case "DragV": 				m_DragV = GetSprite(spr);        break;
				    case "DragAll": 			m_DragAll = GetSprite(spr);      break;
				    case "DragClockwise": 		m_DragClockwise = GetSprite(spr);      break;
				    case "DragAnticlockwise": 	m_DragAnticlockwise = GetSprite(spr);  break;
				    case "UpArrowKey": 			m_UpArrowKey = GetSprite(spr);   break;
				    case "DownArrowKey": 		m_DownArrowKey = GetSprite(spr); break;
				    case "LeftArrowKey": 		m_LeftArrowKey = GetSprite(spr); break;
				    case "RightArrowKey": 		m_RightArrowKey = GetSprite(spr);break;
				    case "MenuKey": 			m_MenuKey = GetSprite(spr);      break;
			    }
		    }
	    }
    }
}
