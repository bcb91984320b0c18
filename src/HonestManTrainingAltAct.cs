/*
 * A card-toss training technique: the player aims with a pointer drag or the left stick, a Spine
 * card skeleton previews the throw, and releasing throws a card and spawns a resting card sprite
 * where the card bone ends up. Input callbacks feed Toss or OnDrag, which call
 * SlingVariableSettings to turn the input into an angle, force and bone scale, and CardLayer to
 * choose a sorting order from the m_cardLayerRules table. TossBegin then runs StartToss, TossCard,
 * CardToss and EndToss as coroutines, gated by the shared flags m_allowInput, m_tossTriggered,
 * m_animationPlaying and m_waitingForTechPhaseBarrier. Run must be called first, because it resets
 * every flag and caches the Spine bones that the aiming code writes to. Exiting waits for the
 * player animation, plays the stop animation, completes the "end" phase and disables the
 * component.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Spine;
using Spine.Unity;

/// <summary>
/// Class that handles the training for the Honest Man Technique.
/// </summary>
public class HonestManTrainingAltAct : Technique, IGameEventListener
{
    #region SERIALIZED FIELDS

    [SerializeField]
    private GameEvent exitTechnique;
    [SerializeField]
    private TechniquePhaseController techPhaseController;

    /// <summary>
    /// The inspector button calls DebugRun, which builds a fresh deck and then runs the technique
    /// the same way Run does.
    /// </summary>
    [HeaderAttribute("Skeletons"), InspectorButton("DebugRun")]
    [SerializeField]
    private SkeletonAnimation m_playerSkeleton;
    [SerializeField]
    private SkeletonAnimation m_cardSkeleton;
    [SerializeField]
    private SkeletonAnimation m_shadowCardSkeleton;

    [HeaderAttribute("Animations")]
    [SpineAnimation(dataField = "m_playerSkeleton"), SerializeField]
    private string m_playerStartAnim = "", m_playerStopAnim = "", m_playerChargeAnim = "", m_playerReleaseAnim = "";
    [SpineAnimation(dataField = "m_cardSkeleton"), Space, SerializeField]
    private string m_shotAnim = "";
    [SpineAnimation(dataField = "m_shadowCardSkeleton"), SerializeField]
    private string m_shadowShotAnim = "";
    [SpineAnimation(dataField = "m_cardSkeleton"), Space, SerializeField]
    private string m_aimAnim = "";

    [HeaderAttribute("Settings/References")]
    [SerializeField]
    private GameObject m_tossCardPrefab;
    [SerializeField]
    private Transform m_cardsParent;

    [SerializeField]
    private IntVar m_cardsTossed;
    [SerializeField]
    private IntVar m_cardTossStreak;
    [SerializeField]
    private BoolVar m_cardTossSuccessful;

    /// <summary>
    /// Added to the clamped sling angle before it is written to the angle bones of both the card
    /// and the shadow skeleton.
    /// </summary>
    [HeaderAttribute("Sling Shot Settings")]
    [SerializeField]
    private float m_angleOffset;
    [Space, SerializeField]
    private float m_upperSlingLimitAngle;
    [SerializeField]
    private float m_lowerSlingLimitAngle;
    /// <summary>
    /// Caps the charge: TossAnimationControl maps a toss power equal to this value onto the end of
    /// the charge animation. SlingVariableSettings scales it by the drop-off curve to get the force
    /// ceiling.
    /// </summary>
    [Space, SerializeField]
    private float m_maxTossForce;
    [SerializeField]
    private float m_minTossForce;
    [Space, SerializeField]
    private float m_minScale;
    [SerializeField]
    private float m_maxScale;
    /// <summary>
    /// Evaluated at 0 for an aim in the middle of the allowed arc and at 1 at either limit. The
    /// result multiplies both the force ceiling and the maximum bone scale.
    /// </summary>
    [Space, SerializeField]
    private AnimationCurve m_powerDropOff;

    /// <summary>
    /// Checked in order, and the first rule whose force and angle ranges contain the aim wins. It
    /// supplies the sorting order, the hat flag and any special animations.
    /// </summary>
    [HeaderAttribute("Card Layer Settings")]
    [SerializeField]
    private CardLayerSet[] m_cardLayerRules;

    [SerializeField]
    private bool m_displayDebugUI;

    [HeaderAttribute("DEBUG UI")]
    [SerializeField]
    private GameObject m_debugSlingshotUI;
    [SerializeField]
    private TextMeshProUGUI m_slingAngleText;
    [SerializeField]
    private TextMeshProUGUI m_forceText;
    [SerializeField]
    private TextMeshProUGUI m_layerText;

    #endregion

    #region PRIVATE FIELDS

    public override string TechniqueName => "HonestManTraining";

    private List<GameObject> m_tossedCards;
    private int m_correctTossCounter;
    private int m_incorrectTossCounter;

    private float m_cardAngle;
    private float m_cardForce;

    /// <summary>
    /// Set by the first TossBegin call on a pointer, or by AltTrigger on a controller. Until it is
    /// set, TossBegin only starts the wind-up, and End skips the stop animation.
    /// </summary>
    private bool m_tossTriggered;
    private bool m_tossComplete;
    /// <summary>
    /// True while the start or release animation runs on the player. TossBegin refuses to throw
    /// then, and End waits for it to clear.
    /// </summary>
    private bool m_animationPlaying;
    /// <summary>
    /// Copied from the matching layer rule in SetCardAnimation. CardToss reads it so the spawned
    /// card shows only inside a sprite mask, then clears it.
    /// </summary>
    private bool m_insideHatShot;

    private Vector2 m_touchStartPos;
    /// <summary>
    /// Points away from the aim. Its magnitude drives the charge pose, and TossBegin compares it
    /// with m_minTossForce to decide whether a card leaves.
    /// </summary>
    private Vector2 m_tossPower;

    /// <summary>
    /// Holds the running charge loop so that EndToss and EndTechnique can stop it before another
    /// animation takes track 0.
    /// </summary>
    private IEnumerator m_tossAnimationRoutine;

    //Card skeleton bones
    private readonly string m_angleDistanceBoneName = "Angle and Distance control";
    private readonly string m_rotOffsetBoneName = "Rotation offset control";
    private readonly string m_xYPosBoneName = "X Y";
    private readonly string m_zPosBoneName = "Z";
    private readonly string m_cardBoneName = "Rotation";
    private readonly string m_scewedBoneName = "Card Tilt";

    private Bone m_angleBone;
    private Bone m_rotOffsetBone;
    private Bone m_xYBone;
    private Bone m_zBone;
    private Bone m_cardBone;
    private Bone m_scewedBone;

    //Shadow skeleton bones
    private Bone m_angleShadowBone;
    private Bone m_rotOffsetShadowBone;
    private Bone m_cardShadowBone;

    private int m_renderLayer;

    // Controller adjusting vars
    private bool m_controllerInputDevice;
    private GameplayInputActions m_inputActions;
    private bool m_allowInput;
    private bool m_hasBegunDrag;
    /// <summary>
    /// Set after each controller throw so that a stick still held out cannot aim again right away.
    /// </summary>
    private bool m_controllerReset;
    private Vector2 m_inputPosition;
    /// <summary>
    /// True while IncrementCardsTossedThenWait waits for the "card-landed" phase. Every aiming and
    /// throwing entry point returns early while it is set.
    /// </summary>
    private bool m_waitingForTechPhaseBarrier;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Records the result of a throw: zero counts as a miss and anything else counts as a hit. A
    /// change from a hit run to a miss run, or back, resets the streak. It then starts the
    /// coroutine that bumps the toss count and raises the barrier.
    /// </summary>
    public int TossCount
    {
        set
        {
            if (value == 0)
            {
                if (m_correctTossCounter != 0)
                    m_cardTossStreak.value = 0;

                m_correctTossCounter = 0;
                m_incorrectTossCounter++;
            }
            else
            {
                if (m_incorrectTossCounter != 0)
                    m_cardTossStreak.value = 0;

                m_incorrectTossCounter = 0;
                m_correctTossCounter++;
            }

            // The streak is only incremented after the barrier, so it runs 1, 2, 3, 4. On the
            // fifth hit the 4 is reset here to 0, and the coroutine makes it 1 again.
            if (m_cardTossStreak.value > 3)
                m_cardTossStreak.value = 0;

            m_cardTossSuccessful.value = value != 0;

            m_tossComplete = true;
            StartCoroutine(IncrementCardsTossedThenWait());
        }
    }
    private Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

	#endregion

	#region UNITY FUNCTIONS

	/// <summary>
	/// The device flag is captured once here, so the handlers removed in _OnDisable are the same
	/// ones added now, even if the active scheme changes meanwhile.
	/// </summary>
	protected override void _OnEnable()
	{
		base._OnEnable();
		exitTechnique.RegisterListener(this);

		m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());

		// A gamepad aims through the stick and throws or quits with buttons. A pointer aims by
		// press, drag and release.
		if (m_controllerInputDevice)
		{
			m_inputActions.Pointer.ControllerLeftJoystick.performed += OnControllerLeftJoystickPerformed;
			m_inputActions.Pointer.ValidateBinding.performed += OnValidateBindingPerformed;
			m_inputActions.Pointer.QuitBinding.performed += OnQuitBindingPerformed;
		}
		else if (!m_controllerInputDevice)
		{
			m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
			m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
			m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
		}
	}

	protected override void _OnDisable()
	{
		base._OnDisable();
		exitTechnique.UnregisterListener(this, false);
		InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());

		if (m_controllerInputDevice)
		{
			m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnControllerLeftJoystickPerformed;
			m_inputActions.Pointer.ValidateBinding.performed -= OnValidateBindingPerformed;
			m_inputActions.Pointer.QuitBinding.performed -= OnQuitBindingPerformed;
		}
		else if (!m_controllerInputDevice)
		{
			m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
			m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
			m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
		}
	}

	/// <summary>
	/// Caches the action set that the enable and disable handlers subscribe to and unsubscribe
	/// from.
	/// </summary>
	private void Awake()
	{
		m_inputActions = InputManager.Instance.GameplayInputActions;
	}

	/// <summary>
	/// The stick position is also stored in m_inputPosition, which AltTrigger polls to start the
	/// wind-up.
	/// </summary>
	private void OnControllerLeftJoystickPerformed(InputAction.CallbackContext ctx)
	{
		m_inputPosition = ctx.ReadValue<Vector2>();
		Toss(m_inputPosition);
	}

	/// <summary>
	/// The validate button throws through TossBegin, which only fires after the controller wind-up
	/// has set m_tossTriggered.
	/// </summary>
	private void OnValidateBindingPerformed(InputAction.CallbackContext ctx)
	{
		if (ctx.ReadValueAsButton())
			TossBegin();
	}

	private void OnQuitBindingPerformed(InputAction.CallbackContext ctx)
	{
		if (ctx.ReadValueAsButton())
			EndTechnique();
	}

	private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
	{
		OnDrag(ctx.ReadValue<Vector2>());
	}

	/// <summary>
	/// Pressing starts a drag at the pointer's current position. A press action that reports
	/// released ends the drag, as a cancel does.
	/// </summary>
	private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
	{
		if (ctx.ReadValueAsButton())
		{
			var pointerInteractionValue = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
			OnBeginDrag(pointerInteractionValue);
		}
		else
			OnEndDrag();
	}

	private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
	{
		OnEndDrag();
	}

	#endregion

	#region FUNCTIONS

    private void DebugRun()
    {
        Cards eventDeck = new Cards();
        eventDeck.FreshDeck(true);

        Run();
    }

    /// <summary>
    /// Resets every flag, counter, spawned card and skeleton to the idle state. A controller then
    /// waits in AltTrigger for the stick, while a pointer waits for its first press.
    /// </summary>
    public void Run()
    {
        // make sure script is enabled
        this.enabled = true;
        // Clearing the barrier here matters because StopAllCoroutines below may cut
        // IncrementCardsTossedThenWait off before it clears the flag itself.
        m_waitingForTechPhaseBarrier = false;

        // make sure no coroutines are running
        StopAllCoroutines();

        // disable/enable debuging UI
        m_debugSlingshotUI.SetActive(m_displayDebugUI);

        m_allowInput = false;
        m_hasBegunDrag = false;
        m_tossTriggered = false;
        m_tossComplete = true;
        m_renderLayer = 2;
        m_correctTossCounter = 0;
        m_incorrectTossCounter = 0;

        m_cardsTossed.value = 0;
        m_controllerReset = false;

        // destroy all cards in list of successful tosses 
        if (m_tossedCards != null && m_tossedCards.Count > 0)
        {
            for (int i = 0; i < m_tossedCards.Count; ++i)
            {
                Destroy(m_tossedCards[i]);
            }
        }

        ButtonPromptUIManager.Hide();

        // clear list
        m_tossedCards = new List<GameObject>();

        // clear vars
        m_tossPower = Vector2.zero;
        m_animationPlaying = false;

        // Jumps the stop animation to its last frame and freezes it, so the player holds the end
        // pose of the stop animation as the idle pose.
        var trackEntry = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
        trackEntry.TrackTime = trackEntry.AnimationEnd;
        trackEntry.TimeScale = 0;

        // Initialize(true) rebuilds each card skeleton, so the bone references must be fetched
        // again afterwards. Setting the time scale to 0 freezes the shot animation at its start
        // until TossCard releases it.
        m_cardSkeleton.Initialize(true);
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_cardSkeleton.AnimationState.TimeScale = 0;

        m_shadowCardSkeleton.Initialize(true);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
        m_shadowCardSkeleton.AnimationState.TimeScale = 0;

        // get shooter skeleton bone refrences
        GetBoneReferences();

        // diable skoll card while in idle
        m_cardSkeleton.gameObject.SetActive(false);
        m_shadowCardSkeleton.gameObject.SetActive(false);

		if (m_controllerInputDevice)
            StartCoroutine(AltTrigger());
    }

    /// <summary>
    /// Controller aiming: it updates the sling bones, the sorting order and the stored aim from the
    /// stick position without activating the card skeleton.
    /// </summary>
    private void Toss(Vector2 pos)
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        // After a throw, stick input is ignored until the stick comes back within 0.1 of centre.
        // This clears m_controllerReset, and aiming starts again.
        if (m_controllerReset && m_tossComplete)
        {
            if (pos.magnitude < .1f)
                m_controllerReset = false;
            else
                return;
        }

		// Calculate vars for sling stats
		var normPos = pos.normalized;

        SlingVariableSettings(pos, out float angle, out float scale, out float force);

        // Set Sling values
        m_angleBone.ScaleX = scale;
        m_angleShadowBone.ScaleX = scale;

        int cardLayer = CardLayer(angle, force);
        // CardLayer returns -100 when no rule matches, and that case falls back to sorting order
        // 2.
        m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = cardLayer == -100 ? 2 : cardLayer;

        m_cardAngle = angle;
        m_cardForce = force;

        // The stick force is the stick's magnitude clamped to the force ceiling. For example, with
        // m_maxTossForce 10 and a drop-off of 1, a full stick gives a force of 1 and a power of
        // 10, which is the end of the charge animation.
        m_tossPower = -normPos * m_maxTossForce * force;
    }

    /// <summary>
    /// Runs on press. If input is not yet allowed, TossBegin starts the wind-up, so the first press
    /// on a pointer plays the start animation.
    /// </summary>
    private void OnBeginDrag(Vector2 pos)
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (m_hasBegunDrag)
            return;

        if (!m_allowInput)
			TossBegin();

        // prevents being able to store sling before game allows sling
        if (!m_controllerInputDevice && pos == Vector2.zero)
        {
            return;
        }

        // The start position becomes the origin of the drag vector for later OnDrag and
        // SlingVariableSettings calls.
        m_hasBegunDrag = true;
        m_touchStartPos = pos;
    }

    /// <summary>
    /// Pointer aiming: it runs only inside a started drag once the wind-up has allowed input. It
    /// shows the card skeleton and updates the bones, the sorting order, the debug text and the
    /// toss power.
    /// </summary>
    private void OnDrag(Vector2 pos)
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (!m_hasBegunDrag)
        {
            return;
        }

        // prevents being able to store sling before game allows sling
        if (!m_controllerInputDevice && m_touchStartPos == Vector2.zero)
        {
            return;
        }

        if (!m_allowInput)
            return;

        m_cardSkeleton.gameObject.SetActive(true);

        // SlingVariableSettings receives the raw position and subtracts m_touchStartPos itself, so
        // this vector only supplies the throw direction here.
        var posVector = pos - m_touchStartPos;

        // Calculate vars for sling stats
        var normPosVector = posVector.normalized;

        SlingVariableSettings(pos, out float angle, out float scale, out float force);

        // Set Sling values
        m_angleBone.ScaleX = scale;
        m_angleShadowBone.ScaleX = scale;

        int cardLayer = CardLayer(angle, force);
        m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = cardLayer == -100 ? 2 : cardLayer;

        m_cardAngle = angle;
        m_cardForce = force;

        if (m_displayDebugUI)
        {
            m_slingAngleText.text = "Angle: " + angle;
            m_forceText.text = "Force: " + force + " | Scale: " + scale;
            m_layerText.text = "Layer: " + (cardLayer == -100 ? 2 : cardLayer);
        }

        // Unlike the stick path, the power is not multiplied by m_maxTossForce. A drag of 24 units
        // gives a force of 6, capped at the ceiling.
        m_tossPower = -normPosVector * force;
    }

    /// <summary>
    /// On release inside a started drag, it gives the card a random spin and asks TossBegin to
    /// throw.
    /// </summary>
    private void OnEndDrag()
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (!m_hasBegunDrag)
        {
            return;
        }

        m_hasBegunDrag = false;
        if (m_allowInput)
        {
            // The same random angle goes to the card and shadow offset bones so the two stay
            // matched. CardToss sets both back to 0.
            var randomAngle = UnityEngine.Random.Range(0f, 359f);
            m_rotOffsetBone.Rotation = randomAngle;
            m_rotOffsetShadowBone.Rotation = randomAngle;
            TossBegin();
        }
    }

    /// <summary>
    /// Runs in two stages. The first pointer call only starts the wind-up. Later calls throw only
    /// when no animation is playing and input is allowed.
    /// </summary>
    private void TossBegin()
	{
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (!m_tossTriggered && !m_controllerInputDevice)
		{
            m_tossTriggered = true;
            StartCoroutine(StartToss());
            return;
		}

        // All of these must hold, so a release during the start or release animation, or during a
        // card flight, does nothing.
        if (!m_tossComplete || !m_tossTriggered || !m_allowInput || m_animationPlaying)
            return;

		// toss only works if distance force is greater than min force
		if (m_tossPower.magnitude >= m_minTossForce)
        {
            TossCard();
        }

        // end toss if distance is 0 or greater than min toss force
        StartCoroutine(EndToss());
    }

    /// <summary>
    /// Plays the player's release animation, then restarts the charge loop. m_tossPower is cleared
    /// only after the animation, so the charge pose begins from zero.
    /// </summary>
    private IEnumerator EndToss()
    {
        // if we are still playing an animation section, kill that
        if (m_tossAnimationRoutine != null)
		{
            StopCoroutine(m_tossAnimationRoutine);
            m_tossAnimationRoutine = null;
        }

        m_animationPlaying = true;

		var trackEntry = m_playerAnimState.SetAnimation(0, m_playerReleaseAnim, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);
        m_tossPower = Vector2.zero;
        m_animationPlaying = false;

        // let the player do another animation segment again
        m_tossAnimationRoutine = TossAnimationControl();
        StartCoroutine(m_tossAnimationRoutine);
    }

    /// <summary>
    /// Plays the start animation once, then allows input and begins the charge loop. This is the
    /// only place that allows input for the first time.
    /// </summary>
    private IEnumerator StartToss()
	{
        m_animationPlaying = true;

        var trackEntry = m_playerAnimState.SetAnimation(0, m_playerStartAnim, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);
        m_animationPlaying = false;

        m_allowInput = true;

        m_tossAnimationRoutine = TossAnimationControl();
        StartCoroutine(m_tossAnimationRoutine);
    }

    /// <summary>
    /// Scrubs the frozen charge animation by hand: each frame, the track time is the toss power
    /// scaled so that m_maxTossForce reaches the animation's end. For example, a 2-second animation
    /// with a maximum of 10 gives a step of 0.2, and a power of 5 shows the frame at 1 second.
    /// </summary>
    private IEnumerator TossAnimationControl()
    {
		TrackEntry track = m_playerAnimState.SetAnimation(0, m_playerChargeAnim, false);
		track.TimeScale = 0;
        float step = track.AnimationEnd / m_maxTossForce;

        // The loop never ends on its own. It stops only through StopCoroutine on
        // m_tossAnimationRoutine or through StopAllCoroutines in Run.
        while (true)
		{
            track.TrackTime = step * m_tossPower.magnitude;
            yield return null;
        }
    }

    /// <summary>
    /// Controller only: it polls each frame until the stick leaves a 0.5 dead zone, then starts the
    /// wind-up once, shows the toss and complete prompts, and exits.
    /// </summary>
    private IEnumerator AltTrigger()
    {
        while (true)
        {
            if (m_inputPosition.magnitude > .5f)
            {
                m_tossTriggered = true;
                StartCoroutine(StartToss());
                ButtonPromptUIManager.ShowPrimary("HONESTMAN_TOSS", InputUIManager.Buttons.South);
                ButtonPromptUIManager.ShowSecondary("HONESTMAN_COMPLETE", InputUIManager.Buttons.East);
                break;
            }

            yield return null;
        }
	}

    /// <summary>
    /// Uses the aim last stored by Toss or OnDrag to pick the card animation, then unfreezes both
    /// card skeletons and blocks input until CardToss finishes.
    /// </summary>
    private void TossCard()
    {
        SetCardAnimation(m_cardAngle, m_cardForce);
        m_cardSkeleton.gameObject.SetActive(true);
        m_cardSkeleton.AnimationState.TimeScale = 1;
        m_shadowCardSkeleton.gameObject.SetActive(true);
        m_shadowCardSkeleton.AnimationState.TimeScale = 1;
        if (m_controllerInputDevice)
            m_controllerReset = true;
        m_allowInput = false;
        StartCoroutine(CardToss());
    }

    /// <summary>
    /// Waits for the card's track 0 animation, set by SetCardAnimation, to complete. It then
    /// records a hit, spawns a resting card and re-arms the skeletons for the next throw.
    /// </summary>
    private IEnumerator CardToss()
    {
        yield return new WaitForSpineAnimationComplete(m_cardSkeleton.AnimationState.GetCurrent(0));

        // This setter starts the barrier coroutine, so aiming stays blocked until the
        // "card-landed" phase completes, even though input is allowed again here.
        TossCount = 1;
        m_tossPower = Vector2.zero;
        m_allowInput = true;

        // Generate thrown card and set position using bone world position. 
        GameObject newTossCard = Instantiate(m_tossCardPrefab, m_cardsParent);
        // The resting card copies the flying card's sorting order, so it keeps the layer chosen by
        // the matching rule.
        newTossCard.GetComponentInChildren<SpriteRenderer>().sortingOrder = m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder;

        // Check to see if the card was made inside the hatshot and prepare the mask for the card to show inside. 
        if (m_insideHatShot == true)
        {
            newTossCard.GetComponentInChildren<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        }

        var tPos = m_cardBone.GetWorldPosition(m_cardSkeleton.transform);
        var tRot = m_cardBone.GetQuaternion();

        var cardBoneTransform = newTossCard.GetComponent<Transform>();
        cardBoneTransform.position = tPos;

        // The tilt bone's X and Y values are used as the x and y Euler angles. The z angle comes
        // from the rotation bone's world orientation.
        cardBoneTransform.eulerAngles = new Vector3(m_scewedBone.X, m_scewedBone.Y, tRot.eulerAngles.z);

        m_tossedCards.Add(newTossCard);

        // Resets skeleton, so it is ready again for the next throw by the time 
        // the card has landed in the flower pot. 
        m_cardSkeleton.Initialize(true);
        // As in Run, the card skeletons are reset to a frozen first frame, and their bones are
        // fetched again because the rebuild replaced them.
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_cardSkeleton.AnimationState.TimeScale = 0;

        m_shadowCardSkeleton.Initialize(true);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
        m_shadowCardSkeleton.AnimationState.TimeScale = 0;

        GetBoneReferences();
        // This clears the random spin from OnEndDrag so that the next aim starts unrotated.
        m_rotOffsetBone.Rotation = 0;
        m_cardSkeleton.gameObject.SetActive(false);
        m_rotOffsetShadowBone.Rotation = 0;
        m_shadowCardSkeleton.gameObject.SetActive(false);

        m_insideHatShot = false;
    }

    // Player Control on how long the sling is displayed
    private void SlingVariableSettings(Vector2 pos, out float angle, out float scale, out float force)
    {
        // Pointer input is measured from the drag start, and stick input from the stick centre.
        var posVector = pos - m_touchStartPos;

        // The pointer force is the drag distance divided by 4. The stick force is the stick
        // magnitude, so it is at most about 1.
        force = m_controllerInputDevice ? pos.magnitude : posVector.magnitude / 4;

        // The pointer angle is measured between the start position vector and the drag vector. The
        // stick angle is measured from straight down, so a stick pulled straight back gives 0 and
        // one pulled down and to the right gives 45.
        if (!m_controllerInputDevice)
            angle = Vector2.SignedAngle(m_touchStartPos, posVector);
        else
            angle = Vector2.SignedAngle(Vector2.down, pos);

        // The force ceiling starts at m_maxTossForce and is reduced by the drop-off curve
        // according to how far the angle is from the middle of the arc.
        float force_reference = m_maxTossForce;

		// Lower Limit
		if (angle < 0 && angle < m_lowerSlingLimitAngle)
		{
            // Only negative angles are raised to the lower limit, and only positive angles are
            // lowered to the upper limit. With a positive lower limit of 10, an angle of 5 passes
            // unchanged.
            angle = m_lowerSlingLimitAngle;
        }
		// Upper Limit
		else if (angle > 0 && angle > m_upperSlingLimitAngle) 
        {
            angle = m_upperSlingLimitAngle;
        }

        float angleWithOffset = angle + m_angleOffset;
        m_angleBone.Rotation = angleWithOffset;
        m_angleShadowBone.Rotation = angleWithOffset;

        float angleForceOffset = 1;

        // Plain arc: the distance from the midpoint is normalised by half the range. For example,
        // with limits -60 and 60 and an angle of 30, the value is 0.5. If the curve gives 0.8
        // there and the maximum is 10, the ceiling is 8.
        if (m_upperSlingLimitAngle > m_lowerSlingLimitAngle)
		{
            float angleRange_Half = (m_upperSlingLimitAngle - m_lowerSlingLimitAngle) / 2;
            float angleRange_Mid = m_lowerSlingLimitAngle + angleRange_Half;

            if (angle > angleRange_Mid)
			{
                float linearScield = (angle - angleRange_Mid) / angleRange_Half;
                angleForceOffset = m_powerDropOff.Evaluate(linearScield);

                force_reference *= angleForceOffset;
            }
            else
			{
                float linearScield = (angleRange_Mid - angle) / angleRange_Half;
                angleForceOffset = m_powerDropOff.Evaluate(linearScield);

                force_reference *= angleForceOffset;
            }
        }
        else
        {
            /*
             * calculate the inverted angle. split the inverted angle to have 2 perpendicular lines to the sling angle inverted. 
             * find the gap between this mid mark and the the angle inverted.
             * split said angle gap into the two sides.
             * Calculate the difference between each side's value and the mid mark
             * Round off the difference and deduct that from the reference force.
             */
            float angleRange_Full = 360 - m_lowerSlingLimitAngle + m_upperSlingLimitAngle;
            // Wrapped arc, where the lower limit is at or above the upper limit. The range runs
            // from the lower limit through 360 to the upper limit.
            float angleRange_Half = angleRange_Full / 2;

            // The middle of the wrapped arc is shifted back under 360 when needed. For example,
            // with limits 320 and 60 the full range is 100 and the half is 50. Since 370 is over
            // 360, the middle becomes 60 - 50 = 10.
            float scieldMark = (m_lowerSlingLimitAngle + angleRange_Half) > 360? m_upperSlingLimitAngle - angleRange_Half : m_lowerSlingLimitAngle + angleRange_Half;

			float difference = 0;

			// These branches measure the angular distance to the middle across the wrap.
			// Continuing the example, an angle of 40 gives a difference of 30 and a curve input of
			// 0.6.
			if (angle > m_lowerSlingLimitAngle)
			{
                if (m_upperSlingLimitAngle > scieldMark)
                {
                    difference = (360 - angle) + scieldMark;
                }
                else if (angle > scieldMark)
                {
                    difference = angle - scieldMark;
                }
				else
				{
                    difference = scieldMark - angle;
                }
            }
			else
			{
                if (m_upperSlingLimitAngle > scieldMark)
                {
                    if (angle > scieldMark) 
					{
                        difference = angle - scieldMark;
                    }
                    else
					{
                        difference = scieldMark - angle;
                    }
                }
                else
				{
                    difference = angle + (360 - scieldMark);
                }
            }

            float linearScield = difference / angleRange_Half;
            angleForceOffset = m_powerDropOff.Evaluate(linearScield);

            force_reference *= angleForceOffset;
        }

		// The force can never exceed the curved ceiling, so the scale computed next is at most
		// m_maxScale times the curve value.
		if (force > force_reference)
		{
            force = force_reference;
        }

        // min and max scale control
        scale = (force / force_reference) * (m_maxScale * angleForceOffset);
        // For example, with a ceiling of 8, a force of 4, m_maxScale 1.5 and a curve value of 0.8,
        // the scale is 0.5 × 1.2 = 0.6. With m_minScale 0.7, the scale is raised to 0.7.
        if (scale < m_minScale)
		{
            scale = m_minScale;
        }
    }

    // Check which card layer should be chosen
    private int CardLayer(float angle, float force)
    {
        // The first rule whose inclusive force range holds the force wins. Its angle range is
        // checked as a plain range when maxAngle exceeds minAngle.
        for (int i = 0; i < m_cardLayerRules.Length; i++)
        {
            if (force < m_cardLayerRules[i].minForce || force > m_cardLayerRules[i].maxForce)
                continue;

            if (m_cardLayerRules[i].maxAngle > m_cardLayerRules[i].minAngle)
            {
                if (angle > m_cardLayerRules[i].maxAngle || angle < m_cardLayerRules[i].minAngle)
                    continue;
                return m_cardLayerRules[i].layer;
            }

            // When maxAngle is below minAngle, the rule wraps through 0. With a minimum of 300 and
            // a maximum of 40, angles 0 to 40 and 300 to 360 match, while 41 to 299, negatives and
            // values over 360 go on to later rules.
            if (angle < m_cardLayerRules[i].minAngle || angle > 360)
            {
                if (angle > m_cardLayerRules[i].maxAngle || angle < 0 || m_cardLayerRules[i].maxAngle >= m_cardLayerRules[i].minAngle)
                    continue;
                return m_cardLayerRules[i].layer;
            }

            return m_cardLayerRules[i].layer;
        }

        // This is a sentinel for no match, which both callers replace with sorting order 2.
        return -100;
    }

    // Check which card animation should be played
    private void SetCardAnimation(float angle, float force)
    {
        // Matches rules exactly as CardLayer does, so the rule that chose the sorting order while
        // aiming also picks the animations and the hat flag here. Both methods must be changed
        // together.
        for (int i = 0; i < m_cardLayerRules.Length; i++)
        {
            if (force < m_cardLayerRules[i].minForce || force > m_cardLayerRules[i].maxForce)
                continue;

            if (m_cardLayerRules[i].maxAngle > m_cardLayerRules[i].minAngle)
            {
                if (angle > m_cardLayerRules[i].maxAngle || angle < m_cardLayerRules[i].minAngle)
                    continue;
                m_insideHatShot = m_cardLayerRules[i].insideHatShot;
                m_cardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialAnimation : m_shotAnim, false);
                m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialShadowAnimation : m_shadowShotAnim, false);
                return;
            }

            if (angle < m_cardLayerRules[i].minAngle || angle > 360)
            {
                if (angle > m_cardLayerRules[i].maxAngle || angle < 0 || m_cardLayerRules[i].maxAngle >= m_cardLayerRules[i].minAngle)
                    continue;
                m_insideHatShot = m_cardLayerRules[i].insideHatShot;
                m_cardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialAnimation : m_shotAnim, false);
                m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialShadowAnimation : m_shadowShotAnim, false);
                return;
            }

            m_insideHatShot = m_cardLayerRules[i].insideHatShot;
            m_cardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialAnimation : m_shotAnim, false);
            m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_cardLayerRules[i].hasSpecialAnim ? m_cardLayerRules[i].specialShadowAnimation : m_shadowShotAnim, false);
            return;
        }

        // If no rule matches, the card uses the default shot animations and lands outside the hat
        // mask.
        m_insideHatShot = false;
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
        return;
    }

    #endregion

    #region Get Commands
    /// <summary>
    /// Both card skeletons must contain the angle and rotation-offset bones under these names,
    /// because the aiming code writes to both.
    /// </summary>
    private void GetBoneReferences()
    {
        m_angleBone = m_cardSkeleton.Skeleton.FindBone(m_angleDistanceBoneName);
        m_rotOffsetBone = m_cardSkeleton.Skeleton.FindBone(m_rotOffsetBoneName);
        m_xYBone = m_cardSkeleton.Skeleton.FindBone(m_xYPosBoneName);
        m_zBone = m_cardSkeleton.Skeleton.FindBone(m_zPosBoneName);
        m_cardBone = m_cardSkeleton.Skeleton.FindBone(m_cardBoneName);
        m_scewedBone = m_cardSkeleton.Skeleton.FindBone(m_scewedBoneName);

        m_angleShadowBone = m_shadowCardSkeleton.Skeleton.FindBone(m_angleDistanceBoneName);
        m_rotOffsetShadowBone = m_shadowCardSkeleton.Skeleton.FindBone(m_rotOffsetBoneName);
    }

    /// <summary>
    /// Shared by the quit button and the exit event. It stops the charge loop so End can play the
    /// stop animation on track 0.
    /// </summary>
    public void EndTechnique()
    {
        if (m_tossAnimationRoutine != null)
		{
            StopCoroutine(m_tossAnimationRoutine);
            m_tossAnimationRoutine = null;
        }

        if (m_controllerInputDevice)
            ButtonPromptUIManager.Hide();
        StartCoroutine(End());
    }

    #endregion

    #region Public/API

    /// <summary>
    /// From IGameEventListener Interface.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        // Raised by the exitTechnique event this component listens to while enabled.
        EndTechnique();
    }

    /// <summary>
    /// The toss count rises at once, but the streak rises only after the "card-landed" phase
    /// completes. Aiming and throwing stay blocked for that whole wait.
    /// </summary>
    IEnumerator IncrementCardsTossedThenWait()
	{
        ++m_cardsTossed.value;

        m_waitingForTechPhaseBarrier = true;
        yield return techPhaseController.CompletedPhase("card-landed");

        ++m_cardTossStreak.value;

        m_waitingForTechPhaseBarrier = false;
    }

    #endregion

    #region Private/Internal

    /// <summary>
    /// Waits for any start or release animation to finish before playing the stop animation. The
    /// stop animation plays only if a wind-up ever began.
    /// </summary>
    IEnumerator End()
    {
        if (m_animationPlaying)
        {
            while (m_animationPlaying)
            {
                yield return null;
            }
        }

        if (m_tossTriggered)
        {
            m_allowInput = false;

            var trackEntry = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
            yield return new WaitForSpineAnimationComplete(trackEntry);
        }

        // Disabling the component after the "end" phase lets the disable handler unsubscribe the
        // input and the exit listener.
        yield return techPhaseController.CompletedPhase("end");

        this.enabled = false;
    }

    /// <summary>
    /// One row of the layer table. The angles are in degrees from 0 to 360 and may wrap when
    /// maxAngle is below minAngle. The force bounds are inclusive, and layer is the card's sorting
    /// order.
    /// </summary>
    [System.Serializable]
    private struct CardLayerSet
	{
        [Range(0, 360)]
        public float maxAngle;
        [Range(0, 360)]
        public float minAngle;

        public float minForce;
        public float maxForce;
        public int layer;

        /// <summary>
        /// The special animations are used only when hasSpecialAnim is set. insideHatShot makes the
        /// spawned card visible only inside a sprite mask.
        /// </summary>
        public bool hasSpecialAnim;
        public bool insideHatShot;

        [SpineAnimation(dataField = "m_cardSkeleton")]
        public string specialAnimation;
        [SpineAnimation(dataField = "m_shadowCardSkeleton")]
        public string specialShadowAnimation;
    }
    #endregion
}
