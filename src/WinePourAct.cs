/*
 * Runs the wine pouring minigame. Run resets all state and starts AutoLeanIntro, which scrubs the
 * paused pour animation up to AUTO_LEAN_ANIM_PROPORTION before input counts. Input handlers only
 * record button flags and a target lean. Each frame, Update smooths that target, scrubs the
 * animation with it, turns the lean into a pour rate through a curve, fills the cup, and once
 * pouring has stopped and the bottle is lowered, grades the result as overflowed, underfull or
 * well poured. The grade and amounts are written into variables on m_settings, and the component
 * then disables itself. _OnEnable and _OnDisable register and remove the same input maps and
 * handlers as a pair.
 */
using System.Collections;
using TMPro;
using Fentafen.Audio;
using UnityEngine;
using Spine;
using Spine.Unity;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class WinePourAct : Technique
{
	#region Unity Callbacks
	void Start()
	{
		// The cup animation never plays on its own; Update sets its track time from the wine
		// amount.
		wineCup.AnimationState.TimeScale = 0f;
		m_wineCupTrack = wineCup.AnimationState.SetAnimation(0, m_settings.wineCupFillingAnim, false);
	}

	void Update()
	{
		// Nothing runs until Run has started the scene and AutoLeanIntro has set
		// m_startInteraction.
		if(!m_isScenePlaying || !m_startInteraction)
			return;
		
		if(m_dpadEastButtonPress || m_dpadWestButtonPress)
		{
			// Only the D-pad direction facing the lean side counts. For example, with
			// leanToTheLeft a west press calls OnLean(-1), which OnLean negates into a full target
			// of 1.
			if(leanToTheLeft && m_dpadWestButtonPress || !leanToTheLeft && m_dpadEastButtonPress)
			{
				m_hasPressed = true;
				m_dpadInteracted = true;
				OnLean(leanToTheLeft ? -1f : 1f);
			}
		}
		
		// m_dpadInteracted makes releasing the D-pad reset the target to 0 without zeroing stick
		// or drag input when the D-pad was never used.
		if(m_dpadInteracted && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
			OnLean(0f);

		// In DescribesAnimation mode the full-lean target is an animation fraction, so it is
		// mapped back to lean space. For example, a target of 0.6 gives (0.6 - 0.2) / 0.8 = 0.5.
		var autoLeanTarget = m_settings.leanAmountSetting == WinePourLeanAmountSetting.DescribesAnimation ? Mathf.InverseLerp(AUTO_LEAN_ANIM_PROPORTION, 1f, m_settings.m_fullLeanWithoutPouringTarget) : m_settings.m_fullLeanWithoutPouringTarget;
		var endTarget = !m_holdFullLeanWithoutPouringWhenFinished ? 0f : autoLeanTarget;
		
		// Before pouring stops, the smoothed lean follows the input, clamped to 0 to 1; afterwards
		// it ignores input and settles toward endTarget.
		m_smoothedLean = !m_hasStoppedPouring ? Mathf.Clamp01(Util.DampenTo(m_smoothedLean, m_targetLeanAmount, m_settings.inputSmoothingRate)) : Util.DampenTo(m_smoothedLean, endTarget, m_settings.inputSmoothingRate);
			
		var trackEntry = playerAnim.GetCurrent(0);
		// In DescribesAnimation mode a lean of 0 to 1 maps to 0.2 to 1 of the animation (for
		// example, 0.5 gives 0.6), so the bottle never drops back below the intro pose. The other
		// mode adds 0.2 and clamps (for example, 0.9 gives 1).
		var animationLean = m_settings.leanAmountSetting == WinePourLeanAmountSetting.DescribesAnimation ? Mathf.Lerp(AUTO_LEAN_ANIM_PROPORTION, 1f, m_smoothedLean) : Mathf.Clamp01(AUTO_LEAN_ANIM_PROPORTION + m_smoothedLean);
		// leanAmount feeds the pour curve and the finish checks below, so its scale differs
		// between the two modes.
		m_settings.leanAmount.value = m_settings.leanAmountSetting == WinePourLeanAmountSetting.DescribesAnimation ? animationLean : m_smoothedLean;
		trackEntry.TrackTime = animationLean * trackEntry.AnimationEnd;

		// Overflow is handled once. It ends pouring and switches the cup to a looping overflow
		// animation at normal speed, and m_hasOverflowed stops the fill-track scrubbing further
		// down.
		if(!m_hasOverflowed && m_settings.wineAmount > 1f)
		{
			m_hasOverflowed = true;
			m_settings.sfxSpill.Play();
			StoppedPouring();
			wineCup.AnimationState.TimeScale = 1f;
			wineCup.AnimationState.SetAnimation(0, m_settings.wineCupOverflowingAnim, true);
		}

		var pourRate = m_settings.winePourRateCurve.Evaluate(m_settings.leanAmount);

		// In pressed input mode nothing pours unless the pointer is held, except when
		// m_forceGoodPour is set.
		if(!m_forceGoodPour && m_usingPressedInputMode && !m_hasPressed)
			pourRate = 0f;
		
		// Sounds and the loop player change only on transitions between pouring and not pouring,
		// never every frame.
		if(m_isPouring && pourRate <= 0f)
		{
			pourRate = 0f;
			m_isPouring = false;
			m_settings.sfxEnd.Play();
			
			winePourLoopPlayer.enabled = false;
		}
		else if(!m_isPouring && pourRate > 0f)
		{
			m_isPouring = true;
			m_settings.sfxStart.Play();			
			
			winePourLoopPlayer.enabled = true;
		}
		
		// With four stream skins, a rate of 0 gives index -1 (the stream is hidden), a rate of 0.3
		// gives ceil(1.2) - 1 = 1, and a rate of 1 gives 3.
		var currentSkinIndex = Mathf.CeilToInt(pourRate * m_settings.wineStreamSkins.Length) - 1;
		var newStreamActive = currentSkinIndex != -1;
		wineStream.gameObject.SetActive(newStreamActive);

		if(newStreamActive)
		{
			// The stream follows the BottleMouth bone every frame, so it tracks the scrubbed pour
			// animation.
			wineStream.transform.position = player.Skeleton.FindBone("BottleMouth").GetWorldPosition(player.transform);
			wineStream.Skeleton.SetSkin(m_settings.wineStreamSkins[currentSkinIndex]);
		}

		// Scaling by deltaTime makes the fill depend on elapsed time rather than on frame rate.
		m_settings.wineAmount.value += pourRate * m_settings.baseWinePourSpeed * Time.deltaTime;
		
		if(!m_hasOverflowed)
			m_wineCupTrack.TrackTime = m_settings.wineAmount * m_wineCupTrack.AnimationEnd;

		wineCup.Skeleton.SetSkin(currentSkinIndex >= 2 ? m_settings.wineFillingUpSkin : m_settings.wineStopSkin);

		if(pourRate > 0f)
			m_hasPoured = true;

		// A forced good pour ends at the good-pour threshold, or when the rate falls to 0 after
		// enough wine is in. Otherwise, the first return to a zero rate after any pouring ends the
		// attempt.
		if(m_forceGoodPour)
		{
			if(m_settings.wineAmount > m_settings.m_goodPourStopThreshold || (m_hasPoured && m_settings.wineAmount > m_settings.lowWineThreshold && pourRate == 0f))
				StoppedPouring();
		}
		else
		{
			if(m_hasPoured && pourRate == 0f)
				StoppedPouring();
		}

		var checkMargin = 0.001f;
		// Without the hold option, the attempt finishes once the lean falls below
		// stoppedLeaningThreshold; with it, once the lean is no more than 0.001 above the
		// full-lean target.
		var isLeaningEnough = !m_holdFullLeanWithoutPouringWhenFinished ? m_settings.leanAmount < m_settings.stoppedLeaningThreshold : m_settings.leanAmount.value - m_settings.m_fullLeanWithoutPouringTarget < checkMargin;
		
		if(m_hasStoppedPouring && isLeaningEnough)
		{
			if(m_hasOverflowed)
			{
				// The failure flag is only written when it is not already set, and the feedback
				// objects are optional.
				if(failedTechniqueVar != null && !failedTechniqueVar.value)
					failedTechniqueVar.value = true;

				m_settings.overflowVar.value++;
				
				var overPour = tooMuchFeedback.Ref();
				if(overPour != null)
					overPour.SetActive(true);
				
				m_settings.state.value = WinePourState.OverFlowed;
				
				if(m_settings.isOverflowMistake)
					suspicionSystem.Mistake(m_settings.suspicionPerMistake);
			}
			else if(m_settings.wineAmount < m_settings.lowWineThreshold)
			{
				if(failedTechniqueVar != null && !failedTechniqueVar.value)
					failedTechniqueVar.value = true;
				
				var underPour = tooLittleFeedback.Ref();
				if(underPour != null)
					underPour.SetActive(true);
				
				m_settings.state.value = WinePourState.UnderFull;
				
				if(m_settings.isUnderFullMistake)
					suspicionSystem.Mistake(m_settings.suspicionPerMistake);
			}
			else
			{
				var goodPour = goodPourFeedback.Ref();
				if(goodPour != null)
					goodPour.SetActive(true);
				
				m_settings.state.value = WinePourState.WellPoured;
			}
			
			// Turning the component off stops further Update calls until Run enables it again.
			enabled = false;
			m_isScenePlaying = false;
		}
	}

	void Awake()
	{
		// Awake runs before the first OnEnable, so the action asset is cached before _OnEnable
		// subscribes to it.
		m_inputActions = InputManager.Instance.GameplayInputActions;
	}

	void OnLeanPerformed(InputAction.CallbackContext ctx)
	{
		OnLean(ctx.ReadValue<float>());
	}

	void OnLeanCanceled(InputAction.CallbackContext ctx)
	{
		OnLean(0f);
	}

	/// <summary>
	/// The first position of a drag is stored as its origin, and later events send the offset from
	/// it. The cancel handler, used only in pressed mode, clears the origin so the next press
	/// starts a new one.
	/// </summary>
	void OnLeanDeltaPerformed(InputAction.CallbackContext ctx)
	{
		var leanDelta = ctx.ReadValue<Vector2>();
		m_hasPressed = true;

		if(!m_initPress)
		{
			m_initPress = true;
			m_initialXPressPos = leanDelta.x;
		}

		var xDelta = leanDelta.x - m_initialXPressPos;
		
		OnLeanDelta(xDelta);
	}

	void OnLeanDeltaCanceled(InputAction.CallbackContext ctx)
	{
		m_hasPressed = false;
		m_initPress = false;
	}

	/// <summary>
	/// The D-pad handlers only set flags, which Update reads each frame.
	/// </summary>
	void OnDpadWestBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadWestButtonPress = true;
	}

	void OnDpadEastBindingStarted(InputAction.CallbackContext ctx)
	{
		m_dpadEastButtonPress = true;
	}

	void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadWestButtonPress = false;
	}

	void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx)
	{
		m_dpadEastButtonPress = false;
	}
	#endregion

	#region Technique Override
	public override string TechniqueName => "WinePour";

	protected override void _OnEnable()
	{
		// Technically, the first check would be enough, but this is clearer for debugging and in general
		m_usingPressedInputMode = InputManager.Instance.ActiveScheme != InputManager.Scheme.Gamepad && m_settings.usePressedInputMode;
		
		InputManager.Instance.RegisterActionMap(m_inputActions.WinePouring.Get());
		InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
		
		m_inputActions.WinePouring.Lean.performed += OnLeanPerformed;
		m_inputActions.WinePouring.Lean.canceled += OnLeanCanceled;

		// _OnDisable repeats this test to remove the matching handlers, so m_usingPressedInputMode
		// must not change while the component is enabled.
		if(m_usingPressedInputMode)
		{
			m_inputActions.WinePouring.LeanDeltaPress.performed += OnLeanDeltaPerformed;
			m_inputActions.WinePouring.LeanDeltaPress.canceled += OnLeanDeltaCanceled;
		}
		else
		{
			m_inputActions.WinePouring.LeanDelta.performed += OnLeanDeltaPerformed;
		}

		m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
		m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
		m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
		m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
	}

	protected override void _OnDisable()
	{
		InputManager.Instance.UnregisterActionMap(m_inputActions.WinePouring.Get());
		InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
		
		m_inputActions.WinePouring.Lean.performed -= OnLeanPerformed;
		m_inputActions.WinePouring.Lean.canceled -= OnLeanCanceled;

		if(m_usingPressedInputMode)
		{
			m_inputActions.WinePouring.LeanDeltaPress.performed -= OnLeanDeltaPerformed;
			m_inputActions.WinePouring.LeanDeltaPress.canceled -= OnLeanDeltaCanceled;
		}
		else
		{
			m_inputActions.WinePouring.LeanDelta.performed -= OnLeanDeltaPerformed;
		}
		
		m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
		m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
		m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
		m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
	}

	/// <summary>
	/// Resets every flag and lean value before the intro coroutine starts, so a repeated run starts
	/// clean.
	/// </summary>
	public void Run()
	{
		enabled = true;
		
		m_hasPoured = false;
		m_hasStoppedPouring = false;
		m_hasOverflowed = false;
		m_initPress = false;
		m_isScenePlaying = true;
		
		m_startInteraction = false;
		
		m_dpadInteracted = false;

		if(m_settings.passiveSuspicion)
			suspicionSystem.StartTiming();
		
		m_settings.leanAmount.value = 0f;
		m_smoothedLean = 0f;
		m_targetLeanAmount = 0f;

		m_initialXPressPos = 0f;
		
		player.Initialize(false);
		wineCup.Initialize(false);
		wineStream.Initialize(false);

		// After an UnderFull result, the wine amount and cup track are kept from the previous
		// attempt; in every other case the cup restarts empty.
		if((WinePourState)m_settings.state != WinePourState.UnderFull)
		{
			wineCup.AnimationState.TimeScale = 0f;
			m_wineCupTrack = wineCup.AnimationState.SetAnimation(0, m_settings.wineCupFillingAnim, false);

			m_settings.wineAmount.value = 0f;
		}

		m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", player.Skeleton);
		m_opponentSkin = SpineSkinSelector.Instance.GetCharacterSkin("Accomplice", opponent.Skeleton);

		if(!manualPlayerSkinSetup)
		{
			player.Skeleton.SetSkin(m_playerSkin);
			player.Skeleton.SetSlotsToSetupPose();
			player.Skeleton.UpdateCache();
			playerAnim.Apply(player.Skeleton);
		}

		// With a time scale of 0, the pour animation is moved only by setting its track time,
		// first in the intro and then in Update.
		playerAnim.ClearTrack(0);
		playerAnim.TimeScale = 0; // Turn off automatic animation
		playerAnim.SetAnimation(0, pourAnim, false);

		if(!manualOpponentSkinSetup)
		{
			opponent.Skeleton.SetSkin(m_opponentSkin);
			opponent.Skeleton.SetSlotsToSetupPose();
			opponent.Skeleton.UpdateCache();
			opponent.AnimationState.Apply(opponent.Skeleton);
		}
		
		// Updating with 0 applies the new skins and poses right away, before the first frame is
		// drawn.
		player.Update(0f);
		wineCup.Update(0f);
		wineStream.Update(0f);

		StartCoroutine(AutoLeanIntro());
	}
	#endregion

	#region Minigame Logic

	/// <summary>
	/// The fraction of the pour animation that the intro plays; it is also the offset used when
	/// mapping lean onto the animation.
	/// </summary>
	public const float AUTO_LEAN_ANIM_PROPORTION = 0.2f;
	
	[FormerlySerializedAs("m_winePourSettings"), SerializeField] WinePourSettings m_settings;
	
	[Header("Spine")]
	[SerializeField] SkeletonAnimation player;
	[SerializeField] SkeletonAnimation opponent;
	[SerializeField] SkeletonAnimation wineStream;
	[SerializeField] SkeletonAnimation wineCup;
	
	[Header("Settings")]
	[SerializeField] float controllerLeanDeadzone;
	[SerializeField] bool leanToTheLeft;
	[SerializeField] bool manualOpponentSkinSetup;
	[SerializeField] bool manualPlayerSkinSetup;
	[SerializeField] bool m_forceGoodPour;
	[SerializeField] bool m_holdFullLeanWithoutPouringWhenFinished;
	[SpineAnimation(dataField = nameof(player))] public string pourAnim;

	[SerializeField] PlaySfxWhileEnabled winePourLoopPlayer;
	
	[Header("Feedback")]
	[SerializeField] GameObject tooLittleFeedback;
	[SerializeField] GameObject tooMuchFeedback;
	[SerializeField] GameObject goodPourFeedback;
	
	GameplayInputActions m_inputActions;

	bool m_usingPressedInputMode;

	// Controller Inputs
	float m_targetLeanAmount;
	
	// Mouse/Touch Inputs
	float m_initialXPressPos;

	bool m_isScenePlaying, m_startInteraction;
	bool m_isPouring, m_hasPoured, m_hasStoppedPouring, m_hasOverflowed;
	
	// Whether the user has the mouse/screen pressed. If false, pour is disabled.
	bool m_hasPressed, m_initPress;

	TrackEntry m_wineCupTrack;

	Skin m_playerSkin, m_opponentSkin;

	float m_smoothedLean;

	bool m_dpadWestButtonPress;
	bool m_dpadEastButtonPress;
	
	bool m_dpadInteracted;

	Spine.AnimationState playerAnim => player.AnimationState;

	void StoppedPouring()
	{
		m_hasStoppedPouring = true;
		suspicionSystem.StopTiming();
	}

	/// <summary>
	/// t grows at half of real time, so reaching 0.2 takes about 0.4 seconds. Any nonzero target
	/// lean during the intro jumps the track to its end and starts interaction early, and Update
	/// takes over the track time from the next frame.
	/// </summary>
	IEnumerator AutoLeanIntro()
	{
		var t = 0f;
		
		while(t < AUTO_LEAN_ANIM_PROPORTION)
		{
			t += Time.deltaTime * 0.5f; 
			
			var trackEntry = playerAnim.GetCurrent(0);
			trackEntry.TrackTime = t * trackEntry.AnimationEnd;
			
			if(Mathf.Abs(m_targetLeanAmount) > 0f)
			{
				trackEntry.TrackTime = trackEntry.AnimationEnd;
				break;
			}

			yield return null;
		}

		m_startInteraction = true;
	}
	#endregion

	#region Naninovel Additions
	/// <summary>
	/// Before interaction starts, the target is updated even when the scene is not playing, so
	/// AutoLeanIntro can see input. For example, a 100-unit drag with a leanSensitivity of 200
	/// gives 0.5, with the sign flipped when leaning left.
	/// </summary>
	void OnLeanDelta(float leanDelta)
	{
		if(!m_startInteraction)
			m_targetLeanAmount = Mathf.Clamp01((leanToTheLeft ? -leanDelta : leanDelta) / m_settings.leanSensitivity);
		
		if(!m_isScenePlaying || m_hasStoppedPouring)
			return;

		m_targetLeanAmount = Mathf.Clamp01((leanToTheLeft ? -leanDelta : leanDelta) / m_settings.leanSensitivity);
	}

	void OnLean(float lean)
	{
		// On a gamepad, stick values past the deadzone are rescaled to 0 to 1. For example, with a
		// deadzone of 0.2, a value of 0.6 becomes (0.6 - 0.2) / 0.8 = 0.5.
		var leanTemp = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad ? Mathf.Sign(lean) * Mathf.InverseLerp(controllerLeanDeadzone, 1f, Mathf.Abs(lean)) : lean;

		if(InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad && Mathf.Abs(lean) < controllerLeanDeadzone)
			leanTemp = 0f;
		
		if(!m_startInteraction)
			m_targetLeanAmount = Mathf.Clamp01(leanToTheLeft ? -leanTemp : leanTemp);
		
		if(!m_isScenePlaying || m_hasStoppedPouring)
			return;
		
		m_targetLeanAmount = Mathf.Clamp01(leanToTheLeft ? -leanTemp : leanTemp);
	}
	#endregion
}
