/*
 * Runs an interactive card-dealing sequence: the player moves a hand over the table to deal one
 * card at a time to each seat in turn, while Spine skeletons animate both hands and a reflection
 * that shows the deck's top card. Run resets the state and starts TransferCard, which picks the
 * next seat and readies a card. Update eases the hand toward a target that pointer drags or
 * gamepad input set, and when the hand enters the current seat's deal spot it starts TossCard or,
 * for the player's own seat, DropCard. Both move a card from the deck into a hand and go through
 * ResetHandPosition back to TransferCard, until the round count passes the per-player count and
 * EndTechnique sends the hand home and disables the component. Preview mode instead loops a
 * scripted demo driven by tweens.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ShinerAct : Technique
{
	/// <summary>
	/// Used only at index 0, by UpdateDisplayCard, to find the card attachment on the reflection
	/// skeleton.
	/// </summary>
	private readonly string[] m_cardSlotName = new string[] { "card_A" };
	private readonly string[] m_cardAttachmentName = new string[] { "Card_A" };

	public override string TechniqueName => "TheShiner";

	/// <summary>
	/// The inspector button on these settings calls DebugRun.
	/// </summary>
	[SerializeField]
	[InspectorButton("DebugRun")]
	private ShinerSettings m_settings;

	[SerializeField]
	private bool m_previewMode;

	/// <summary>
	/// When set before Run, Run starts the Preview loop instead of the dealing flow, and Update
	/// does nothing.
	/// </summary>
	public bool PreviewMode { set { m_previewMode = value; } }


	/// <summary>
	/// The left hand pushes cards out, the right hand takes, tosses and drops them, and the
	/// reflection skeleton shows the card in play.
	/// </summary>
	[Header("Skeletons")]

	[SerializeField]
	private SkeletonAnimation m_leftHandSkeleton;
	[SerializeField]
	private SkeletonAnimation m_rightHandSkeleton;
	[SerializeField]
	private SkeletonAnimation m_reflectionSkeleton;

	/// <summary>
	/// Update eases this toward m_targetHandPosition, and HandDealDetected tests its position
	/// against the current deal spot.
	/// </summary>
	[SerializeField]
	private Transform m_hand;
	[SerializeField]
	private Transform m_handStartPosition;
	[SerializeField]
	private Collider2D m_handCollider;
	/// <summary>
	/// Deal and OnDrag place targets relative to this point before clamping them to the settings'
	/// axis boundaries.
	/// </summary>
	[SerializeField]
	private Transform m_boundaryCenter;

	/// <summary>
	/// Update checks these two each frame: while they touch, the suspicion timing rate is 1,
	/// otherwise it is the table multiplier from the settings.
	/// </summary>
	[Space]
	[SerializeField]
	private Collider2D m_cardCollider;
	[SerializeField]
	private Collider2D m_shinerCollider;

	[Space]
	[SerializeField]
	private Transform m_selfCardsContainer;
	/// <summary>
	/// These start hidden and are revealed one by one as cards are dropped at the player's own
	/// seat; DropCard also uses their positions as hand targets.
	/// </summary>
	[SerializeField]
	private SpriteRenderer[] m_selfDealtCards;

	/// <summary>
	/// One deal spot per seat, indexed by m_dealIndex; only the current one is active, and its
	/// Collider2D decides when a deal happens. Its length sets how many seats a round covers.
	/// </summary>
	[Header("UI Elements")]

	[SerializeField]
	private GameObject[] m_dealOrder;

	/// <summary>
	/// Filled in Run from the table's seat at the same index, so it needs at least as many entries
	/// as m_dealOrder.
	/// </summary>
	[SerializeField]
	private Image[] m_portraits;

	[SerializeField]
	private BoolVar m_enableBlackWhite;

	/// <summary>
	/// Every track change below uses track 0 of these states.
	/// </summary>
	private Spine.AnimationState m_leftHandAnimState => m_leftHandSkeleton.AnimationState;
	private Spine.AnimationState m_rightHandAnimState => m_rightHandSkeleton.AnimationState;
	private Spine.AnimationState m_reflectionAnimState => m_reflectionSkeleton.AnimationState;

	private Vector2 m_lastPointerPosition;
	/// <summary>
	/// Created in Awake. Input writes this target rather than m_hand, and Update moves the hand
	/// toward it, which gives smooth motion.
	/// </summary>
	private Transform m_targetHandPosition;

	/// <summary>
	/// The deck is dealt from its last index. m_otherHands is indexed by seat, and the player's own
	/// seat goes to m_selfHand instead.
	/// </summary>
	private Cards m_deck;
	private List<Cards> m_otherHands;
	private Cards m_selfHand;

	/// <summary>
	/// Run sets this to the last seat, so the first ShinerDealing wraps it to 0.
	/// </summary>
	private int m_dealIndex;
	/// <summary>
	/// m_allowInput gates input and deal detection, m_animationPlay stops Update from moving the
	/// hand during a toss, and m_endTechnique tells TransferCard to stop after the last round.
	/// </summary>
	private bool m_allowInput;
	private bool m_animationPlay;
	private bool m_endTechnique;

	/// <summary>
	/// m_cardsDealt counts rounds begun, not cards. With 3 seats and m_cardsToDeal 5, rounds 1 to 5
	/// are dealt (15 deals), and the wrap into round 6 ends the technique.
	/// </summary>
	private int m_cardsToDeal;
	private int m_cardsDealt;
	/// <summary>
	/// Index of the next self card slot for DropCard to fill.
	/// </summary>
	private int m_selfDealtCardCount;

	private Skin m_leftPlayerSkin;
	private Skin m_rightPlayerSkin;
	private Skin m_reflectionSkin;

	/// <summary>
	/// Read once in _OnEnable. It chooses which handlers are subscribed, which ones _OnDisable
	/// removes, and how Update drives the hand.
	/// </summary>
	private bool m_controllerInputDevice;
	private GameplayInputActions m_inputActions;

	/// <summary>
	/// True from a press that starts on the hand collider until its release or a deal; OnDrag moves
	/// the target only while it is set.
	/// </summary>
	private bool m_hadBegunDragging;

	[SerializeField]
	private TableDataRef table;

	/// <summary>
	/// Gamepad input sends stick values straight to Deal and tracks D-pad buttons as flags; pointer
	/// input goes through the drag methods. The scheme stays fixed for the whole enabled period.
	/// </summary>
	protected override void _OnEnable()
	{
		base._OnEnable();
		
		m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		
		foreach (SpriteRenderer current in m_selfDealtCards)
		{
			current.enabled = false;
		}

		// Both action maps are registered whatever the scheme; only the handler subscriptions
		// depend on it.
		InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
		InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

		if (m_controllerInputDevice)
		{
			//register binding handlers
			m_inputActions.Pointer.PointerInteractionController.performed += OnControllerInteractionPerformed;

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
			//register user input binding handlers
			if (!m_controllerInputDevice)
			{
				m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
				m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
				m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
			}
		}
	}

	/// <summary>
	/// The flag is unchanged since _OnEnable, so exactly the handlers that were added are removed.
	/// </summary>
	protected override void _OnDisable()
	{
		base._OnDisable();
		
		InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
		InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
		
		if (m_controllerInputDevice)
		{
			//remove binding handlers
			m_inputActions.Pointer.PointerInteractionController.performed -= OnControllerInteractionPerformed;
            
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
			//remove user input binding handlers
			if (!m_controllerInputDevice)
			{
				m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
				m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
				m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
			}
		}
	}

	/// <summary>
	/// The target transform is made a sibling of the hand, so the two share a parent. _OnEnable
	/// reads m_inputActions, so it has to be set by then.
	/// </summary>
	private void Awake()
	{
		GameObject handTargetGameObject = new GameObject("Hand Target Position");
		handTargetGameObject.transform.parent = m_hand.parent;
		
		m_targetHandPosition = handTargetGameObject.transform;
		m_inputActions = InputManager.Instance.GameplayInputActions;
	}

	//----------callback handlers for user input in controller scheme----------

	private void OnControllerInteractionPerformed(InputAction.CallbackContext ctx)
	{
		// The stick value is used directly as a position within the soft range.
		Deal(ctx.ReadValue<Vector2>());
	}

	//----------callback handlers for user input in keyboard+mouse scheme----------

	private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
	{
		// Each pointer move carries a screen position; OnDrag ignores it unless a drag began on
		// the hand.
		OnDrag(ctx.ReadValue<Vector2>());
	}
    
	private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
	{
		// A press that reads as down starts a drag at the current pointer position; one that reads
		// as up ends it, as a cancel does.
		if (ctx.ReadValueAsButton())
		{
			var mousePositionOnScreen = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
			OnBeginDrag(mousePositionOnScreen);
		}
		else
		{
			OnEndDrag();
		}
	}

	private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
	{
		OnEndDrag();
	}

	//----------callback handlers for user input in controller scheme----------

	private bool m_dpadNorthButtonPress;
	private bool m_dpadSouthButtonPress;
	private bool m_dpadWestButtonPress;
	private bool m_dpadEastButtonPress;
    
	/// <summary>
	/// Each D-pad direction holds its flag from performed until canceled; Update turns the held
	/// flags into a direction for Deal every frame.
	/// </summary>
	private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) { m_dpadNorthButtonPress = true; }
	private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) { m_dpadSouthButtonPress = true; }
	private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) { m_dpadWestButtonPress = true; }
	private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) { m_dpadEastButtonPress = true; }

	private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) { m_dpadNorthButtonPress = false; }
	private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) { m_dpadSouthButtonPress = false; }
	private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) { m_dpadWestButtonPress = false; }
	private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) { m_dpadEastButtonPress = false; }


	/// <summary>
	/// Test run with a new deck from FreshDeck(true), five cards per player, two empty other hands
	/// and an empty self hand.
	/// </summary>
	private void DebugRun()
	{
		Cards cards = new Cards();
		cards.FreshDeck(true);
		List<Cards> list = new List<Cards>();
		list.Add(new Cards());
		list.Add(new Cards());
		Run(cards, 5, list, new Cards());
	}

	/// <summary>
	/// Resets all deal state and snaps both the hand and its target to the start point, so the hand
	/// does not ease in from where it was. It then builds a fresh display skin on each skeleton and
	/// starts either the dealing flow or the preview loop.
	/// </summary>
	public void Run(Cards deck, int cardsPerPlayer, List<Cards> otherHands, Cards selfHand)
	{
		this.enabled = true;
		this.m_deck = deck;
		this.m_otherHands = otherHands;
		this.m_selfHand = selfHand;
		this.m_cardsToDeal = cardsPerPlayer;

		m_hand.position = this.m_handStartPosition.position;
		m_targetHandPosition.position = m_hand.position;

		this.m_dealIndex = m_dealOrder.Length - 1;
		this.m_allowInput = false;
		m_hadBegunDragging = false;
		this.m_endTechnique = false;
		this.m_animationPlay = false;

		this.m_cardsDealt = 0;
		this.m_selfDealtCardCount = 0;

		// Needs m_portraits and the table's seats to have at least as many entries as m_dealOrder.
		for (int i = 0; i < m_dealOrder.Length; i++)
		{
			m_dealOrder[i].SetActive(false);

			m_portraits[i].sprite = table.value.seats[i].talker.GetPortrait("neutral", true);
		}

		m_leftPlayerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", this.m_leftHandSkeleton.Skeleton);
		m_reflectionSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", this.m_rightHandSkeleton.Skeleton);
		m_rightPlayerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", this.m_rightHandSkeleton.Skeleton);
		{
			// Each skeleton gets a new empty skin with attachments copied in: the reflection takes
			// the default skin first and the player skin after it, and each hand takes only its
			// player skin.
			m_reflectionSkeleton.Skeleton.SetSkin(new Skin("displayskin"));
			m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displayskin"));
			m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displayskin"));

			m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_defaultSkin));
			m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkin);
			m_leftHandSkeleton.Skeleton.Skin.AddAttachments(m_leftPlayerSkin);
			m_rightHandSkeleton.Skeleton.Skin.AddAttachments(m_rightPlayerSkin);
		}

		// Removed before it is added, so repeated Runs keep a single update subscription.
		this.m_reflectionSkeleton.UpdateComplete -= this.UpdateDisplayCard;
		this.m_reflectionSkeleton.UpdateComplete += this.UpdateDisplayCard;

		// Slots go back to setup pose and the current animations are reapplied, so the new skins'
		// attachments show at once.
		m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		m_leftHandSkeleton.Skeleton.SetSlotsToSetupPose();
		m_rightHandSkeleton.Skeleton.SetSlotsToSetupPose();

		this.m_reflectionAnimState.Apply(this.m_reflectionSkeleton.Skeleton);
		this.m_leftHandAnimState.Apply(this.m_leftHandSkeleton.Skeleton);
		this.m_rightHandAnimState.Apply(this.m_rightHandSkeleton.Skeleton);

		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionHoldAnim, true);

		if (this.m_previewMode)
		{
			base.StartCoroutine(this.Preview());
			return;
		}
		base.StartCoroutine(this.TransferCard());
	}

	/// <summary>
	/// Loops without end: the hand is tweened to the preview seat, a card is tossed and a random
	/// card is moved to the deck's end, and the hand tweens back while the next card is readied.
	/// Update returns early in preview mode, so only these tweens move the hand.
	/// </summary>
	private IEnumerator Preview()
	{
		yield return this.DealCard();
		for (;;)
		{
			Vector3 position = this.m_dealOrder[this.m_settings.m_previewDealIndex].transform.position;
			Tweener moveTween = this.m_hand.DOMove(position, 1.25f, false).SetEase(Ease.Linear);
			yield return new DOTweenCYInstruction.WaitForCompletion(moveTween);
			yield return this.TransferSelfCard();
			// The return tween starts here, so the 0.5 s wait and DealCard overlap its 0.75 s
			// travel before the loop waits for it to finish.
			DOTweenCYInstruction.WaitForCompletion backToStart = new DOTweenCYInstruction.WaitForCompletion(this.m_hand.DOMove(this.m_handStartPosition.position, 0.75f, false));
			yield return new WaitForSeconds(0.5f);
			yield return this.DealCard();
			yield return backToStart;
		}
	}

	/// <summary>
	/// Runs after each reflection skeleton update and points the card attachment's region at the
	/// atlas region for the deck's last card, which is the next one dealt, so the reflection always
	/// shows it.
	/// </summary>
	private void UpdateDisplayCard(ISkeletonAnimation animation)
	{
		Skeleton skeleton = this.m_reflectionSkeleton.Skeleton;
		Attachment attachment = skeleton.Skin.GetAttachment(this.m_cardSlotName[0], this.m_cardAttachmentName[0], skeleton);
		attachment.SetRegion(CardAtlasRegions.instance[this.m_deck[this.m_deck.Count - 1, false]], true);
	}

	/// <summary>
	/// Each deal moves to the next seat and stops if that ended the technique. Otherwise the left
	/// hand pushes a card and the right hand takes it, waiting on the left hand's track each time.
	/// Input and suspicion timing start only once the hold poses are set and the reflection shows a
	/// card.
	/// </summary>
	private IEnumerator TransferCard()
	{
		this.ShinerDealing();
		// EndTechnique has already started ZoomBackOut, so no further card is readied.
		if (this.m_endTechnique)
		{
			yield break;
		}
		TrackEntry next = this.m_leftHandAnimState.SetAnimation(0, this.m_settings.m_leftPushCardAnim, false);
		this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightNoCardAnim, true);
		yield return new WaitForSpineAnimationComplete(next, false);
		next = this.m_leftHandAnimState.SetAnimation(0, this.m_settings.m_leftReleaseAnim, false);
		this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightGrabCardAnim, false);
		yield return new WaitForSpineAnimationComplete(next, false);
		this.m_leftHandAnimState.SetAnimation(0, this.m_settings.m_leftWaitAnim, true);
		this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightHoldCardAnim, true);

		// Clearing first leaves only the card skin and player skin attachments on the reflection.
		this.m_reflectionSkeleton.Skeleton.Skin.Clear();
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_cardSkin));
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(this.m_reflectionSkin);

		this.m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		this.m_reflectionAnimState.Apply(this.m_reflectionSkeleton.Skeleton);
		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionHoldAnim, true);

		this.m_allowInput = true;

		suspicionSystem.StartTiming();
        
		this.m_settings.m_tutorialPromptController.value = "pan";
	}

	/// <summary>
	/// Moves to the next seat and counts a round each time the index wraps to 0. Once the round
	/// count exceeds m_cardsToDeal, it calls EndTechnique instead of showing a spot.
	/// </summary>
	private void ShinerDealing()
	{
		this.m_dealIndex++;
		if (this.m_dealIndex >= this.m_dealOrder.Length)
		{
			this.m_dealIndex = 0;
			this.m_cardsDealt++;
		}
		if (this.m_cardsDealt <= this.m_cardsToDeal)
		{
			// Only the current seat's deal spot is switched on, with the black-and-white setting
			// too: its collider is what detects the deal.
			for (int i = 0; i < this.m_dealOrder.Length; i++)
			{
				if (i == this.m_dealIndex)
				{
					this.m_dealOrder[i].SetActive(true);
				}
				else
				{
					this.m_dealOrder[i].SetActive(false);
				}
			}
			return;
		}
		this.EndTechnique();
	}

	private void Update()
	{
		if (m_previewMode)
		{
			return;
		}

		suspicionSystem.m_timingRateMultiplier = m_cardCollider.IsTouching(m_shinerCollider) ? 1.0f : this.m_settings.m_tableSuspicionRateMultiplier;

		if (m_controllerInputDevice)
		{
			// East wins over west and north over south when both are held. A diagonal gives (1,
			// 1), length about 1.41, so it reaches past the soft range before clamping.
			bool userIsPressingKeyboardNavKey = m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress || m_dpadEastButtonPress;
			
			if (userIsPressingKeyboardNavKey)
			{
				var directionalInput = new Vector2(
					m_dpadEastButtonPress ? 1.0f : (m_dpadWestButtonPress ? -1.0f : 0.0f),
					m_dpadNorthButtonPress ? 1.0f : (m_dpadSouthButtonPress ? -1.0f : 0.0f));
				Deal(directionalInput);
			}
		}

		// While a toss plays, the hand stays put. Otherwise it eases toward the target, at a rate
		// set by the scheme while input is allowed and at the auto-move rate while it returns on
		// its own.
		if (!m_animationPlay)
		{
			if (m_allowInput)
			{
				m_hand.position = m_controllerInputDevice
					? Util.DampenTo(m_hand.position, m_targetHandPosition.position,
						m_settings.m_handSmoothingRate)
					: Util.DampenTo(m_hand.position, m_targetHandPosition.position,
						m_settings.m_joystickSensitivity);
			}
			else
			{
				m_hand.position = Util.DampenTo(m_hand.position, m_targetHandPosition.position,
					m_settings.m_autoMoveToTargetSmoothingRate);
			}
            
			// A deal fires on the frame the hand's position enters the active spot's collider. For
			// pointer input the hand collider comes back on and the drag ends, so the next drag
			// must start on the hand again.
			if (this.m_allowInput && this.HandDealDetected())
			{
				if (!m_controllerInputDevice)
				{
					m_handCollider.enabled = true;
					m_hadBegunDragging = false;
				}

				// The player's own seat gets a drop in place; every other seat gets a toss.
				if (this.m_dealIndex == this.m_settings.m_playerDealIndex)
				{
					base.StartCoroutine(this.DropCard());
					return;
				}
				base.StartCoroutine(this.TossCard());
			}
		}
	}

	/// <summary>
	/// Each input axis is scaled by the soft range from the boundary centre, then clamped per axis.
	/// With a range of 3, input (1, 0) gives centre + (3, 0), cut back to the right boundary if
	/// that is nearer.
	/// </summary>
	void Deal(Vector2 position)
	{
		if (!m_allowInput)
		{
			return;
		}

		// A nearly centred input (length under 0.15) shows the pan prompt again; moving the stick
		// hides it.
		m_settings.m_tutorialPromptController.value = position.magnitude < 0.15f ? "pan" : "";

		Vector3 target = m_boundaryCenter.position + m_settings.m_tableSoftBoundaryRange * new Vector3(position.x, position.y);

		//clamp horizontal range (x-axis)
		if (target.x < m_settings.m_leftXAxisBoundary) { target.x = m_settings.m_leftXAxisBoundary; }
		else if (target.x > m_settings.m_rightXAxisBoundary) { target.x = m_settings.m_rightXAxisBoundary; }
            
		//clamp vertical range (y-axis)
		if (target.y < m_settings.m_lowerYAxisBoundary) { target.y = m_settings.m_lowerYAxisBoundary; }
		if (target.y > m_settings.m_upperYAxisBoundary) { target.y = m_settings.m_upperYAxisBoundary; }
            
		m_targetHandPosition.position = target;
	}

	/// <summary>
	/// A drag starts only when input is allowed, none is in progress and the press lands on the
	/// hand collider. The collider then stays off until the drag ends or a deal happens.
	/// </summary>
	private void OnBeginDrag(Vector2 position)
	{
		if (!m_allowInput)
		{
			return;
		}
		if (m_hadBegunDragging)
		{
			return;
		}
		Vector3 pointerWorldPosition = Camera.main.ScreenToWorldPoint(position);
		if (!m_handCollider.OverlapPoint(pointerWorldPosition))
		{
			return;
		}
		m_hadBegunDragging = true;
		m_handCollider.enabled = false;
		m_settings.m_tutorialPromptController.value = "";
	}

	/// <summary>
	/// The target keeps the pointer's direction from the centre, but its distance passes through
	/// the settings curve before it is clamped like in Deal. The offset's z is zeroed, so the
	/// target keeps the centre's z.
	/// </summary>
	private void OnDrag(Vector2 position)
	{
		if (!m_allowInput)
		{
			return;
		}
		if (!m_hadBegunDragging)
		{
			return;
		}
		Vector3 pointerWorldPosition = Camera.main.ScreenToWorldPoint(position);
		Vector3 centre = this.m_boundaryCenter.position;
		Vector3 offset = Util.NewZ(pointerWorldPosition - centre, 0f);
		// distanceFraction is the pointer's distance from the centre as a fraction of the soft
		// range; the curve maps it to the hand's fraction, so a pointer at 2x the range can be held
		// near the edge, e.g. the curve giving 1.
		float distanceFraction = offset.magnitude / m_settings.m_tableSoftBoundaryRange;
		float t = this.m_settings.m_pointerToHandCurve.Evaluate(distanceFraction);
		Vector3 target = centre + m_settings.m_tableSoftBoundaryRange * t * offset.normalized;
		if (target.x < this.m_settings.m_leftXAxisBoundary)
		{
			target.x = this.m_settings.m_leftXAxisBoundary;
		}
		else if (target.x > this.m_settings.m_rightXAxisBoundary)
		{
			target.x = this.m_settings.m_rightXAxisBoundary;
		}
		if (target.y < this.m_settings.m_lowerYAxisBoundary)
		{
			target.y = this.m_settings.m_lowerYAxisBoundary;
		}
		if (target.y > this.m_settings.m_upperYAxisBoundary)
		{
			target.y = this.m_settings.m_upperYAxisBoundary;
		}
		this.m_targetHandPosition.position = target;
	}

	/// <summary>
	/// Re-enables the hand collider so the next press can hit it.
	/// </summary>
	private void OnEndDrag()
	{
		if (!m_hadBegunDragging)
		{
			return;
		}
		m_handCollider.enabled = true;
		m_hadBegunDragging = false;
	}

	/// <summary>
	/// Hides the spot and blocks input and hand movement during the toss. Then the reflection goes
	/// back to the default skin without a card, the deck's last card joins this seat's hand, and
	/// the hand returns to start, which leads to the next deal.
	/// </summary>
	private IEnumerator TossCard()
	{
		this.m_dealOrder[this.m_dealIndex].GetComponent<ShinerDealSpotUI>().Disappear();
		this.m_allowInput = false;
		this.m_animationPlay = true;
		TrackEntry next = this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightDealTossAnim, false);
		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionTossAnim, false);
		yield return new WaitForSpineAnimationComplete(next, false);
		this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightNoCardAnim, true);

		this.m_reflectionSkeleton.Skeleton.Skin.Clear();
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_defaultSkin));
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(this.m_reflectionSkin);

		this.m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		this.m_reflectionAnimState.Apply(this.m_reflectionSkeleton.Skeleton);
		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionHoldAnim, true);

		// Seats index m_otherHands directly, so it needs an entry at every non-player seat index;
		// the hand is stored back into the list after Add.
		Cards cards = this.m_otherHands[this.m_dealIndex];
		cards.Add(this.m_deck.Take(this.m_deck.Count - 1));
		this.m_otherHands[this.m_dealIndex] = cards;
		this.m_animationPlay = false;
		base.StartCoroutine(this.ResetHandPosition());
	}

	/// <summary>
	/// m_animationPlay stays false here, so Update keeps easing the hand toward the next free self
	/// card slot during the drop. The slot's sprite appears at the settings' down event, before the
	/// animation ends. Past the last slot, the card still goes to m_selfHand but nothing is shown.
	/// </summary>
	private IEnumerator DropCard()
	{
		this.m_dealOrder[this.m_dealIndex].GetComponent<ShinerDealSpotUI>().Disappear();
		this.m_allowInput = false;
		if (this.m_selfDealtCardCount < this.m_selfDealtCards.Length)
		{
			this.m_targetHandPosition.position = this.m_selfDealtCards[this.m_selfDealtCardCount].transform.position;
		}
		TrackEntry trackEntry = this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightDealDownAnim, false);
		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionDropAnim, false);
		yield return new WaitForSpineEvent(this.m_rightHandAnimState, this.m_settings.m_downEvent, true);
		if (this.m_selfDealtCardCount < this.m_selfDealtCards.Length)
		{
			this.m_selfDealtCards[this.m_selfDealtCardCount].enabled = true;
			this.m_selfDealtCardCount++;
		}
		yield return new WaitForSpineAnimationComplete(trackEntry, false);
		this.m_rightHandAnimState.SetAnimation(0, this.m_settings.m_rightNoCardAnim, true);
		this.m_reflectionSkeleton.Skeleton.Skin.Clear();
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_defaultSkin));
		this.m_reflectionSkeleton.Skeleton.Skin.AddAttachments(this.m_reflectionSkin);
		this.m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		this.m_reflectionAnimState.Apply(this.m_reflectionSkeleton.Skeleton);
		this.m_reflectionAnimState.SetAnimation(0, this.m_settings.m_reflectionHoldAnim, true);
		this.m_selfHand.Add(this.m_deck.Take(this.m_deck.Count - 1));
		this.m_animationPlay = false;
		base.StartCoroutine(this.ResetHandPosition());
	}

	/// <summary>
	/// A spot without a Collider2D never registers a deal.
	/// </summary>
	private bool HandDealDetected()
	{
		Collider2D spotCollider = this.m_dealOrder[this.m_dealIndex].GetComponent<Collider2D>();
		return spotCollider != null && spotCollider.OverlapPoint(this.m_hand.position);
	}

	/// <summary>
	/// The target goes back to start while input stays off, so Update eases the hand home at the
	/// auto-move rate. After one frame, TransferCard starts the next deal while the hand is still
	/// moving.
	/// </summary>
	private IEnumerator ResetHandPosition()
	{
		this.m_allowInput = false;
		this.m_targetHandPosition.position = this.m_handStartPosition.position;
		yield return 0;
		base.StartCoroutine(TransferCard());
        
		yield break;
	}

	/// <summary>
	/// Plays the same hand and reflection animations as TransferCard but does not advance the seat,
	/// enable input or start timing; Preview uses it.
	/// </summary>
	private IEnumerator DealCard()
	{
		TrackEntry next = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftPushCardAnim, false);
		m_rightHandAnimState.SetAnimation(0, m_settings.m_rightNoCardAnim, true);
		yield return new WaitForSpineAnimationComplete(next, false);
		next = m_leftHandAnimState.SetAnimation(0, m_settings.m_leftReleaseAnim, false);
		m_rightHandAnimState.SetAnimation(0, m_settings.m_rightGrabCardAnim, false);
		yield return new WaitForSpineAnimationComplete(next, false);
		m_leftHandAnimState.SetAnimation(0, m_settings.m_leftWaitAnim, true);
		m_rightHandAnimState.SetAnimation(0, m_settings.m_rightHoldCardAnim, true);
		m_reflectionSkeleton.Skeleton.Skin.Clear();
		
		m_reflectionSkeleton.Skeleton.Skin
			.AddAttachments(
				m_reflectionSkeleton.Skeleton.Data.FindSkin(m_settings.m_cardSkin));
		m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkin);
		
		m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		m_reflectionAnimState.Apply(m_reflectionSkeleton.Skeleton);
		m_reflectionAnimState.SetAnimation(0, m_settings.m_reflectionHoldAnim, true);
		
		yield break;
	}

	/// <summary>
	/// Preview's toss plays and resets the reflection like TossCard. Instead of dealing, it moves a
	/// random deck card to the end, so the reflection shows a different card next time.
	/// </summary>
	private IEnumerator TransferSelfCard()
	{
		TrackEntry next = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDealTossAnim, false);
		m_reflectionAnimState.SetAnimation(0, m_settings.m_reflectionTossAnim, false);
		yield return new WaitForSpineAnimationComplete(next, false);
		m_rightHandAnimState.SetAnimation(0, m_settings.m_rightNoCardAnim, true);
		m_reflectionSkeleton.Skeleton.Skin.Clear();
		
		m_reflectionSkeleton.Skeleton.Skin
			.AddAttachments(m_reflectionSkeleton.Skeleton.Data.FindSkin(m_settings.m_defaultSkin));
		m_reflectionSkeleton.Skeleton.Skin.AddAttachments(m_reflectionSkin);
		
		m_reflectionSkeleton.Skeleton.SetSlotsToSetupPose();
		m_reflectionAnimState.Apply(m_reflectionSkeleton.Skeleton);
		m_reflectionAnimState.SetAnimation(0, m_settings.m_reflectionHoldAnim, true);
		m_deck.Add(m_deck.Take(Util.RandInt(0, m_deck.Count)));
	}

	/// <summary>
	/// Called from outside and when the rounds run out. The flag stops TransferCard, timing stops,
	/// and the hand goes home before the component turns off.
	/// </summary>
	public void EndTechnique()
	{
		m_endTechnique = true;
		suspicionSystem.StopTiming();
		base.StartCoroutine(this.ZoomBackOut());
	}

	//when ending the technique, return hand to normal state (previously, board exited and state transitioned without intended behavior)
	private IEnumerator ZoomBackOut()
	{
		m_allowInput = false;
		m_targetHandPosition.position = m_handStartPosition.position;
		// Waits m_handSmoothingRate in seconds, then every frame until the hand is within 0.001
		// units of start. Only then is the component disabled, which also stops Update.
		yield return new WaitForSeconds(m_settings.m_handSmoothingRate);
		while (Vector3.Distance(m_hand.position, m_targetHandPosition.position) >= 1E-03f) { yield return null; }
		enabled = false;
	}

	/// <summary>
	/// Editor gizmos: a cube at each self card slot and a blue sphere at the hand.
	/// </summary>
	private void OnDrawGizmos()
	{
		SpriteRenderer[] selfDealtCards = m_selfDealtCards;
		for (int i = 0; i < selfDealtCards.Length; i++)
		{
			Gizmos.DrawCube(selfDealtCards[i].transform.position, 0.5f * Vector3.one);
		}
        
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(m_hand.position, 0.5f);
	}
}
