/*
 * Runs a card-marking mini game. Cards from a deck are shown in a Spine hand skeleton; the player
 * scrolls through them by swipe, pointer drag or gamepad, picks one, and either paints points on
 * it with a brush or views an existing mark. Input callbacks only set flags, which Update and the
 * painting coroutines read and clear. The deck position is a float: its integer part selects a
 * card and its fraction scrubs a paused, looping advance animation, while UpdateCards, hooked to
 * the skeleton's UpdateComplete, rebuilds the skin and card textures from that position. After a
 * card is chosen, BrushPaint or DisplayCardMark runs until the mark ends, scores painted cards and
 * mistakes, and ResetToSelection returns to scrolling. Update starts FinalExit once enough cards
 * are painted or mistakes pass the allowance, and teaching flags make Run jump to scripted preview
 * or explanation coroutines instead.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// This function handles the interactions for the PAINT MARK mini game where the
/// player is tasked with marking a set of cards. The player swipes
/// through the cards displayed on the table
/// </summary>
public class MarkHiddenPaintAct : Technique, IGameEventListener
{
	/// <summary>
	/// Settings asset that supplies every animation name, skin name, coordinate range, sprite and
	/// tuning value read below; the inspector button calls DebugRun so the game can be started from
	/// the editor.
	/// </summary>
	[InspectorButton(nameof(DebugRun), typeof(MarkHiddenPaintAct), false, null, false, null)]
	[SerializeField]
	private MarkHiddenPaintSettings m_settings;

	// DATA
	[SerializeField]
	private bool m_manualPlayerSkin;
	/// <summary>
	/// Shared bool that the guided explanation sets to false once its last phase is done.
	/// </summary>
	[SerializeField]
	private BoolVar m_blackWhiteBool;
	/// <summary>
	/// When true, Run activates the painter UI with the paint target and mistake allowance, each
	/// painted card reports CardMarked and MistakeMarked to it, and outside copy mode mistakes are
	/// only scored while this is true.
	/// </summary>
	[SerializeField]
	private bool m_displayMarkUI = true;

	// REFERENCES
	[Space]
	[SerializeField]
	private SkeletonAnimation m_handsSkeleton;
	/// <summary>
	/// Separate skeleton for the brush, so its start, paint and end animations play on their own
	/// track without replacing the hand animation on m_handsSkeleton.
	/// </summary>
	[SerializeField]
	private SkeletonAnimation m_brushSkeleton;
	/// <summary>
	/// Element i belongs to visible card slot i, and slot i shows deck index selected + 3 - i, so
	/// element 3 is the selected card; UpdateCards switches each collider off when its slot is
	/// empty, which keeps taps on empty slots from hitting anything.
	/// </summary>
	[Header("Colliders")]
	[SerializeField]
	private Collider2D[] m_cardColliders;
	/// <summary>
	/// Shown only while deck[0] has scrolled out of the visible slots, so a tap on it can still
	/// select the first card.
	/// </summary>
	[SerializeField]
	private Collider2D m_topCardCollider;

	[Space]
	[SerializeField]
	private PainterUI m_painterUI;

	[Space]
	[SerializeField]
	private Interaction m_interaction;

	/// <summary>
	/// Three diamond overlays, one per input scheme: the precise one for mouse, the plain one for
	/// gamepad and the touch one for touch; BrushPaint activates just the one matching the scheme
	/// and every exit path hides all three.
	/// </summary>
	[Space]
	[SerializeField]
	private GameObject m_diamondShape;
	[SerializeField]
	private GameObject m_diamondPreciseShape;
	[SerializeField]
	private GameObject m_diamondTouchShape;
	[SerializeField]
	private Collider2D m_diamondCollider;
	[SerializeField]
	private Collider2D m_diamondPreciseCollider;
	[SerializeField]
	private Collider2D m_diamondTouchCollider;
	/// <summary>
	/// Element i stands for the marking point CardMarkingData.PointFromIndex(i) and also picks
	/// m_settings.m_rowMarkSkins[i] and m_settings.m_highlightAnimations[i], so the order of the
	/// three collider arrays must match those lists.
	/// </summary>
	[SerializeField]
	private Collider2D[] m_diamondIndividualColliders;
	/// <summary>
	/// Mouse-painting colliders, hit-tested against the unoffset world point under the pointer.
	/// </summary>
	[SerializeField]
	private Collider2D[] m_diamondIndividualPreciseColliders;
	/// <summary>
	/// Touch-painting colliders; the same index i also picks the sprite and highlight renderer in
	/// the two arrays below.
	/// </summary>
	[SerializeField]
	private Collider2D[] m_diamondIndividualTouchColliders;
	/// <summary>
	/// A touch sprite switches to the selected sprite when its point is painted and returns to the
	/// unselected sprite in Run and when touch painting ends.
	/// </summary>
	[SerializeField]
	private SpriteRenderer[] m_diamondTouchSprites;
	/// <summary>
	/// Highlight alpha is 1 only for the point currently under the finger and 0 for all others.
	/// </summary>
	[SerializeField]
	private SpriteRenderer[] m_diamondTouchHighlight;
	
	//Settings to modify BrushMode
	[Header("BRUSH Settings")]
	[SerializeField]
	private bool m_brushMode;
	/// <summary>
	/// Visible brush, moved in the painting coordinate space; Run parks it hidden at y 50 and
	/// BrushPaint brings it in at y 21 once the start animation begins.
	/// </summary>
	[SerializeField]
	private Transform m_brush;
	[Space]
	[SerializeField]
	private Transform m_controllerBrush;

	/// <summary>
	/// After a card is painted, receives the marked points together with the name of the card that
	/// OnSelectingComplete moved to the end of the deck.
	/// </summary>
	[Space]
	[SerializeField]
	private SpriteMerge m_mergeSprites;

	/// <summary>
	/// Icons that the explanation coroutines fade in one after another at 0.4 s intervals; Run and
	/// BrushPaint reset them to invisible and inactive.
	/// </summary>
	[Header("Teaching Settings")]
	[SerializeField]
	private GameObject[] m_explanationIcons;
	/// <summary>
	/// When set, Run only plays PainPreview, showing the brush-ready pose, and never starts the
	/// game.
	/// </summary>
	[SerializeField]
	private bool m_brushReminderMode;
	/// <summary>
	/// Picks the free explanation path in Run and, during play, shows the swipe and tap hints and
	/// sends a phase instead of opening a card whose value has no Face bits.
	/// </summary>
	[SerializeField]
	private bool m_painterFreeExplanationMode;
	/// <summary>
	/// Guided explanation: Run starts the explanation coroutine, painting ends after one stroke,
	/// and a wrong point on a face card triggers the fail phase.
	/// </summary>
	[SerializeField]
	private bool m_painterExplanation;
	/// <summary>
	/// When set, the entry animation gets no completion handler, so m_isPlaying stays false and
	/// Update never runs the game.
	/// </summary>
	[SerializeField]
	private bool m_staticMode;
	/// <summary>
	/// Run sets the paint target to 3 cards with this flag and to 6 without it.
	/// </summary>
	[SerializeField]
	private bool m_limitedMarkingMode;
	/// <summary>
	/// Both feedback events may be left unassigned; RaiseFeedbackEvent skips a null event.
	/// </summary>
	[SerializeField]
	private GameEvent notEnoughFeedback;
	[SerializeField]
	private GameEvent wellDoneFeedback;
	/// <summary>
	/// Turned on by ResetToSelection in observe mode once enough face cards in a row have been
	/// opened.
	/// </summary>
	[SerializeField]
	private GameObject m_lowValueViewReminder;
	[SerializeField]
	private bool m_debugObserveMode;
	
	[Header("Misc")]
	[SerializeField]
	private bool m_copyExistingMarkMode;
	/// <summary>
	/// Outside copy mode, with the mark UI shown and mistakes allowed, an Ace, King, Queen or Jack
	/// counts as a mistake unless its mark is exactly its one required point.
	/// </summary>
	[SerializeField]
	private bool m_requireMarkingToComteSystem;
	/// <summary>
	/// Makes Run play the scripted BrushPaintPreview and skip activating the painter UI.
	/// </summary>
	[SerializeField]
	private bool m_brushPaintingPreview;
	
	[Space]
	[SerializeField]
	private GameObject m_paintUILabel;
	
	/// <summary>
	/// Shared bool held true while a card is open in the paint or display view and false otherwise.
	/// </summary>
	[SerializeField]
	private BoolVar m_displayBackUi;
	[Space]
	[SerializeField]
	private List<Vector3> m_previewBrushPaintPositions;

	// PARAMETERS
	private const int VISIBLE_CARD_COUNT = 6;

	/// <summary>
	/// Visible slot 3 holds the selected card, slots 0 to 2 show the next three cards and slots 4
	/// and 5 the previous two; the same value keeps the pack skin at its first entry for the first
	/// four indices.
	/// </summary>
	private const int SELECTED_CARD_INDEX_OFFSET = 3;

	/// <summary>
	/// A free scroll slower than this many cards per second triggers the snap to a card; swipe
	/// speeds are also raised to at least this value.
	/// </summary>
	private const float MINIMUM_SCROLL_SPEED = 1.0f;

	private const string TOP_CARD_SLOT_NAME = "TopCard";

	private const string TOP_CARD_ATTACHMENT_NAME = "TopCard";

	public override string TechniqueName => "MarkHiddenPaint";

	// VARIABLES

	// Status variables
	private enum State
	{
		Stable,         // The cards are currently not moving
		Scrolling,      // The player is currently scrolling the cards
		AutoScrolling,  // The cards are being auto-scrolling to a target
		Selecting       // The player is currently selecting a card
	}
	// Status variables
	private bool m_isPlaying;
	/// <summary>
	/// Deck owned by the caller; OnSelectingComplete reorders it in place by moving each selected
	/// card to the end.
	/// </summary>
	private Cards m_deck;
	/// <summary>
	/// Track of the looping advance animation, which deck position scrubs; it is null after Run
	/// until Update or AutoScrollToCardCoroutine calls PlayAdvancedAnim.
	/// </summary>
	private TrackEntry m_track;

	// Menu cards variables
	private IEnumerator m_autoScrollToCardCoroutine;
	/// <summary>
	/// Signed speed in deck positions per second: positive moves toward the last card and negative
	/// toward the first.
	/// </summary>
	private float m_scrollSpeed;
	/// <summary>
	/// Kept in [0, deck count - 1] by clamping while scrolling and by snapping to an index when an
	/// auto-scroll ends.
	/// </summary>
	private float m_deckPosition;
	/// <summary>
	/// Tween driving m_deckPosition during an auto-scroll; it is killed when a new auto-scroll
	/// replaces the old one.
	/// </summary>
	private Tween m_scrollTween;

	// Mouse input variables
	private Vector2 m_lastMousePosition;
	/// <summary>
	/// Separates a tap from a swipe: a release or validate press only selects a card while this is
	/// false.
	/// </summary>
	private bool m_hasDragged;
	/// <summary>
	/// Turns true on the first drag or card opening, which hides the swipe hint for the rest of the
	/// session.
	/// </summary>
	private bool m_hasTouchedCards = false;

	// Gameplay logic variables
	private State m_state;
	private bool m_cardSelected;
	/// <summary>
	/// Points painted on the open card; UpdateCards draws a row mark skin for each set flag, so
	/// ResetToSelection clears it before scrolling resumes.
	/// </summary>
	private CardMarkingData.Points m_markedList;
	/// <summary>
	/// Reference mark for copy mode, compared with m_markedList for exact equality.
	/// </summary>
	private CardMarkingData.Points m_existingMark;
	/// <summary>
	/// Ends the painting or viewing loop; set by MarkEnd, by the exit event and, in guided
	/// explanation, by releasing after a stroke.
	/// </summary>
	private bool m_markEnd;
	private bool m_displayEndIcon;
	/// <summary>
	/// Direction of the last speed decay, true for positive; when the scroll slows down it decides
	/// whether the snap goes to the next card or stays on the current floor index.
	/// </summary>
	private bool m_posMovement;
	private bool m_observeMode;
	private int m_paintedCount;
	/// <summary>
	/// A negative allowance turns the mistake limit off, because Update only ends the game when the
	/// allowance is at least 0.
	/// </summary>
	private int m_mistakeAllowedCount;
	private int m_mistakeCount;
	/// <summary>
	/// Once a card without Face bits is opened in observe mode, this stops any further counting of
	/// face cards.
	/// </summary>
	private bool m_observeIgnore;
	/// <summary>
	/// Number of face cards opened in a row in observe mode; compared with the settings threshold
	/// in ResetToSelection.
	/// </summary>
	private int m_observeHighCardsCount;
	private List<Card> m_paintedCardList;

	//SKIN TO OVERLAY
	private Skin m_playerSkin;
	/// <summary>
	/// True between _OnEnable and _OnDisable; Run uses it to detach the UpdateCards handler that
	/// _OnEnable attached before attaching it again.
	/// </summary>
	private bool m_skinSetup;

	// Highlight Data
	private int m_highlightIndex = -1;

	// OTHER VARIABLES
	private readonly string[] m_cardSlotNames = 
	{
		"Common/cardblank0",
		"Common/cardblank1",
		"Common/cardblank2",
		"Common/cardblank3",
		"Common/cardblank4",
		"Common/cardblank5",
	};

	/// <summary>
	/// Paired index by index with m_cardSlotNames: slot i's attachment is looked up under both
	/// names.
	/// </summary>
	private readonly string[] m_cardAttachmentNames = 
	{
		"Card 0", 
		"Card 1", 
		"Card 2",
		"Card 3", 
		"Card 4", 
		"Card 5",
	};
	
	//Controller related
	private float exitT;
	/// <summary>
	/// Time spent stable and untouched; the swipe hint appears once it reaches the settings wait.
	/// </summary>
	private float swipeT;
	/// <summary>
	/// Time spent stable with the gamepad interaction prompt hidden.
	/// </summary>
	private float t;
	
	private GameplayInputActions m_inputActions;
	private Vector2 m_inputPosition;
	/// <summary>
	/// One-shot press edges written by the input callbacks, or synthesized from the stick in
	/// Update, and cleared by whichever loop consumes them; m_inputPress stays true from the start
	/// of a press until its release is handled.
	/// </summary>
	private bool m_inputPressDown;
	private bool m_inputPress;
	private bool m_inputPressUp;
	/// <summary>
	/// Scheme flags are read again in Run, but _OnDisable unsubscribes the handler set chosen by
	/// the gamepad flag, so it must still hold the value it had when the handlers were attached.
	/// </summary>
	private bool m_touchInput;
	private bool m_controllerDeviceInput;

	//Controller Buttons
	private bool m_quitButtonPressed;
	/// <summary>
	/// Held while the validate binding is down; consumers clear it so one press acts only once.
	/// </summary>
	private bool m_validateButtonPressed;
	private bool m_dpadNorthButtonPress;
	private bool m_dpadSouthButtonPress;
	private bool m_dpadWestButtonPress;
	private bool m_dpadEastButtonPress;
	

	#region CONFIGURE

	/// <summary>
	/// Write-only switches that a caller sets before Run; each one only stores its value in the
	/// matching field.
	/// </summary>
	public bool BrushPaintingPreview
	{
		set => m_brushPaintingPreview = value;
	}

	public bool BrushModeReminder
	{
		set => m_brushReminderMode = value;
	}
	
	public bool PainterFreeModeExplanation
	{
		set => m_painterFreeExplanationMode = value;
	}

	public bool PainterExplanation
	{
		set => m_painterExplanation = value;
	}

	public bool StaticMode
	{
		set => m_staticMode = value;
	} 
	
	public bool LimitedMarkingMode
	{
		set => m_limitedMarkingMode = value;
	}

	public bool CopyExistingMarkMode
	{
		set => m_copyExistingMarkMode = value;
	}

	public bool DisplayMarkUI
	{
		set => m_displayMarkUI = value;
	}

	public bool RequireMarkingToComteSystem
	{
		set => m_requireMarkingToComteSystem = value;
	}
	#endregion

	#region ACCESSORS

	private Spine.AnimationState m_animState => m_handsSkeleton.AnimationState;
	private Spine.AnimationState m_brushState => m_brushSkeleton.AnimationState;
	/// <summary>
	/// The pack skins come from the 52-card list or the other list, following the same m_use52
	/// setting that DebugRun uses to build the deck.
	/// </summary>
	private string[] m_packSkinsInUse => m_settings.m_use52 ? m_settings.m_packSkins : m_settings.m_otherPackSkins;
	/// <summary>
	/// False when no track has been set yet or when another animation, such as select or exit, has
	/// replaced the advance animation on track 0.
	/// </summary>
	private bool m_isPlayingAdvanceAnim => m_track?.Animation?.Name == m_settings.m_advanceAnim;

	/// <summary>
	/// Selected card index, e.g. a deck position of 4.7 gives card 4.
	/// </summary>
	private int m_selectedCardIndex => Mathf.FloorToInt(m_deckPosition);

	/// <summary>
	/// Fraction of the deck position times the animation length, e.g. position 4.25 with a 2 s
	/// animation gives track time 0.5 s, so one card's scroll plays the advance animation exactly
	/// once.
	/// </summary>
	private float m_trackTime => (m_deckPosition - Mathf.Floor(m_deckPosition)) * m_track.Animation.Duration;
	#endregion

	private void OnPointerInteraction(InputAction.CallbackContext ctx)
	{
		// In the gamepad map this is the stick vector and otherwise a screen position; the
		// painting and tap code treat it according to the active scheme.
		m_inputPosition = ctx.ReadValue<Vector2>();
	}
	
	private void OnPointerPressStarted(InputAction.CallbackContext ctx)
	{
		// Leading edge of a press, consumed by Update to anchor a drag or by the paint loops to
		// place a mark.
		m_inputPressDown = true;
	}

	private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
	{
		m_inputPress = true;
	}

	private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
	{
		m_inputPressUp = true;
	}
	
	private void OnPointerControllerQuitStarted(InputAction.CallbackContext ctx)
	{
		// Quit and validate mirror the held state of their bindings: started sets the flag and
		// canceled clears it.
		m_quitButtonPressed = true;
	}

	private void OnPointerControllerQuitCanceled(InputAction.CallbackContext ctx)
	{
		m_quitButtonPressed = false;
	}

	private void OnPointerControllerValidateStarted(InputAction.CallbackContext ctx)
	{
		m_validateButtonPressed = true;
	}

	private void OnPointerControllerValidateCanceled(InputAction.CallbackContext ctx)
	{
		m_validateButtonPressed = false;
	}

	/// <summary>
	/// D-pad flags also mirror held state: performed sets them and canceled clears them.
	/// </summary>
	private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadNorthButtonPress = true;
	}

	private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadSouthButtonPress = true;
	}

	private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadWestButtonPress = true;
	}

	private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadEastButtonPress = true;
	}
	
	private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadNorthButtonPress = false;
	}

	private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadSouthButtonPress = false;
	}

	private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadWestButtonPress = false;
	}

	private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadEastButtonPress = false;
	}

	private void Awake()
	{
		// The input action set comes from the InputManager singleton, so that object has to exist
		// before this component wakes.
		m_inputActions = InputManager.Instance.GameplayInputActions;
	}

	protected override void _OnEnable()
	{
		// Registers for the exit event so that OnEventRaised can end the current mark.
		m_settings.m_exitTechnique.RegisterListener(this);
		
		// The active scheme at enable time picks which handlers are attached; _OnDisable relies on
		// the same flag to detach exactly that set.
		m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		m_touchInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
		InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
		InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
		if (m_controllerDeviceInput)
		{
			m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteraction;
			m_inputActions.Pointer.QuitBinding.started += OnPointerControllerQuitStarted;
			m_inputActions.Pointer.QuitBinding.canceled += OnPointerControllerQuitCanceled;
			m_inputActions.Pointer.ValidateBinding.started += OnPointerControllerValidateStarted;
			m_inputActions.Pointer.ValidateBinding.canceled += OnPointerControllerValidateCanceled;
			m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
			m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
			m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
			m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
			m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
			m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
			m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
			m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
		}
		else
		{
			m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteraction;
			m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
			m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
			m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
		}

		// Both UI flags start false; BrushPaint and DisplayCardMark turn the back UI on while a
		// card is open.
		preventRightButtonDisplayVar.value = false;
		m_displayBackUi.value = false;
		
		//Skin management
		m_skinSetup = true;
		// The player skin is either looked up by the name in settings or supplied by the skin
		// selector for the character named Player.
		m_playerSkin = m_manualPlayerSkin ? m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_playerInitSkin) : SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handsSkeleton.Skeleton);
		m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin")); // Using the attachment selection by name, we need an already setup skin. I dont know way but thats the way it works
		// UpdateCards runs after every skeleton update, so the card textures follow each pose
		// change, including the Update(0) calls made while scrolling.
		m_handsSkeleton.UpdateComplete += UpdateCards;
		m_handsSkeleton.Initialize(false);

		// Plays the entry pose on enable; Run sets it again and attaches the completion handler
		// that starts play.
		m_animState.SetAnimation(0, m_settings.m_entryAnim, false);
	}

	protected override void _OnDisable()
	{
		m_settings.m_exitTechnique.UnregisterListener(this);
		
		m_skinSetup = false;
		InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
		InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
		// Uses the stored gamepad flag rather than the current scheme so that the handlers
		// attached in _OnEnable are the ones removed.
		if (m_controllerDeviceInput)
		{
			m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteraction;
			m_inputActions.Pointer.QuitBinding.started -= OnPointerControllerQuitStarted;
			m_inputActions.Pointer.QuitBinding.canceled -= OnPointerControllerQuitCanceled;
			m_inputActions.Pointer.ValidateBinding.started -= OnPointerControllerValidateStarted;
			m_inputActions.Pointer.ValidateBinding.canceled -= OnPointerControllerValidateCanceled;
			m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
			m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
			m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
			m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
			m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
			m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
			m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
			m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
		}
		else
		{
			m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteraction;
			m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
			m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
			m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
		}
	}

	public void DebugRun()
	{
		// Builds a fresh deck of 52 or 32 cards according to the settings and starts a session
		// with the editor mistake allowance and the inspector brush and observe values.
		var deck = new Cards();
		if (m_settings.m_use52) deck.FreshDeck(true);
		else deck.Fresh32Deck(true);
		Run(deck, m_brushMode, m_settings.m_allowedMistakeEditor, m_debugObserveMode);
	}

	/// <summary>
	/// Starts the mini game
	/// </summary>
	/// <param name="deck">The deck to use as input</param>
	/// <param name="mistakesAllowed"></param>
	/// <param name="brushMode">Should the player draw paint marks or toggle them?</param>
	public void Run(Cards deck, bool brushMode = true, int mistakesAllowed = 1, bool observeMode = false)
	{
		// Enabling the component and stopping leftover coroutines lets Run restart a session that
		// is already in progress.
		// A scheme change since enable swaps the input handlers here, without the disable that
		// would report the technique finished.
		if (isActiveAndEnabled && (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad) != m_controllerDeviceInput)
		{
			_OnDisable();
			// _OnEnable attaches UpdateCards again, so it is removed here first to keep a single
			// subscription.
			m_handsSkeleton.UpdateComplete -= UpdateCards;
			_OnEnable();
		}
		enabled = true;
		// Stops any painting, auto-scroll or explanation coroutine from the previous session
		// before the fields they use are reset.
		StopAllCoroutines();

		m_brushMode = brushMode;
		m_mistakeAllowedCount = mistakesAllowed;
		m_mistakeCount = 0;
		m_observeMode = observeMode;
		m_observeHighCardsCount = 0;
		m_lowValueViewReminder.SetActive(false);

		//Reset brush positions and deactivate back ui
		m_handsSkeleton.gameObject.GetComponent<Transform>().localPosition = m_settings.m_startHandPosition;
		// Parks the brush off the card at y 50 while it is hidden; BrushPaint later moves it to y
		// 21.
		m_brush.localPosition = new Vector3(0.0f, 50.0f, 0.0f);
		m_brush.gameObject.SetActive(false);

		m_deck = deck;
		m_paintedCardList = new List<Card>();

		// Reset status variables
		m_paintedCount = 0;
		// Resets the touch overlay sprites and highlights so that marks from a previous session
		// are not shown.
		for (int i = 0; i < m_diamondTouchSprites.Length; i++)
		{
			m_diamondTouchSprites[i].sprite = m_settings.m_unselectedSprite;
		}
		
		for (int i = 0; i < m_diamondTouchHighlight.Length; i++)
		{
			var tempColor = m_diamondTouchHighlight[i].color;
			tempColor.a = 0f;
			m_diamondTouchHighlight[i].color = tempColor;
		}
		
		for (int i = 0; i < m_explanationIcons.Length; i++)
		{
			// Completing any running fade first keeps an old DOFade from bringing the icon back
			// after its alpha is set to 0.
			m_explanationIcons[i].GetComponent<Image>().DOComplete();
			var tempColor = m_explanationIcons[i].GetComponent<Image>().color;
			tempColor.a = 0;
			m_explanationIcons[i].GetComponent<Image>().color = tempColor;
			m_explanationIcons[i].SetActive(false);
		}
		
		
		m_diamondShape.SetActive(false);
		m_diamondPreciseShape.SetActive(false);
		m_diamondTouchShape.SetActive(false);
		m_displayBackUi.value = false;
		m_paintUILabel.SetActive(false);
		m_interaction.Deactivate();
		m_painterUI.Deactivate();
		m_controllerBrush.localPosition = m_settings.m_controllerOriginalBrushPosition;

		// Reset menu cards variables
		m_deckPosition = 0.0f;
		m_scrollSpeed = 0.0f;
		m_state = State.Stable;
		
		// Remove leftover track data
		m_track = null;
		// No row is highlighted; UpdateCards adds a highlight skin only while this is not -1.
		m_highlightIndex = -1;
		
		

		// Reset gameplay logic variables
		m_settings.m_toPaintCount = m_limitedMarkingMode ? 3 : 6;
		// Every Run starts from an empty mark.
		m_markedList = CardMarkingData.Points.None;

		if (m_copyExistingMarkMode)
		{
			// Only the first paint-marked card is copied; if no card is marked, m_existingMark
			// keeps whatever value it held before.
			for (int i = 0; i < m_deck.Count; i++)
			{
				if (m_deck[i].isPaintMarked)
				{
					m_existingMark = m_deck[i].markedPoints;
					break;
				}
			}
		}

		// Detaches the handler added by _OnEnable or an earlier Run before attaching it again
		// below, so each skeleton update calls UpdateCards once.
		if (m_skinSetup) m_handsSkeleton.UpdateComplete -= UpdateCards;
		m_playerSkin = m_manualPlayerSkin ? m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_playerInitSkin) : SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handsSkeleton.Skeleton);
		m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin")); // Using the attachment selection by name, we need an already setup skin. I dont know way but thats the way it works
		m_handsSkeleton.UpdateComplete += UpdateCards;


		m_markEnd = false;
		m_displayEndIcon = false;
		m_cardSelected = false;
		m_isPlaying = false;
		m_hasTouchedCards = false;
		m_hasDragged = false;
		m_cardSelected = false;
		m_inputPressDown = false;
		m_inputPress = false;
		m_inputPressUp = false;
		m_touchInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
		m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		m_quitButtonPressed = false;
		m_validateButtonPressed = false;

		// The painter UI gets the paint target and allowed mistakes, but not during the brush
		// preview.
		if (m_displayMarkUI && !m_brushPaintingPreview)
		{
			m_painterUI.Activate(m_settings.m_toPaintCount, mistakesAllowed);
		}
		
		//Brush paint preview
		if (m_brushPaintingPreview)
		{
			// Each teaching branch returns before the entry animation is given a completion
			// handler, so m_isPlaying stays false and Update leaves the game idle while the
			// coroutine runs.
			StartCoroutine(BrushPaintPreview());
			return;
		}
		
		//Brush reminder
		if (m_brushReminderMode)
		{
			StartCoroutine(PainPreview());
			return;
		}
		
		//Explanation
		if (m_painterExplanation)
		{
			// With the free explanation flag clear, the guided explanation coroutine runs; with it
			// set, the free explanation runs.
			if (!m_painterFreeExplanationMode)
			{
				StartCoroutine(PrainterExplanationPartTwo());
			}
			else
			{
				StartCoroutine(PainterExplanationPartTwo());
			}

			return;
		}
		// Normal start: the entry animation plays at normal speed and play begins in
		// OnEntryComplete.
		var entry = m_animState.SetAnimation(0, m_settings.m_entryAnim, false);
		m_animState.TimeScale = 1.0f;

		if (!m_staticMode)
		{
			entry.Complete += OnEntryComplete;
		}
	}

	private void OnEntryComplete(TrackEntry trackEntry)
	{
		// Detaches itself so that a later entry animation does not call this handler twice, then
		// opens play and starts the suspicion timer.
		trackEntry.Complete -= OnEntryComplete;
		m_isPlaying = true;
		suspicionSystem.StartTiming();
	}

	#region UPDATES

	/// <summary>
	/// Adds a selection of cards to the skeleton
	/// </summary>
	/// <param name="animation"></param>
	private void UpdateCards(ISkeletonAnimation animation)
	{
		// The current skin is cleared and refilled on every call, so the attachments always
		// reflect the present deck position, mark flags and highlight.
		var skeleton = m_handsSkeleton.Skeleton;
		var currentSkin = skeleton.Skin;

		// Clear only the attachments but not FromAnimation's blend attachments
		currentSkin.Attachments.Clear();

		string outputSkin;

		// Last index that still uses a middle pack skin, e.g. 52 cards give 52 - 1 - 3 = 48.
		int cardsMax = m_deck.Count - 1 - SELECTED_CARD_INDEX_OFFSET;
		int cardIndex = m_selectedCardIndex;

		// At the beginning of the deck, Hand1
		if (cardIndex < SELECTED_CARD_INDEX_OFFSET + 1)
		{
			outputSkin = m_packSkinsInUse[0];
		}
		// At the end of the deck, Hand4
		else if (cardIndex >= cardsMax)
		{
			outputSkin = m_packSkinsInUse[m_packSkinsInUse.Length - 1];
		}
		else
		{
			// Middle indices spread over the inner pack skins, leaving the first and last for the
			// ends. Example with 6 skins and 52 cards: index 26 gives InverseLerp(4, 48, 26) =
			// 0.5, 3 * 0.5 = 1.5, RoundToInt gives 2, and adding 1 picks skin 3.
			int skinIndex =
				Mathf.RoundToInt((m_packSkinsInUse.Length - 3)
				                 * Mathf.InverseLerp(SELECTED_CARD_INDEX_OFFSET + 1, cardsMax, cardIndex));
			outputSkin = m_packSkinsInUse[skinIndex + 1];
		}

		// Copy new skin attachments
		currentSkin.AddAttachments(m_playerSkin);
		// Combines the player's hand attachments with the chosen pack skin before any mark or
		// highlight skins are added.
		currentSkin.AddAttachments(skeleton.Data.FindSkin(outputSkin));

		// Add mark textures
		if ((int) m_markedList != 0)
		{
			// Each set flag adds its row mark skin, with index i matched to the flag through
			// PointFromIndex.
			for (int i = 0; i < CardMarkingData.NumIndices; i++)
			{
				var point = CardMarkingData.PointFromIndex(i);
				if (m_markedList.HasFlag(point))
				{
					currentSkin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rowMarkSkins[i]));
				}
			}
		}

		if (m_highlightIndex != -1)
		{
			// The hovered point shows its mark skin as a preview before it is painted.
			currentSkin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rowMarkSkins[m_highlightIndex]));
		}
		
		// Set the skeleton pose
		skeleton.UpdateCache();
		// Resetting slots to the setup pose and applying the animation again makes the rebuilt
		// skin's attachments visible in this same update.
		skeleton.SetSlotsToSetupPose();
		m_animState.Apply(skeleton);

		// Select the output textures
		for (int i = 0; i < VISIBLE_CARD_COUNT; ++i)
		{
			// Maps slot i to a deck index, e.g. selected card 10 shows cards 13, 12, 11, 10, 9 and
			// 8 in slots 0 to 5.
			int finalIndex = m_selectedCardIndex + SELECTED_CARD_INDEX_OFFSET - i;

			// If there is a card at this index, set its texture
			if (finalIndex >= 0 && finalIndex < m_deck.Count)
			{
				var card = m_deck[finalIndex];
				var ma = currentSkin.GetAttachment(m_cardSlotNames[i], m_cardAttachmentNames[i], skeleton);
				// Puts the card's atlas region on the slot attachment, so the card face follows
				// the deck contents.
				ma.SetRegion(CardAtlasRegions.instance[card], true);
				m_cardColliders[i].gameObject.SetActive(true);
			}
			// If there isn't a card at this index, clear the texture
			else
			{
				// Indices past either end of the deck leave the slot empty and switch off its
				// collider.
				skeleton.FindSlot(m_cardSlotNames[i]).Attachment = null;
				m_cardColliders[i].gameObject.SetActive(false);
			}
		}

		// Set the top card
		if (m_selectedCardIndex - SELECTED_CARD_INDEX_OFFSET >= 0)
		{
			// The top card is always deck[0] and appears once the selected index reaches 3, e.g.
			// at index 2 slot 5 still shows card 0 and the top card stays hidden.
			var card = m_deck[0];
			var ma = currentSkin.GetAttachment(TOP_CARD_SLOT_NAME, TOP_CARD_ATTACHMENT_NAME, skeleton);
			ma.SetRegion(CardAtlasRegions.instance[card], true);
			m_topCardCollider.gameObject.SetActive(true);
		}
		else
		{
			skeleton.FindSlot(TOP_CARD_SLOT_NAME).Attachment = null;
			m_topCardCollider.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		// Nothing happens before the entry animation completes, during the select animation, or
		// while a card is open.
		if (!m_isPlaying || m_state == State.Selecting || m_cardSelected) return;
		
		// The game ends on reaching the paint target; FinalExit clears m_isPlaying before its
		// first yield, so the guard above stops these coroutines from starting a second time on
		// the next frame.
		if (m_paintedCount >= m_settings.m_toPaintCount)
		{
			if (m_painterFreeExplanationMode)
			{
				StartCoroutine(TutorialSucceed());
			}

			if (m_painterExplanation)
			{
				RaiseFeedbackEvent(true);
				StartCoroutine(PainterGuidedExplanationSucceed());
			}
			StartCoroutine(FinalExit());
			return;
		}
		else if (m_mistakeCount > m_mistakeAllowedCount && m_mistakeAllowedCount >= 0)
		{
			// Too many mistakes also end the game, e.g. an allowance of 1 ends it on the second
			// mistake.
			StartCoroutine(FinalExit());
			return;
		}
		else
		{
			if (m_controllerDeviceInput)
			{
				// The gamepad has no pointer press, so pushing the stick past 0.15 or holding
				// d-pad left or right creates a press edge and centering the stick creates the
				// release.
				if (Mathf.Abs(m_inputPosition.x) > 0.15f || m_dpadEastButtonPress || m_dpadWestButtonPress)
				{
					if (!m_inputPress)
					{
						m_inputPressDown = true;
						m_inputPress = true;
					}
				}
				else if (Mathf.Abs(m_inputPosition.x) <= 0.15f && m_inputPress && (!m_dpadEastButtonPress || !m_dpadWestButtonPress))
				{
					m_inputPressUp = true;
				}
			}

			// Pointer schemes get the pressed-interaction prompt on the selected card's collider
			// whenever the prompt is inactive.
			if (!m_interaction.isActive && !m_controllerDeviceInput)
			{
				m_interaction.Activate(InteractionType.Pressed, false, false);
				m_interaction.ProvideCollider(m_cardColliders[SELECTED_CARD_INDEX_OFFSET]);
			}


			// Counts up to the settings delay and then stops.
			if (exitT < m_settings.m_timeBeforeShowExit)
			{
				exitT += Time.deltaTime;
			}
			
			// Free scroll slows down linearly toward 0 without crossing it, e.g. speed 3 with
			// decay 10 and a 0.1 s frame becomes 2.
			if (m_scrollSpeed > 0.0f)
			{
				m_posMovement = true;
				m_scrollSpeed -= m_settings.m_scrollSpeedDecay * Time.deltaTime;

				if (m_scrollSpeed < 0.0f)
				{
					m_scrollSpeed = 0.0f;
				}
			}

			if (m_scrollSpeed < 0.0f)
			{
				m_posMovement = false;
				m_scrollSpeed += m_settings.m_scrollSpeedDecay * Time.deltaTime;

				if (m_scrollSpeed > 0.0f)
				{
					m_scrollSpeed = 0.0f;
				}
			}

			// Update deck position

			// Do we have to auto-scroll to a card?
			bool needsToAutoScroll = Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED;

			// Once a drag scroll slows below the minimum, it snaps: at position 7.6 moving up the
			// target is 8, moving down it is 7, and the index is clamped to the deck.
			if (m_state == State.Scrolling & needsToAutoScroll)
			{
				int cardIndexToScrollTo = m_posMovement ? m_selectedCardIndex + 1 : m_selectedCardIndex;
				cardIndexToScrollTo = Mathf.Clamp(cardIndexToScrollTo, 0, m_deck.Count - 1);
				AutoScrollToCard(cardIndexToScrollTo, m_settings.m_autoScrollDuration);
			}

			if (m_inputPressDown)
			{
				m_inputPressDown = false;

				// Holding the mouse button
				m_hasDragged = false;
				// The drag anchor is set only at press time, so later deltas measure the total
				// drag since the press, not movement per frame.
				m_lastMousePosition = m_inputPosition;
				
			}

			if (m_inputPress && !m_controllerDeviceInput)
			{
				var mouseDelta = m_inputPosition - m_lastMousePosition;
				// A drag past the threshold sets full speed in its direction, e.g. a rightward
				// delta gives +m_maximumScrollSpeed.
				if (Mathf.Abs(mouseDelta.x) > m_settings.m_maxScrollSpeedThreshhold)
				{
					m_hasDragged |= (m_inputPosition != m_lastMousePosition);
					if (m_hasDragged)
					{
						m_state = State.Scrolling;
						m_hasTouchedCards = true;
					}

					if (mouseDelta.x > 0)
					{
						m_scrollSpeed = m_settings.m_maximumScrollSpeed;
					}
					else if (mouseDelta.x < 0)
					{
						m_scrollSpeed = -m_settings.m_maximumScrollSpeed;
					}
				}
				else if (m_inputPosition != m_lastMousePosition 
				         && Mathf.Abs(mouseDelta.x) > m_settings.m_swipeDeadzone)
				{
					// Only a real change of position counts as a drag, so holding still does not
					// block tap selection.
					m_hasDragged |= (m_inputPosition != m_lastMousePosition);
					if (m_hasDragged)
					{
						m_state = State.Scrolling;
						m_hasTouchedCards = true;
					}

					// Smaller drags scale speed by half the acceleration, e.g. delta 8 with
					// acceleration 0.5 gives 2; the result is kept between the minimum speed and
					// the maximum swipe speed in either direction.
					m_scrollSpeed = mouseDelta.x * m_settings.m_scrollAcceleration;
					m_scrollSpeed /= 2;
					// Maintain a minimum scolling speed
					if (Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED)
					{
						if (mouseDelta.x > 0.0f)
						{
							m_scrollSpeed = MINIMUM_SCROLL_SPEED;
						}
						else if (mouseDelta.x < 0.0f)
						{
							m_scrollSpeed = -MINIMUM_SCROLL_SPEED;
						}
					}
					else if (m_scrollSpeed > m_settings.m_maximumSwipeSpeed)
					{
						m_scrollSpeed = m_settings.m_maximumSwipeSpeed;
					}
					else if (m_scrollSpeed < -m_settings.m_maximumSwipeSpeed)
					{
						m_scrollSpeed = -m_settings.m_maximumSwipeSpeed;
					}
				}
			}
			else if (m_inputPress && m_controllerDeviceInput)
			{
				// A held d-pad direction overrides the stick with exactly 1 or -1.
				var inputVector = m_dpadEastButtonPress ? 1 : m_dpadWestButtonPress ? -1 : m_inputPosition.x;
				// Gamepad input runs through three bands: past the threshold gives full controller
				// speed, past the swipe deadzone gives the scaled swipe speed, and past 0.1 gives
				// speed proportional to the stick.
				if (Mathf.Abs(inputVector) > m_settings.m_maxScrollSpeedThreshhold)
				{
					m_hasDragged |= (m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress);
					if (m_hasDragged)
					{
						m_state = State.Scrolling;
						m_hasTouchedCards = true;
					}

					if (inputVector > 0)
					{
						m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed;
					}
					else if (inputVector < 0)
					{
						m_scrollSpeed = -m_settings.m_maximumControllerScrollSpeed;
					}
				}
				else if ((m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress)
				         && Mathf.Abs(inputVector) > m_settings.m_swipeDeadzone)
				{
					m_hasDragged |= (m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress);
					if (m_hasDragged)
					{
						m_state = State.Scrolling;
						m_hasTouchedCards = true;
					}

					m_scrollSpeed = inputVector * m_settings.m_scrollAcceleration;
					m_scrollSpeed /= 2;
					// Maintain a minimum scolling speed
					if (Mathf.Abs(m_scrollSpeed) < MINIMUM_SCROLL_SPEED)
					{
						if (inputVector > 0.0f)
						{
							m_scrollSpeed = MINIMUM_SCROLL_SPEED;
						}
						else if (inputVector < 0.0f)
						{
							m_scrollSpeed = -MINIMUM_SCROLL_SPEED;
						}
					}
					else if (m_scrollSpeed > m_settings.m_maximumSwipeSpeed)
					{
						m_scrollSpeed = m_settings.m_maximumSwipeSpeed;
					}
					else if (m_scrollSpeed < -m_settings.m_maximumSwipeSpeed)
					{
						m_scrollSpeed = -m_settings.m_maximumSwipeSpeed;
					}
				}
				else if ((m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress)
				         && Mathf.Abs(inputVector) > 0.1f)
				{
					m_hasDragged |= (m_inputPosition != m_lastMousePosition || m_dpadEastButtonPress || m_dpadWestButtonPress);
					if (m_hasDragged)
					{
						m_state = State.Scrolling;
						m_hasTouchedCards = true;
					}

					// Proportional band: e.g. stick 0.5 gives half the controller maximum, and
					// anything past 0.9 is raised to the full maximum.
					m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed * inputVector;
					if (Mathf.Abs(inputVector) > 0.9f)
					{
						if (inputVector > 0.0f)
						{
							m_scrollSpeed = m_settings.m_maximumControllerScrollSpeed;
						}
						else if (inputVector < 0.0f)
						{
							m_scrollSpeed = -m_settings.m_maximumControllerScrollSpeed;
						}
					}
				}
			}

			// A release without a drag counts as a tap: a 2D ray from the pointer finds which card
			// collider, if any, was hit.
			if (!m_hasDragged && m_inputPressUp)
			{
				// On mouse release
				var hit = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(m_inputPosition));
				if (hit.transform != null)
				{
					GameObject go = hit.transform.gameObject;
					if (go == m_topCardCollider.gameObject)
					{
						HandleCardSelection(0);
					}
					else
					{
						for (int i = 0; i < VISIBLE_CARD_COUNT; i++)
						{
							if (go == m_cardColliders[i].gameObject)
							{
								// Turns the tapped slot back into a deck index with the same
								// mapping as UpdateCards.
								int clickedIndex = m_selectedCardIndex + SELECTED_CARD_INDEX_OFFSET - i;
								HandleCardSelection(clickedIndex);
								break;
							}
						}
					}
				}
			}

			// Gamepad validate opens the card that is currently selected.
			if (!m_hasDragged && m_validateButtonPressed)
			{
				m_validateButtonPressed = false;
				HandleCardSelection(m_selectedCardIndex);
			}

			// CLEAR IMPORTANT KEYS
			if (m_inputPressUp)
			{
				// A release ends the press and zeroes the speed, so a scroll still in progress
				// snaps to a card on the next frame.
				m_inputPressUp = false;
				m_inputPress = false;
				m_scrollSpeed = 0;
			}

			// Enables text
			if (!m_hasTouchedCards && m_state == State.Stable && swipeT >= m_settings.m_swipeInteractionWaitToDisplay)
			{
				//swipe
				if (m_painterFreeExplanationMode)
				{
					// The hint text is only written in free explanation mode, after the player has
					// waited untouched for the settings delay.
					m_settings.m_objectiveText.value = "swipe";
				}
			}
			else if (m_hasTouchedCards)
			{
				if (m_painterFreeExplanationMode)
				{
					m_settings.m_objectiveText.value = "";
				}
			}
			else
			{
				// The idle timer runs only while no hint is due and no card has been touched.
				swipeT += Time.deltaTime;
			}
			
			// CONTEXTUAL INTERACTION TOUCH
			
			if (m_controllerDeviceInput)
			{
				if (m_state == State.Stable && !m_interaction.isActive)
				{
					m_hasDragged = false;
					t += Time.deltaTime;
					// Within this gamepad branch the prompt comes back after 0.25 s of stable
					// state.
					if (m_controllerDeviceInput && t >= 0.25f)
					{
						t = 0;
						m_interaction.Activate(InteractionType.Pressed, false, false);
						// Returning here skips the advance animation check and the deck movement
						// for this frame.
						return;
					}
					else if (!m_controllerDeviceInput && t >= m_settings.m_interactionWaitToDisplay)
					{
						t = 0;
						m_interaction.Activate(InteractionType.Pressed, false, false);
						return;
					}
				}
				else if(m_state != State.Stable && m_interaction.isActive)
				{
					// Any scrolling hides the gamepad prompt.
					m_interaction.Deactivate();
				}
				else
				{
					t = 0;
				}
			}
		}
		
		// After Run, or after select and exit animations take track 0, this restores the paused
		// advance track that deck position scrubs.
		if (!m_isPlayingAdvanceAnim)
		{
			PlayAdvancedAnim();
		}

		// Check if we finished auto-scrolling
		if (m_state != State.Scrolling)
		{
			// Only drag scrolling moves the deck here; auto-scroll is handled by its tween
			// coroutine.
			return;
		}

		// Example: speed 4 over a 0.05 s frame moves the position by 0.2 cards.
		m_deckPosition += m_scrollSpeed * Time.deltaTime;

		// Clamp to top and bottom
		if (m_deckPosition <= 0.0f)
		{
			// At either end the position is clamped and speed pointing further outward is zeroed,
			// so the deck rests on the first or last card.
			m_deckPosition = 0.0f;
			m_scrollSpeed = Mathf.Max(0.0f, m_scrollSpeed);
		}
		else if (m_deckPosition >= m_deck.Count - 1)
		{
			m_deckPosition = (m_deck.Count - 1);
			m_scrollSpeed = Mathf.Min(0.0f, m_scrollSpeed);
		}

		// Update the animation
		m_track.TrackTime = m_trackTime;
		// Updating with 0 time applies the new track time without advancing it, which also
		// triggers UpdateCards.
		m_handsSkeleton.Update(0.0f);
	}

	private void HandleCardSelection(int cardIndex)
	{
		// Only the selected card opens, and only when the deck is at rest; any other tapped card
		// is scrolled to first.
		if (m_state == State.Stable && m_selectedCardIndex == cardIndex)
		{
			// In guided explanation, a card with no Face bits sends the fail phase instead of
			// opening.
			if (m_painterExplanation && (m_deck[m_selectedCardIndex].value & CardValue.Face) == 0)
			{
				StartCoroutine(FailPhase());
				return;
			}

			if (m_painterFreeExplanationMode && (m_deck[m_selectedCardIndex].value & CardValue.Face) == 0)
			{
				StartCoroutine(LowCardSelected());
				return;
			}

			m_interaction.Deactivate();
			m_state = State.Selecting;
			TrackEntry selectTrack = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
			// A card marked earlier shows its existing points in the skin while it is open.
			if (m_deck[m_selectedCardIndex].isPaintMarked)
			{
				m_markedList = m_deck[m_selectedCardIndex].markedPoints;
			}
			selectTrack.Complete += OnSelectingComplete;
		}
		else
		{
			// Scrolling to a card also covers a tap on the selected card while it is still moving.
			AutoScrollToCard(cardIndex, m_settings.m_autoScrollDuration);
		}
	}

	#endregion

	/// <summary>
	/// This and the next three helpers only wait for the phase controller to finish a named phase.
	/// </summary>
	private IEnumerator FailPhase()
	{
		//exp1 fail
		yield return m_settings.techPhaseController.CompletedPhase("lowFail");
	}

	private IEnumerator LowCardSelected()
	{
		//free explanation select low card
		yield return m_settings.techPhaseController.CompletedPhase("lowCard");
	}

	private IEnumerator TutorialSucceed()
	{
		//exp 0.5 end
		yield return m_settings.techPhaseController.CompletedPhase("correct");
	}

	private IEnumerator PainterGuidedExplanationSucceed()
	{
		// Raises the success feedback and then waits for the success phase.
		RaiseFeedbackEvent(true);
		yield return m_settings.techPhaseController.CompletedPhase("success");
	} 

	private void OnSelectingComplete(TrackEntry trackEntry)
	{
		// Remove the callback
		trackEntry.Complete -= OnSelectingComplete;

		// The card is read before the deck is reordered below.
		Card card = m_deck[m_selectedCardIndex];
		
		m_settings.m_contextCard.value = card;
		m_lowValueViewReminder.SetActive(false);
		
		// Brush mode paints only unmarked cards; a marked card, or any card outside brush mode, is
		// shown through DisplayCardMark.
		if (m_brushMode && !card.isPaintMarked)
		{
			StartCoroutine(BrushPaint(card));
		}
		else
		{
			StartCoroutine(DisplayCardMark(card));
		}
		// Observe mode counts face cards opened in a row until the first card without Face bits,
		// which stops the counting.
		if (m_observeMode && !m_observeIgnore && (card.value & CardValue.Face) > 0)
		{
			m_observeHighCardsCount++;
		}
		else if (m_observeMode && !m_observeIgnore && (card.value & CardValue.Face) == 0)
		{
			m_observeHighCardsCount = 0;
			m_observeIgnore = true;
		}

		// Reset the actual selected index to be the one of the selected card
		m_state = State.Stable;
		m_hasDragged = false;
		m_hasTouchedCards = true;

		// swap last card with real selection
		for (int i = m_selectedCardIndex; i < m_deck.Count; i++)
		{
			// Moves the opened card to the end of the deck by shifting every later card down one,
			// e.g. [A, B, C, D] with B selected becomes [A, C, D, B].
			if (i + 1 <= m_deck.Count - 1)
			{
				m_deck[i] = m_deck[i + 1];
			}
			else
			{
				m_deck[i] = card;
			}
		}

		// Keeps Update idle until ResetToSelection clears this flag.
		m_cardSelected = true;
		m_handsSkeleton.Update(0.0f);
	}

	private void PlayAdvancedAnim()
	{
		// The advance animation loops at time scale 0, so only the track times set from deck
		// position move it.
		m_track = m_animState.SetAnimation(0, m_settings.m_advanceAnim, true);
		m_track.TimeScale = 0.0f;
	}

	private void AutoScrollToCard(int cardIndex, float scrollDuration)
	{
		// Start auto-scrolling animation
		m_state = State.AutoScrolling;

		// Stop previous coroutine
		if (m_autoScrollToCardCoroutine != null)
		{
			// Stopping the old coroutine and killing its tween keeps two tweens from writing
			// m_deckPosition at the same time.
			StopCoroutine(m_autoScrollToCardCoroutine);
			m_scrollTween?.Kill();
			m_scrollTween = null;
		}

		// Start coroutine
		m_autoScrollToCardCoroutine = AutoScrollToCardCoroutine(cardIndex, scrollDuration);
		// The coroutine is stored so that a later auto-scroll can stop it.
		StartCoroutine(m_autoScrollToCardCoroutine);
	}

	private IEnumerator AutoScrollToCardCoroutine(int cardIndex, float duration)
	{
		// Start the animation if we haven't already
		if (!m_isPlayingAdvanceAnim)
		{
			PlayAdvancedAnim();
		}

		// Start the scrolling tween
		float targetDeckPosition = cardIndex;
		// Tweens the float deck position to the target index over the given duration.
		m_scrollTween = DOTween.To(() => m_deckPosition, value => m_deckPosition = value, targetDeckPosition, duration);

		// Estimate scroll speed every frame
		float lastDeckPosition = m_deckPosition;

		// Wait until we can't get there anymore
		while (m_state == State.AutoScrolling && m_scrollTween.IsActive())
		{
			// Estimate the speed of the scroll
			m_scrollSpeed = (m_deckPosition - lastDeckPosition) / Time.deltaTime;
			// Speed is estimated from the per-frame change, so free scroll code that reads it sees
			// a realistic value while the tween runs.
			lastDeckPosition = m_deckPosition;

			// Refresh the animation
			if (m_track.Animation != null)
			{
				m_track.TrackTime = m_trackTime;
			}

			// Re-poses the skeleton each frame, which also refreshes the card textures through
			// UpdateCards.
			m_handsSkeleton.Update(0.0f);

			yield return null;
		}

		// Change state
		m_scrollTween.Kill();

		// The position is snapped exactly only if nothing, such as a new drag setting Scrolling,
		// changed the state during the tween.
		if (m_state == State.AutoScrolling)
		{
			m_deckPosition = targetDeckPosition;
			m_scrollSpeed = 0.0f;
			m_state = State.Stable;
		}

		// Refresh the animation
		if (m_track.Animation != null)
		{
			m_track.TrackTime = m_trackTime;
		}
		m_handsSkeleton.Update(0.0f);

		// Clearing the handle tells AutoScrollToCard that there is no coroutine left to stop.
		m_autoScrollToCardCoroutine = null;

	}
	
	private IEnumerator BrushPaint(Card card)
	{
		// Moves the hands to the painting position and opens the back UI; the paint counter
		// restarts at 0 for each card.
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		if (m_settings.paintCountVar != null)
		{
			m_settings.paintCountVar.value = 0;
		}
		m_displayBackUi.value = true;
		
		// The paint label is shown only for gamepad input.
		m_paintUILabel.SetActive(m_controllerDeviceInput);
		
		//EXPLANATION HIDDE PAINT
		if (m_painterExplanation)
		{
			for (int i = 0; i < m_explanationIcons.Length; i++)
			{
				m_explanationIcons[i].GetComponent<Image>().DOComplete();
				var tempColor = m_explanationIcons[i].GetComponent<Image>().color;
				tempColor.a = 0;
				m_explanationIcons[i].GetComponent<Image>().color = tempColor;
				m_explanationIcons[i].SetActive(false);
			}
		}
		
		m_brush.gameObject.SetActive(true);
		TrackEntry handBrushTrack = m_brushState.SetAnimation(0, m_settings.m_startBrushAnim, false);
		yield return null;
		
		// The brush is placed on the card one frame after its start animation begins, then the
		// loop waits for that animation to finish.
		m_brush.localPosition = new Vector3(0.0f, 21.0f, 0.0f);
		yield return new WaitForSpineAnimationComplete(handBrushTrack);
		
		
		// PAINT
		
		if (!m_controllerDeviceInput && !m_touchInput)
		{
			//MOUSE
			m_diamondShape.SetActive(false);
			m_diamondPreciseShape.SetActive(true);
			m_diamondTouchShape.SetActive(false);
		}
		else if (m_controllerDeviceInput)
		{
			//CONTROLLER
			m_diamondShape.SetActive(true);
			m_diamondPreciseShape.SetActive(false);
			m_diamondTouchShape.SetActive(false);
		}
		else if (m_touchInput)
		{
			//TOUCH
			m_diamondShape.SetActive(false);
			m_diamondPreciseShape.SetActive(false);
			m_diamondTouchShape.SetActive(true);
		}

		// Temporal Save for Select animations
		float horizontalSpan = m_settings.m_horizontalMaxCoord.x - m_settings.m_horizontalMinCoord.x;
		// Horizontal and vertical spans of the brush coordinate range; gamepad and touch positions
		// are mapped into them as percentages.
		float verticalSpan = m_settings.m_verticalMaxCoord.y - m_settings.m_verticalMinCoord.y;
		bool paintAnimEnabled = false;
		// Last cursor position inside the diamond, used to pull the cursor back when it leaves.
		Vector3 savedControllerPosition = m_controllerBrush.position;
		
		// In free explanation mode, the tap hint is shown before the first card is painted.
		if (m_painterFreeExplanationMode && m_paintedCount == 0)
		{
			//tap card
			m_settings.m_objectiveText.value = "tap";
		}

		// Runs once per frame until the mark ends; gamepad quit also leaves the loop through
		// break.
		while (!m_markEnd)
		{
			//MOUSE PAINT
			if (!m_controllerDeviceInput && !m_touchInput)
			{
				//Mouse and Keyboard screen to World Point Conversion
				Vector3 worldPoint = Camera.main.ScreenToWorldPoint(m_inputPosition);
				Vector2 worldPointAsVector2 = new Vector2(worldPoint.x, worldPoint.y);
				Vector2 rayCastVectorToTest = worldPointAsVector2;
				// The brush is drawn 0.25 above the pointer, while hit tests keep the unoffset
				// point.
				worldPointAsVector2 = new Vector2(worldPointAsVector2.x, worldPointAsVector2.y + 0.25f);  // Offset Position

				if (m_diamondPreciseCollider.OverlapPoint(rayCastVectorToTest) && !m_markEnd)
				{
					// Smooth Decent
					m_brush.DOLocalMove(new Vector3(worldPointAsVector2.x, worldPointAsVector2.y, 0.0f), 0.025f);

					// A press freezes the highlight animation, clears the highlight and paints the
					// first point whose collider holds the pointer, unless that point is already
					// set.
					if (m_inputPressDown)
					{
						if (m_painterFreeExplanationMode)
						{
							m_settings.m_objectiveText.value = "";
						}

						m_animState.SetAnimation(0, m_settings.m_highlightAnimations[m_highlightIndex == -1 ? 0 : m_highlightIndex], false);
						m_animState.TimeScale = 0.0f;
						m_highlightIndex = -1;
						for (int i = 0; i < m_diamondIndividualPreciseColliders.Length; i++)
						{
							if (m_diamondIndividualPreciseColliders[i].OverlapPoint(rayCastVectorToTest))
							{
								var point = CardMarkingData.PointFromIndex(i);
								
								if (m_markedList.HasFlag(point))
								{
									break;
								}

								// The painter UI is told about a card once, on its first painted
								// point.
								if (!paintAnimEnabled && m_displayMarkUI)
								{
									paintAnimEnabled = true;
									m_painterUI.CardMarked();
								}

								if (m_settings.paintCountVar != null)
								{
									m_settings.paintCountVar.value += 1;
								}

								m_markedList = m_markedList | point;
								TrackEntry handBrushTrackTemp =
									m_brushState.SetAnimation(0, m_settings.m_paintBrushAnim, false);
								// Waits for the brush stroke animation before painting can
								// continue.
								yield return new WaitForSpineAnimationComplete(handBrushTrackTemp);
								break;
							}
						}
					}
					else
					{
						// Without a press, hovering loops the highlight animation of an unpainted
						// point; leaving every collider freezes it and clears the highlight index.
						bool colliderOverlap = false;
						for (int i = 0; i < m_diamondIndividualPreciseColliders.Length; i++)
						{
							if (m_diamondIndividualPreciseColliders[i].OverlapPoint(rayCastVectorToTest))
							{
								var point = CardMarkingData.PointFromIndex(i);
								colliderOverlap = true;
								
								if (m_markedList.HasFlag(point) || m_highlightIndex == i)
								{
									break;
								}

								m_animState.SetAnimation(0, m_settings.m_highlightAnimations[i], true);
								m_animState.TimeScale = 1.0f;
								m_highlightIndex = i;
								break;
							}
						}

						if (!colliderOverlap)
						{
							if (m_highlightIndex != -1)
							{
								m_animState.TimeScale = 0.0f;
								m_highlightIndex = -1;
							}
						}
					}
				}

				// Each release resets the press flags; in guided explanation it also ends painting
				// after a single stroke.
				if (m_inputPressUp && !m_markEnd)
				{
					m_inputPressDown = false;
					m_inputPressUp = false;
					m_inputPress = false;
					if (m_painterExplanation)
					{
						m_markEnd = true;
					}
				}
			}
			//CONTROLLER PAINT
			else if (m_controllerDeviceInput)
			{
				bool releaseButtonPressed;
				// Validate acts as the paint press and is cleared right away so one press paints
				// once.
				if (m_validateButtonPressed)
				{
					m_validateButtonPressed = false;
					if (m_painterFreeExplanationMode)
					{
						m_settings.m_objectiveText.value = "";
					}

					releaseButtonPressed = true;
				}
				else
				{
					releaseButtonPressed = false;
				}

				var localPos = m_controllerBrush.localPosition;
				// The cursor moves and paints only while inside the diamond; otherwise it is
				// pulled back to its last inside position.
				bool isOverlapped = m_diamondCollider.OverlapPoint(localPos);
				// The d-pad gives a unit vector per axis; when any d-pad direction is held it
				// replaces the stick.
				Vector2 dpadVector = new Vector2(m_dpadEastButtonPress ? 1 : m_dpadWestButtonPress ? -1 : 0, m_dpadNorthButtonPress ? 1 : m_dpadSouthButtonPress ? -1 : 0);
				if (releaseButtonPressed)
				{
					if (isOverlapped)
					{
						savedControllerPosition = localPos;
						m_animState.SetAnimation(0, m_settings.m_highlightAnimations[m_highlightIndex == -1 ? 0 : m_highlightIndex], false);
						m_animState.TimeScale = 0.0f;
						m_highlightIndex = -1;
						if (m_inputPosition.magnitude > 0.15f || dpadVector.magnitude > 0.15f)
						{
							localPos += (Vector3) (m_dpadEastButtonPress || m_dpadNorthButtonPress ||m_dpadSouthButtonPress || m_dpadWestButtonPress? dpadVector : m_inputPosition) * m_settings.m_controllerBrushSpeed;
							m_controllerBrush.localPosition = localPos;
						}

						// Maps cursor to brush space as percentages, e.g. maxX 10, minX 20 and
						// cursor x 0 give xValue 10, 50%, then 100 - 50 = 50%, so the brush lands
						// halfway along the horizontal span.
						var xValue = m_settings.m_maxXValue - m_controllerBrush.localPosition.x;
						var yValue = m_settings.m_maxYValue - m_controllerBrush.localPosition.y;

						var xPercentage = (xValue / m_settings.m_minXValue) * 100;
						var yPercentage = (yValue / m_settings.m_minYValue) * 100;

						var xFinalPercentage = 100 - xPercentage;

						var xMappedTranslation =
							m_settings.m_horizontalMinCoord.x + (horizontalSpan * (xFinalPercentage / 100));
						var yMappedTranslation =
							m_settings.m_verticalMinCoord.y + (verticalSpan * (yPercentage / 100));

						Vector2 rayCastVectorToTest = new Vector2(xMappedTranslation, yMappedTranslation);
						m_brush.DOLocalMove(new Vector3(xMappedTranslation, yMappedTranslation, 0.0f), 0.1f);

						for (int i = 0; i < m_diamondIndividualColliders.Length; i++)
						{
							if (m_diamondIndividualColliders[i].OverlapPoint(rayCastVectorToTest))
							{
								var point = CardMarkingData.PointFromIndex(i);
								if (m_markedList.HasFlag(point))
								{
									break;
								}

								if (!paintAnimEnabled && m_displayMarkUI)
								{
									paintAnimEnabled = true;
									m_painterUI.CardMarked();
								}

								if (m_settings.paintCountVar != null)
								{
									m_settings.paintCountVar.value += 1;
								}

								m_markedList = m_markedList | point;

								TrackEntry handBrushTrackTemp =
									m_brushState.SetAnimation(0, m_settings.m_paintBrushAnim, false);
								yield return new WaitForSpineAnimationComplete(handBrushTrackTemp);
								break;
							}
						}
					}
					else
					{
						// Outside the diamond the cursor snaps back to the saved position.
						m_controllerBrush.position = savedControllerPosition;
					}
					
				}
				else
				{
					if (isOverlapped)
					{
						savedControllerPosition = localPos;
						if (m_inputPosition.magnitude > 0.15f || dpadVector.magnitude > 0.15f)
						{
							localPos += (Vector3) (m_dpadEastButtonPress || m_dpadNorthButtonPress ||m_dpadSouthButtonPress || m_dpadWestButtonPress? dpadVector : m_inputPosition) * m_settings.m_controllerBrushSpeed;
							m_controllerBrush.localPosition = localPos;
						}

						// Same cursor-to-brush mapping as the validate branch, used here to drive
						// the hover highlight.
						var xValue = m_settings.m_maxXValue - m_controllerBrush.localPosition.x;
						var yValue = m_settings.m_maxYValue - m_controllerBrush.localPosition.y;

						var xPercentage = (xValue / m_settings.m_minXValue) * 100;
						var yPercentage = (yValue / m_settings.m_minYValue) * 100;

						var xFinalPercentage = 100 - xPercentage;

						var xMappedTranslation =
							m_settings.m_horizontalMinCoord.x + (horizontalSpan * (xFinalPercentage / 100));
						var yMappedTranslation =
							m_settings.m_verticalMinCoord.y + (verticalSpan * (yPercentage / 100));

						Vector2 rayCastVectorToTest = new Vector2(xMappedTranslation, yMappedTranslation);
						m_brush.DOLocalMove(new Vector3(xMappedTranslation, yMappedTranslation, 0.0f), 0.1f);

						bool colliderOverlap = false;
						for (int i = 0; i < m_diamondIndividualColliders.Length; i++)
						{
							if (m_diamondIndividualColliders[i].OverlapPoint(rayCastVectorToTest))
							{
								var point = CardMarkingData.PointFromIndex(i);
								colliderOverlap = true;
								if (!m_markedList.HasFlag(point) && m_highlightIndex != i)
								{
									m_animState.SetAnimation(0, m_settings.m_highlightAnimations[i], true);
									m_animState.TimeScale = 1.0f;
									m_highlightIndex = i;
								}

								break;
							}
						}

						if (!colliderOverlap)
						{
							if (m_highlightIndex != -1)
							{
								m_animState.TimeScale = 0.0f;
								m_highlightIndex = -1;
							}
						}
					}
					else
					{
						m_controllerBrush.position = savedControllerPosition;
					}
				}
				
				// Quit leaves the loop without setting m_markEnd, so the cleanup below that
				// depends on m_markEnd is skipped while the UI reset still runs.
				if (m_quitButtonPressed)
				{
					m_quitButtonPressed = false;
					m_animState.TimeScale = 1.0f;
					m_highlightIndex = -1;
					break;
				}
			}
			//TOUCH PAINT			
			else if (m_touchInput)
			{
				//TOUCH event
				Vector2 v = Camera.main.ScreenToWorldPoint(m_inputPosition);
				// Touch positions are used in world space and mapped only while inside the touch
				// diamond.
				if (m_diamondTouchCollider.OverlapPoint(v))
				{
					var xValue = m_settings.m_maxXTouchValue - v.x;
					var yValue = m_settings.m_maxYTouchValue - v.y;

					// Touch maps over the full touch range, e.g. min -2, max 2 and x 1 give 25%,
					// then 100 - 25 = 75% of the horizontal span.
					var xPercentage = (xValue / (m_settings.m_maxXTouchValue - m_settings.m_minXTouchValue)) * 100;
					var yPercentage = (yValue / (m_settings.m_maxYTouchValue - m_settings.m_minYTouchValue)) * 100;

					var xFinalPercentage = 100 - xPercentage;

					var xMappedTranslation =
						m_settings.m_horizontalMinCoord.x + (horizontalSpan * (xFinalPercentage / 100));
					var yMappedTranslation =
						m_settings.m_verticalMinCoord.y + (verticalSpan * (yPercentage / 100));

					m_brush.DOLocalMove(new Vector3(xMappedTranslation, yMappedTranslation, 0.0f), 0.1f);
					
					
					for (int i = 0; i < m_diamondIndividualTouchColliders.Length; i++)
					{
						if (m_diamondIndividualTouchColliders[i].OverlapPoint(v))
						{
							// Lights only the touched point's highlight and hides all the others.
							for (int j = 0; j < m_diamondTouchHighlight.Length; j++)
							{
								if (j != i)
								{
									var tempColor = m_diamondTouchHighlight[j].color;
									tempColor.a = 0f;
									m_diamondTouchHighlight[j].color = tempColor;
								}
								else
								{
									var tempColor = m_diamondTouchHighlight[j].color;
									tempColor.a = 1f;
									m_diamondTouchHighlight[j].color = tempColor;
								}
							}
							// A touch press paints the touched point unless it is already set,
							// marks its sprite as selected and waits for the brush stroke.
							if (m_inputPressDown)
							{
								m_highlightIndex = -1;
								m_animState.SetAnimation(0, m_settings.m_highlightAnimations[0], false);
								m_animState.TimeScale = 0.0f;
								var point = CardMarkingData.PointFromIndex(i);
								
								if (m_markedList.HasFlag(point))
								{
									break;
								}
								

								if (!paintAnimEnabled && m_displayMarkUI)
								{
									paintAnimEnabled = true;
									m_painterUI.CardMarked();
								}

								if (m_settings.paintCountVar != null)
								{
									m_settings.paintCountVar.value += 1;
								}

								m_markedList = m_markedList | point;
								m_diamondTouchSprites[i].sprite = m_settings.m_selectedSprite;
								TrackEntry handBrushTrackTemp =
									m_brushState.SetAnimation(0, m_settings.m_paintBrushAnim, false);
								yield return new WaitForSpineAnimationComplete(handBrushTrackTemp);
								break;
							}
							// Without a press, the touched point loops its highlight animation
							// unless it is already painted or already highlighted.
							m_animState.TimeScale = 1.0f;
							var point2 = CardMarkingData.PointFromIndex(i);
							
							if (m_markedList.HasFlag(point2) || m_highlightIndex == i)
							{
								break;
							}

							m_animState.SetAnimation(0, m_settings.m_highlightAnimations[i], true);

							m_highlightIndex = i;
							break;
						}
					}
				}


				if (m_inputPressUp)
				{
					// With m_markEnd already set, continue goes back to the loop test, which then
					// ends the loop.
					if (m_markEnd) continue;
					m_inputPressDown = false;
					m_inputPressUp = false;
					m_inputPress = false;
					if (m_painterExplanation)
					{
						m_markEnd = true;
					}
				}
			}
			yield return null;
		}
		
		// On a normal end, clears input edges and restores animation speed for the exit animation.
		if (m_markEnd)
		{
			m_inputPressDown = false;
			m_inputPressUp = false;
			m_inputPress = false;
			m_animState.TimeScale = 1.0f;
			m_highlightIndex = -1;
		}

		// Hides the back UI, the label and every diamond overlay on any exit from painting.
		m_displayBackUi.value = false;
		m_paintUILabel.SetActive(false);
		m_diamondShape.SetActive(false);
		m_diamondPreciseShape.SetActive(false);
		m_diamondTouchShape.SetActive(false);
		
		//Touch back to normal
		if (m_touchInput)
		{
			for (int i = 0; i < m_diamondTouchHighlight.Length; i++)
			{
				var tempColor = m_diamondTouchHighlight[i].color;
				tempColor.a = 0f;
				m_diamondTouchHighlight[i].color = tempColor;
			}

			for (int i = 0; i < m_diamondTouchSprites.Length; i++)
			{
				m_diamondTouchSprites[i].sprite = m_settings.m_unselectedSprite;
			}
		} 
		
		// Exact flag equality, e.g. painting one extra point beyond the reference counts as a
		// mismatch.
		bool samePointsMaked = (m_markedList == m_existingMark);
		// Scoring runs only when at least one point was painted.
		if ((int) m_markedList != 0)
		{
			if (m_copyExistingMarkMode)
			{
				if (!samePointsMaked)
				{
					// card has mistake in point
					m_mistakeCount++;
					if (m_displayMarkUI)
					{
						m_painterUI.MistakeMarked();
					}
				}
				else if (m_paintedCount == m_mistakeCount)
				{
					// card has no mistake in point but no card painted
					m_settings.strategyUnlockCelebration.WaitFor("MarkHiddenPaint", false);
					// Runs when the copy matched and the painted and mistake counts are equal,
					// e.g. on the first card; the wait object is built before Resolve is called,
					// and the coroutine then yields until the celebration event completes.
					m_settings.strategyManager.Unlock(18, false);

					var celebrationWait = new WaitForEvent(m_settings.strategyUnlockCelebration);
					m_settings.strategyUnlockCelebration.Resolve("MarkHiddenPaint");
					yield return celebrationWait;
				}
			}
			else if (m_displayMarkUI && m_mistakeAllowedCount > 0)
			{
				// A card without Face bits is a mistake when painted.
				if ((card.value & CardValue.Face) == 0)
				{
					m_mistakeCount++;
					m_painterUI.MistakeMarked();
				}
				else if (m_requireMarkingToComteSystem)
				{
					// Each face value has exactly one required point; any other combination on
					// that card counts as a mistake.
					if (card.value == CardValue.Ace && m_markedList != CardMarkingData.Points.Point03
					    || card.value == CardValue.King && m_markedList != CardMarkingData.Points.Point15
					    || card.value == CardValue.Queen && m_markedList != CardMarkingData.Points.Point12
					    || card.value == CardValue.Jack && m_markedList != CardMarkingData.Points.Point00)
					{
						m_mistakeCount++;
						m_painterUI.MistakeMarked();
					}
				}
			}
		}

		if ((int) m_markedList != 0)
		{
			// A painted card counts toward the target, and its mark goes to the sprite merger
			// using the card now at the end of the deck.
			m_paintedCount++;
			m_displayEndIcon = true;
			m_mergeSprites.SetupCardSprite(m_markedList, m_deck[m_deck.Count - 1].name);

			card.markedPoints = m_markedList;
			m_paintedCardList.Add(card);
		}

		yield return null;
		
		// In guided explanation, a wrong point on a face card raises the not-enough feedback,
		// shows the icons, waits for the fail phase and disables the component.
		if (m_painterExplanation && (int) m_markedList != 0)
		{
			if ((card.value == CardValue.Ace && m_markedList != CardMarkingData.Points.Point03) ||
			    (card.value == CardValue.King && m_markedList != CardMarkingData.Points.Point15) ||
			    (card.value == CardValue.Queen && m_markedList != CardMarkingData.Points.Point12) ||
			    (card.value == CardValue.Jack && m_markedList != CardMarkingData.Points.Point00))
			{
				RaiseFeedbackEvent(false);
				
				for (int i = 0; i < m_explanationIcons.Length; i++)
				{
					m_explanationIcons[i].SetActive(true);
					var tempColor = m_explanationIcons[i].GetComponent<Image>().color;
					tempColor.a = 0;
					m_explanationIcons[i].GetComponent<Image>().color = tempColor;
					m_explanationIcons[i].GetComponent<Image>().DOFade(1, 0.8f);
					yield return new WaitForSeconds(0.4f);
				}

				yield return m_settings.techPhaseController.CompletedPhase("fail");
				
				enabled = false;
				yield break;
			}
		}

		// The hands exit and the brush puts itself away; returning to selection waits only for the
		// hand animation.
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_exitAnim, false);
		m_brushState.SetAnimation(0, m_settings.m_endBrushAnim, false);
		
		yield return new WaitForSpineAnimationComplete(track);
		ResetToSelection();
	}

	private IEnumerator DisplayCardMark(Card card)
	{
		// View-only path: the hands move to the viewing position, the brush and diamonds stay
		// hidden, and the display-mark phase plays.
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		m_displayBackUi.value = true;
		m_brush.gameObject.SetActive(false);
		m_diamondShape.SetActive(false);
		m_diamondPreciseShape.SetActive(false);
		m_diamondTouchShape.SetActive(false);

		yield return m_settings.techPhaseController.CompletedPhase("display-mark");

		if (card.isPaintMarked && (int) card.markedPoints != 0)
		{
			m_displayEndIcon = true;
		}

		// Wait until the player closes the card view
		while (!m_markEnd && !m_quitButtonPressed)
		{
			// Waits until MarkEnd or gamepad quit closes the view.
			yield return null;
		}
		// The quit flag is cleared so the same press cannot close the next card.
		m_quitButtonPressed = false;

		m_displayBackUi.value = false;
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_exitAnim, false);
		yield return new WaitForSpineAnimationComplete(track);
		ResetToSelection();
	}

	private void ResetToSelection()
	{
		//Move resetBack to centered position
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_startHandPosition, 0.25f);
		// Restores the paused advance track that the exit animation replaced.
		PlayAdvancedAnim();

		// The reminder appears once the run of face cards reaches the settings threshold.
		if (m_observeMode && !m_observeIgnore && m_observeHighCardsCount >= m_settings.highValuePeekReminderCount)
		{
			m_lowValueViewReminder.SetActive(true);
		}

		m_cardSelected = false;
		// Clearing the mark makes UpdateCards stop drawing its row skins as scrolling resumes.
		m_markedList = 0;
		m_markEnd = false;
		m_highlightIndex = -1;
		
		//SMOOTH STARTS
		m_inputPressDown = false;
		m_inputPressUp = false;
		m_inputPress = false;
		// Clearing m_cardSelected together with resetting to Stable lets Update accept input
		// again.
		m_state = State.Stable;
	}

	public void MarkEnd()
	{
		// Ends the current paint or view loop; also called through OnEventRaised.
		m_markEnd = true;
	}

	private IEnumerator FinalExit()
	{
		// Clearing this first stops Update at once, so it cannot start FinalExit again.
		m_isPlaying = false;
		
		m_interaction.Deactivate();
		m_diamondShape.SetActive(false);
		m_diamondPreciseShape.SetActive(false);
		m_diamondTouchShape.SetActive(false);
		suspicionSystem.StopTiming();
		
		var entry = m_animState.SetAnimation(0, m_settings.m_finalExitAnim,false);
		entry.TimeScale = 1.0f;
		
		yield return new WaitForSpineAnimationComplete(entry);
		// Disabling the component after the final animation ends the technique.
		enabled = false;
	}

	//PUSH TO PREVIEW PAINT
	private IEnumerator PainPreview()
	{
		// Shows the ready-to-paint pose: the select animation is jumped to its end and the brush
		// plays its start animation, with no input loop afterward.
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		m_brush.gameObject.SetActive(true);
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
		track.TrackTime = track.AnimationEnd;
		TrackEntry handBrushTrack = m_brushState.SetAnimation(0, m_settings.m_startBrushAnim, false);
		yield return null;
		
		m_brush.localPosition = new Vector3(0.0f, 21.0f, 0.0f);
		yield return  new WaitForSpineAnimationComplete(handBrushTrack);
	}

	//GUIDED EXPLANATION OF THE MARKING SYSTEM
	private IEnumerator PrainterExplanationPartTwo()
	{
		// Guided explanation: the first icon shows before the first phase, the rest fade in every
		// 0.4 s, and after two more phases the state is reset and normal play begins.
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		m_brush.gameObject.SetActive(true);
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
		track.TrackTime = track.AnimationEnd;

		// First icon
		int index = 0;
		m_explanationIcons[index].SetActive(true);
		var tempColor = m_explanationIcons[index].GetComponent<Image>().color;
		tempColor.a = 0;
		m_explanationIcons[index].GetComponent<Image>().color = tempColor;
		m_explanationIcons[index].GetComponent<Image>().DOFade(1, 0.8f);
		index++;

		// The remaining icons wait until this phase completes.
		yield return m_settings.techPhaseController.CompletedPhase("ace");

		// Remaining icons
		for (int i = index; i < m_explanationIcons.Length; i++)
		{
			m_explanationIcons[i].SetActive(true);
			tempColor = m_explanationIcons[i].GetComponent<Image>().color;
			tempColor.a = 0;
			m_explanationIcons[i].GetComponent<Image>().color = tempColor;
			m_explanationIcons[i].GetComponent<Image>().DOFade(1, 0.8f);
			yield return new WaitForSeconds(0.4f);
		}

		yield return m_settings.techPhaseController.CompletedPhase("rest");
		yield return m_settings.techPhaseController.CompletedPhase("end");

		m_blackWhiteBool.value = false;

		m_markEnd = false;
		m_displayEndIcon = false;
		m_cardSelected = false;
		m_isPlaying = false;
		m_hasTouchedCards = false;
		m_hasDragged = false;
		m_inputPressDown = false;
		m_inputPress = false;
		m_inputPressUp = false;
		m_touchInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
		m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		m_quitButtonPressed = false;
		m_validateButtonPressed = false;

		for (int i = 0; i < m_explanationIcons.Length; i++)
		{
			m_explanationIcons[i].GetComponent<Image>().DOComplete();
			tempColor = m_explanationIcons[i].GetComponent<Image>().color;
			tempColor.a = 0;
			m_explanationIcons[i].GetComponent<Image>().color = tempColor;
			m_explanationIcons[i].SetActive(false);
		}

		TrackEntry handTrack = m_animState.SetAnimation(0, m_settings.m_exitAnim, false);
		yield return new WaitForSpineAnimationComplete(handTrack);
		// Play opens only after the hand exit animation, and ResetToSelection then returns to card
		// selection without an entry animation.
		m_isPlaying = true;
		ResetToSelection();
	}

	//FREE EXPLANATION OF THE MARKING SYSTEM
	private IEnumerator PainterExplanationPartTwo()
	{
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		m_brush.gameObject.SetActive(true);
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
		track.TrackTime = track.AnimationEnd;

		// First icon
		int index = 0;
		m_explanationIcons[index].SetActive(true);
		var tempColor = m_explanationIcons[index].GetComponent<Image>().color;
		tempColor.a = 0;
		m_explanationIcons[index].GetComponent<Image>().color = tempColor;
		m_explanationIcons[index].GetComponent<Image>().DOFade(1, 0.8f);
		index++;

		// Remaining icons
		for (int i = index; i < m_explanationIcons.Length; i++)
		{
			m_explanationIcons[i].SetActive(true);
			tempColor = m_explanationIcons[i].GetComponent<Image>().color;
			tempColor.a = 0;
			m_explanationIcons[i].GetComponent<Image>().color = tempColor;
			m_explanationIcons[i].GetComponent<Image>().DOFade(1, 0.8f);
			yield return new WaitForSeconds(0.4f);
		}

		// The free explanation only shows the icons and then disables the component; it does not
		// start the game itself.
		enabled = false;
	}
	
	//BRUSH PAINT PREVIEW (A PREDEFINED GROUP)
	private IEnumerator BrushPaintPreview()
	{
		// The check only logs an error; the preview goes on with the positions it has.
		if (m_previewBrushPaintPositions.Count < 4)
		{
			Debug.LogError("BrushPreview has less than required number of brush points! [4]");
		}
		m_diamondPreciseShape.SetActive(true);
		m_markedList = 0;
		m_handsSkeleton.gameObject.GetComponent<Transform>().DOLocalMove(m_settings.m_brushHandPosition, 0.25f);
		m_brush.gameObject.SetActive(true);
		TrackEntry track = m_animState.SetAnimation(0, m_settings.m_selectAnim, false);
		track.TrackTime = track.AnimationEnd;
		
		TrackEntry handBrushTrack = m_brushState.SetAnimation(0, m_settings.m_startBrushAnim, false);
		
		m_brush.localPosition = new Vector3(0.0f, 21.0f, 0.0f);
		yield return new WaitForSpineAnimationComplete(handBrushTrack);
		
		// Every position except the last is moved to and marked, then after 0.5 s checked by Paint
		// and followed by a brush stroke animation.
		for (int i = 0; i < m_previewBrushPaintPositions.Count - 1; i++)
		{
			BrushPreviewPaintLoop(i);
			yield return new WaitForSeconds(0.5f);
			Paint();
			var fakeSideEffect = m_brushState.SetAnimation(0, m_settings.m_paintBrushAnim, false);
			yield return new WaitForSpineAnimationComplete(fakeSideEffect);
		}
		
		// The last position only starts a highlight here; the final BrushPreviewPaintLoop call
		// then moves there and marks it.
		for (int i = 0; i < m_diamondIndividualPreciseColliders.Length; i++)
		{
			if (m_diamondIndividualPreciseColliders[i].OverlapPoint(m_previewBrushPaintPositions[m_previewBrushPaintPositions.Count - 1]))
			{
				var point = CardMarkingData.PointFromIndex(i);
				
				if (m_markedList.HasFlag(point) || m_highlightIndex == i)
				{
					break;
				}

				m_animState.SetAnimation(0, m_settings.m_highlightAnimations[i], true);
				m_animState.TimeScale = 1.0f;
				m_highlightIndex = i;
				break;
			}
		}
		
		BrushPreviewPaintLoop(m_previewBrushPaintPositions.Count - 1);
		yield return new WaitForSeconds(0.5f);
	}

	private void BrushPreviewPaintLoop(int index)
	{
		const float animTime = 0.1f;
		
		// Hit tests use the target position rather than the brush's current position, because the
		// tween takes 0.1 s to arrive.
		m_brush.DOLocalMove( m_previewBrushPaintPositions[index], animTime);

		for (int i = 0; i < m_diamondIndividualPreciseColliders.Length; i++)
		{
			if (m_diamondIndividualPreciseColliders[i].OverlapPoint(m_previewBrushPaintPositions[index]))
			{
				var point = CardMarkingData.PointFromIndex(i);
				
				if (m_markedList.HasFlag(point))
				{
					break;
				}

				m_animState.SetAnimation(0, m_settings.m_highlightAnimations[i], true);
				m_animState.TimeScale = 1.0f;

				// The point is added as soon as the brush is sent toward it, so the skin shows it
				// on the next update.
				m_markedList = m_markedList | point;

				break;
			}
		}
	}
	
	private void Paint()
	{
		// Hit-tests the brush's actual position against the plain colliders and sets the first
		// matching point, leaving m_markedList unchanged if that point is already set.
		m_highlightIndex = -1;
		Vector3 pos = m_brush.localPosition;
		Vector2 localPos = new Vector2(pos.x, pos.y);
		for (int i = 0; i < m_diamondIndividualColliders.Length; i++)
		{
			if (m_diamondIndividualColliders[i].OverlapPoint(localPos))
			{
				var point = CardMarkingData.PointFromIndex(i);
				
				if (m_markedList.HasFlag(point))
				{
					break;
				}
				
				m_markedList = m_markedList | point;
				break;
			}
		}
	}
	
	
	/**
	 * Serie of methods to control the minigame functions when training cards
	 */
	#region TeachingMethodsControlEvents

	private void RaiseFeedbackEvent(bool success)
	{
		// Reports failure or success through its feedback event and skips a null event.
		if (!success && notEnoughFeedback != null)
		{
			notEnoughFeedback.Raise();
		}
		else if (success && wellDoneFeedback != null)
		{
			wellDoneFeedback.Raise();
		}
	}
	#endregion
	/// <summary>
	/// Registered only for the exit event in _OnEnable, so that event ends the current mark.
	/// </summary>
	public void OnEventRaised(GameEvent raisedEvent)
	{
		MarkEnd();
	}
}
