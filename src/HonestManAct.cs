/*
 * Runs one card-toss minigame: Run resets the scene and starts TossRoutine, which moves the
 * opponent through standing up and sitting down, beside either StartInteraction for a player or
 * AutoPlayRoutine. Gamepad stick or pointer drag input sets m_cardForce and m_tossPower, while
 * ProgressBar swings the slider around that force. On release, TossBegin fires TossCard using the
 * swung slider value. The force selects a CardSettings band that decides layer, angle, animation
 * and whether the toss counts as landing on the chair. TossCompleteNeatRoutine then sets
 * m_tossComplete, which lets the opponent sit, after which EndTechnique publishes the result.
 */
using System.Collections;
using DG.Tweening;
using Interactions;
using Fentafen.Audio;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Several coroutines run at once and communicate only through the bool fields below, so each
/// flag's set and clear points matter. m_allowInput gates input, m_animationPlaying blocks a toss
/// while a player animation runs, and m_tossComplete releases the opponent's sit-down.
/// </summary>
public class HonestManAct : Technique
{
  public override string TechniqueName => "HonestMan";

  [SerializeField]
  private bool m_hidePerfectZone = true;

  [SerializeField]
  private TechniquePhaseController techPhaseController;

  [SerializeField]
  private StringVar tutorialPromptController;

  [SerializeField]
  private BoolVar successAchievement;

  [SerializeField]
  private BoolVar dialogueDisplay;

  [InspectorButton("DebugRun")]
  #region Skeletons

  [Header("Skeletons")]
  [SerializeField]
  private SkeletonAnimation m_playerSkeleton;

  [SerializeField]
  private SkeletonAnimation m_cardSkeleton;
  [SerializeField]
  private SkeletonAnimation m_shadowCardSkeleton;

  [SerializeField]
  private SkeletonAnimation m_opponentSkeleton;

  #endregion
  #region Animations

  [Header("Animations")]
  [SerializeField]
  [SpineAnimation(dataField = "m_playerSkeleton")]
  private string m_playerStartAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_playerSkeleton")]
  private string m_playerStopAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_playerSkeleton")]
  private string m_playerChargeAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_playerSkeleton")]
  private string m_playerReleaseAnim;
  [Space]
  [SerializeField]
  [SpineAnimation(dataField = "m_cardSkeleton")]
  private string m_shotAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_shadowCardSkeleton")]
  private string m_shadowShotAnim;
  [Space]
  [SerializeField]
  [SpineAnimation(dataField = "m_opponentSkeleton")]
  private string m_opponentStandUpAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_opponentSkeleton")]
  private string m_opponentSitDownAnim;
  [SerializeField]
  [SpineAnimation(dataField = "m_opponentSkeleton")]
  private string m_opponentSitIdleAnim;

  #endregion
  #region Settings/References

  [Header("Settings/References")]
  [SerializeField]
  private bool m_tutorialPlay;
  [SerializeField]
  private bool m_autoPlay;
  [SerializeField]
  private GameObject m_tossCardPrefab;
  [SerializeField]
  private Transform m_cardsParent;
  [SerializeField]
  private bool m_playTest;
  [SerializeField]
  private BoolVar m_plantSuccessful;

  [SerializeField]
  [Range(0f, 1f)]
  private float m_safeLandingWhileSitting;

  #endregion
  #region UserInterface

  [Space]
  [SerializeField]
  private Slider m_progressSlider;

  #endregion
  #region Rules/Condition

  [Space]
  [SerializeField]
  private BoolVar m_preventButtonDisplayVar;
  #endregion
  #region AutoPlay Settings

  [Header("Auto Play Settings")]
  [SerializeField]
  [Range(0f, 100f)]
  private float m_perfectTossForce;
  /// <summary>
  /// Passed each frame to Util.DampenTo in AutoPlayRoutine as the force moves from m_minTossForce
  /// toward m_perfectTossForce.
  /// </summary>
  [SerializeField]
  [Range(0f, 2f)]
  private float m_autoPlayForceDampenRate;

  #endregion
  #region Interactions

  [Header("Interactions")]
  [SerializeField]
  private InteractionController m_interaction;

  #endregion
  #region Sling Shot Settings

  [Header("Sling Shot Settings")]
  [SerializeField]
  private float m_maxTossForce;
  [SerializeField]
  private float m_minTossForce;

  [Space]
  [SerializeField]
  private float m_minScale;
  [SerializeField]
  private float m_maxScale;

  [Space]
  [SerializeField]
  private AnimationCurve m_slingRandomness;

  [Space]
  [SerializeField]
  [Range(-180, 180)]
  private int m_fixedCardAngle;
  [SerializeField]
  [Range(-180, 180)]
  private int m_failedShotRandomAngleRange;

  /// <summary>
  /// Seconds between slider swing direction flips, and also the duration of each DOValue tween.
  /// </summary>
  [SerializeField]
  private float m_slingSpeed;

  #endregion
  #region Card Layer Settings

  [Header("Card Layer Settings")]
  [SerializeField]
  private CardSettings[] m_cardSettingRules;

  [Space]
  [SerializeField]
  private float m_XfloorCardDeformation;

  [SerializeField]
  private float m_YfloorCardDeformation;

  #endregion
  #region Sound Effects

  [Header("Sound Effects")]
  [SerializeField]
  private SoundEffect m_tossSfx;

  [SerializeField]
  private SoundEffect m_landSfx;

  #endregion
  #region Feedback

  [Header("Feedback")]
  [SerializeField]
  private GameObject m_correctFeedback;
  [SerializeField]
  private GameObject m_incorrectFeedback;
  /// <summary>
  /// Seconds the correct or incorrect feedback stays visible in EndTechniqueRoutine, outside auto
  /// play.
  /// </summary>
  [SerializeField]
  private float m_feedbackDisplayTime;

  #endregion
  #region Debug Settings

  [Header("DEBUG SETTINGS")]

  [FormerlySerializedAs("m_displayDebugUI")]
  [SerializeField]
  private bool m_debugMode;

  /// <summary>
  /// Extra seconds TossRoutine waits after the stand-up phase when m_debugMode is set.
  /// </summary>
  [SerializeField]
  private float m_debugStandTime;

  [Space]
  [SerializeField]
  private GameObject m_debugSlingshotUI;

  [SerializeField]
  private TextMeshProUGUI m_slingAngleText;

  [SerializeField]
  private TextMeshProUGUI m_forceText;

  [SerializeField]
  private TextMeshProUGUI m_layerText;

  #endregion
  #region Perfect Zone
  [Space]
  [SerializeField]
  private RectTransform m_perfectUIGameObject;
  [SerializeField]
  private RectTransform m_uiPerfectHolder;
  [SerializeField]
  private RectTransform m_temporaryHolder;
  [SerializeField]
  private RectTransform m_perfectZoner;
  [SerializeField]
  private RectTransform m_perfectZonerUI;
  #endregion

  [SerializeField]
  private bool m_mainScene;

  /// <summary>
  /// Set when a press, or auto play, starts the toss; TossBegin requires it.
  /// </summary>
  private bool m_tossTriggered;
  /// <summary>
  /// Set when the card animation finishes. TossRoutine polls it to start the opponent's sit-down,
  /// and TossBegin refuses to run once both this and m_tossTriggered are set.
  /// </summary>
  private bool m_tossComplete;
  /// <summary>
  /// Becomes true once the opponent has finished standing up; TossCompleteNeatRoutine turns any
  /// landing before that into a miss.
  /// </summary>
  private bool m_safeToLand;
  /// <summary>
  /// True while the lean-in, release or stop player animation runs; TossBegin refuses to fire and
  /// the end routines wait while it is set.
  /// </summary>
  private bool m_animationPlaying;
  /// <summary>
  /// Copied from the matched band's onChair by SetCardAnimation, masked by m_safeToLand on landing,
  /// and reported by EndTechnique.
  /// </summary>
  private bool m_successfulToss;

  private bool m_hasOpponentSatAgain;

  /// <summary>
  /// True from the end of the lean-in animation until the stop animation ends; EndTechniqueRoutine
  /// plays the stop animation if it is still set.
  /// </summary>
  private bool m_playerIsLeaningToToss;

  /// <summary>
  /// Pointer position at drag start, from which force is measured. Zero also means no start was
  /// recorded, so pointer presses at exactly zero are ignored.
  /// </summary>
  private Vector2 m_touchStartPos;

  /// <summary>
  /// Force times a direction that points away from the drag or stick, like a slingshot. Its
  /// magnitude drives the charge pose and must reach m_minTossForce for TossBegin to fire.
  /// </summary>
  private Vector2 m_tossPower;

  private IEnumerator m_tossAnimationRoutine;
  private IEnumerator m_progressSliderRoutine;

  /// <summary>
  /// Card bones fetched by name in GetBoneReferences, which Run calls after reinitialising both
  /// skeletons. The shadow receives the same angle, scale and spin as the card.
  /// </summary>
  private Bone m_angleBone;
  private Bone m_rotOffsetBone;
  private Bone m_cardBone;
  private Bone m_scewedBone;

  private Bone m_angleShadowBone;
  private Bone m_rotOffsetShadowBone;
  private Bone m_cardShadowBone;

  /// <summary>
  /// Resting card instantiated after the last toss; Run destroys it before a new round.
  /// </summary>
  private GameObject m_thrownCard;

  /// <summary>
  /// Currently chosen force on the 0 to 100 scale, set by input or AutoPlayRoutine and zeroed by
  /// TossCard; ProgressBar swings the slider around it.
  /// </summary>
  private float m_cardForce;

  private int m_renderLayer;

  /// <summary>
  /// These names must match bones in the card and shadow skeleton data, because GetBoneReferences
  /// looks bones up by them.
  /// </summary>
  private readonly string m_angleDistanceBoneName = "Angle and Distance control";
  private readonly string m_rotOffsetBoneName = "Rotation offset control";
  private readonly string m_xYPosBoneName = "X Y";
  private readonly string m_zPosBoneName = "Z";
  private readonly string m_cardBoneName = "Rotation";
  private readonly string m_scewedBoneName = "Card Tilt";
#nullable enable
  /// <summary>
  /// Set by StartToss; until then, every input handler does nothing.
  /// </summary>
  private bool m_initialInputPress;
  /// <summary>
  /// Tells ProgressBar to start a new slider tween. New input and each swing flip set it, and it is
  /// cleared when the tween starts.
  /// </summary>
  private bool m_valueChanged;
  /// <summary>
  /// Set by SetCardAnimation for miss bands without a manual angle; TossCard consumes and clears
  /// it.
  /// </summary>
  private bool m_failedShotAddRandomAngle;

  private bool m_manualAngleOverride;
  private float m_manualAngle;

#nullable disable

  /// <summary>
  /// Captured once in _OnEnable. _OnDisable reads the same value to remove the same handlers, and
  /// SlingVariableSettings computes force differently for each device.
  /// </summary>
  private bool m_controllerInputDevice;

  private GameplayInputActions m_inputActions;

  private bool m_allowInput;

  private bool m_hasBegunDrag;

  /// <summary>
  /// Blocks drag starts from Run until TossRoutine sees the start phase complete.
  /// </summary>
  private bool m_ignoreInitalPresses;

  /// <summary>
  /// Pixel width taken as the full slider travel when Run sizes the perfect zone.
  /// </summary>
  private float m_maxSliderWidth = 645.43f;

  private Vector2 m_inputPosition;
#nullable enable
  private Cards? m_cards;
#nullable disable

  public bool TutorialPlay
  {
    get => m_tutorialPlay;
    set => m_tutorialPlay = value;
  }

  /// <summary>
  /// When set, input handlers return early, AutoPlayRoutine supplies the force, and feedback,
  /// failure and achievement vars are left unchanged.
  /// </summary>
  public bool AutoPlay
  {
    get => m_autoPlay;
    set => m_autoPlay = value;
  }

  private Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

  private Spine.AnimationState m_opponentAnimState => m_opponentSkeleton.AnimationState;

  /// <summary>
  /// Subscribes only the handlers for the scheme active at enable time: stick and confirm button on
  /// gamepad, pointer move and press otherwise. Switching scheme while enabled keeps the old
  /// handlers until the next disable and enable.
  /// </summary>
  protected override void _OnEnable()
  {
    base._OnEnable();

    m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

    InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());

    if (m_controllerInputDevice)
    {
      m_inputActions.Pointer.ControllerLeftJoystick.performed += OnControllerLeftJoystickPerformed;
      m_inputActions.Pointer.ValidateBinding.performed += OnValidateBindingPerformed;
    }

    else if (!m_controllerInputDevice)
    {
      m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
      m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
      m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
    }
    preventRightButtonDisplayVar.value = true;
    m_preventButtonDisplayVar.value = false;
  }

  protected override void _OnDisable()
  {
    base._OnDisable();

    InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());

    if (m_controllerInputDevice)
    {
      m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnControllerLeftJoystickPerformed;
      m_inputActions.Pointer.ValidateBinding.performed -= OnValidateBindingPerformed;

      return;
    }

    if (!m_controllerInputDevice)
    {
      m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
      m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
      m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
    }
  }

  /// <summary>
  /// Caches the action set that _OnEnable and _OnDisable dereference to attach and detach handlers.
  /// </summary>
  private void Awake()
  {
    m_inputActions = InputManager.Instance.GameplayInputActions;
  }

  /// <summary>
  /// The stick vector itself is the aim, so each change re-aims the toss and its length sets the
  /// force.
  /// </summary>
  private void OnControllerLeftJoystickPerformed(InputAction.CallbackContext ctx)
  {
    if (m_initialInputPress)
    {
      m_inputPosition = ctx.ReadValue<Vector2>();
      Toss(m_inputPosition);
    }
  }

  /// <summary>
  /// Confirm picks a random 0 to 359 degree spin shared by card and shadow, then tries to toss;
  /// TossBegin decides whether it actually fires.
  /// </summary>
  private void OnValidateBindingPerformed(InputAction.CallbackContext ctx)
  {
    if (AutoPlay)
      return;
    if (ctx.ReadValueAsButton() && m_initialInputPress)
    {
      var randAngle = UnityEngine.Random.Range(0f, 359f);
      m_rotOffsetBone.Rotation = randAngle;
      m_rotOffsetShadowBone.Rotation = randAngle;
      TossBegin();
    }
  }

  private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
  {
    if (m_initialInputPress)
    {
      OnDrag(ctx.ReadValue<Vector2>());
    }
  }

  /// <summary>
  /// The press action is read only as a button, so the position comes from the pointer-move action
  /// instead.
  /// </summary>
  private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
  {
    if (ctx.ReadValueAsButton() && m_initialInputPress)
    {
      var pointerPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();

      OnBeginDrag(pointerPosition);
    }
  }

  private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
  {
    if (m_initialInputPress)
    {
      OnEndDrag();
    }
  }

  /// <summary>
  /// Starts a round with a new shuffled Cards deck.
  /// </summary>
  private void DebugRun()
  {
    Cards cards = new Cards(); ;
    cards.FreshDeck(shuffle: true);
    Run(cards);
  }

  /// <summary>
  /// Resets all per-round state so Run can be called again on the same object. It stops all
  /// coroutines first so no earlier routine keeps writing the flags.
  /// </summary>
  public void Run(Cards cards)
  {
    enabled = true;

    m_cards = cards;

    StopAllCoroutines();

    tutorialPromptController.value = "";

    // Kills any running slider tween first; otherwise DOValue would overwrite the reset value.
    m_progressSlider.DOKill();
    m_progressSlider.value = 0f;
    m_progressSliderRoutine = null;

    m_debugSlingshotUI.SetActive(m_debugMode);

    preventRightButtonDisplayVar.value = true;


    m_allowInput = false;
    m_hasBegunDrag = false;
    m_tossTriggered = false;
    m_tossComplete = false;
    m_successfulToss = false;
    m_playerIsLeaningToToss = false;
    m_hasOpponentSatAgain = false;
    m_ignoreInitalPresses = true;
    m_renderLayer = 2;
    m_safeToLand = false;

    m_manualAngleOverride = false;

    m_opponentSkeleton.gameObject.GetComponent<MeshRenderer>().sortingOrder = 3;

    m_touchStartPos = Vector2.zero;
    m_tossPower = Vector2.zero;
    m_animationPlaying = false;
    m_progressSlider.gameObject.SetActive(false);
    m_correctFeedback.SetActive(false);
    m_incorrectFeedback.SetActive(false);
    m_cardForce = 0.0f;
    m_interaction.FlushState();
    m_interaction.Deactivate();

    // Slider values are force/100, so min 20 and max 100 give a slider from 0.2 to 1.
    m_progressSlider.minValue = m_minTossForce / 100;
    m_progressSlider.maxValue = m_maxTossForce / 100;
    m_progressSlider.value = 0.7f;

    // SetParent keeps world position, so zeroing the anchor under the temporary holder and then
    // reparenting places the marker at that spot inside m_uiPerfectHolder.
    m_perfectUIGameObject.SetParent(m_temporaryHolder);
    m_perfectUIGameObject.anchoredPosition = Vector2.zero;
    m_perfectUIGameObject.SetParent(m_uiPerfectHolder);

    // Zone width covers two force units in pixels. Example: min 20 and max 100 give 645.43/80 ≈
    // 8.07 px per unit, so about 16.1 px.
    var range = m_maxTossForce - m_minTossForce;
    var distPerForce = m_maxSliderWidth / range;
    m_perfectZoner.sizeDelta = new Vector2(distPerForce * 2f, m_perfectZoner.sizeDelta.y);
    m_perfectZonerUI.offsetMin = new Vector2(0, m_perfectZonerUI.offsetMin.y);
    m_perfectZonerUI.offsetMax = new Vector2(0, m_perfectZonerUI.offsetMax.y);
    m_perfectZoner.gameObject.SetActive(!m_hidePerfectZone);

    m_progressSlider.value = 0;

    m_opponentAnimState.SetAnimation(0, m_opponentSitIdleAnim, true);

    // Shows the player's rest pose by jumping the stop animation to its last frame and freezing it
    // there.
    var playerStartHandle = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
    playerStartHandle.TrackTime = playerStartHandle.AnimationEnd;
    playerStartHandle.TimeScale = 0f;

    // Both card skeletons are frozen on the first frame of their shot animation until TossCard
    // sets their time scale back to 1.
    m_cardSkeleton.Initialize(true);
    m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
    m_cardSkeleton.AnimationState.TimeScale = 0.0f;

    m_shadowCardSkeleton.Initialize(true);
    m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
    m_shadowCardSkeleton.AnimationState.TimeScale = 0.0f;

    GetBoneReferences();

    m_cardSkeleton.gameObject.SetActive(false);
    m_shadowCardSkeleton.gameObject.SetActive(false);

    if (m_thrownCard != null)
    {
      Destroy(m_thrownCard);
      m_thrownCard = null;
    }

    // Without play testing, the round is skipped and reported as a success.
    if (!m_playTest)
    {
      m_plantSuccessful.value = true;
      this.enabled = false;
      return;
    }

    // TossRoutine runs beside the input routine and alone decides when the round ends.
    StartCoroutine(TossRoutine());

    if (AutoPlay)
    {
      StartCoroutine(AutoPlayRoutine());
    }
    else
    {
      StartCoroutine(StartInteraction());
    }
  }

  /// <summary>
  /// Eases force from m_minTossForce toward m_perfectTossForce each frame, updating scale, layer
  /// and a rightward toss power as a drag would. Once within 0.01 and the player animation is idle,
  /// it tosses.
  /// </summary>
  private IEnumerator AutoPlayRoutine()
  {
    // Wait for intro end
    StartCoroutine(StartToss());

    // StartToss sets m_allowInput when the lean-in animation ends.
    while (!m_allowInput)
    {
      yield return null;
    }

    m_tossTriggered = true;
    m_cardForce = m_minTossForce;

    while (Mathf.Abs(m_cardForce - m_perfectTossForce) > 0.01f)
    {
      m_cardForce = Util.DampenTo(m_cardForce, m_perfectTossForce, m_autoPlayForceDampenRate);
      m_cardForce = Mathf.Clamp(m_cardForce, m_minTossForce, m_maxTossForce);

      // Unlike in TossCard, scale here is also capped at m_maxScale.
      var s = Mathf.Clamp(m_maxScale * m_cardForce / 100, m_minScale, m_maxScale);
      m_angleBone.ScaleX = s;
      m_angleShadowBone.ScaleX = s;

      var l = CardLayer(m_cardForce);
      // -100 means no band matched, in which case sorting order 2 is used.
      m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = l == -100 ? 2 : l;

      m_tossPower = m_cardForce * Vector2.right;

      yield return null;
    }

    while (m_animationPlaying)
    {
      yield return null;
    }

    TossBegin();
  }

  /// <summary>
  /// Offers the press interaction after 1.5 s, deactivating it while dialogue is shown. A press
  /// starts the lean-in and the slider swing, and then the routine ends.
  /// </summary>
  private IEnumerator StartInteraction()
  {
    var waitTime = 1.5f;
    var t = 0f;

    while (true)
    {
      t += Time.deltaTime;

      if (dialogueDisplay.value)
      {
        if (m_interaction.IsActive)
        {
          m_interaction.FlushState();
          m_interaction.Deactivate();
        }

        yield return null;
        continue;
      }

      if (m_hasOpponentSatAgain)
      {
        m_interaction.Deactivate();
        break;
      }

      if (m_interaction.HasPressed)
      {
        tutorialPromptController.value = "interact";
        m_progressSlider.gameObject.SetActive(true);
        m_tossTriggered = true;
        StartCoroutine(StartToss());
        m_progressSliderRoutine = ProgressBar();
        StartCoroutine(m_progressSliderRoutine);
        break;
      }

      if (!m_interaction.IsActive && t >= waitTime)
      {
        m_interaction.Activate(InteractionFlags.Pressed);
      }

      yield return null;
    }
  }

  /// <summary>
  /// Every m_slingSpeed seconds the side flips and the slider tweens to force plus or minus force
  /// times the curve value. Example: force 60 with a curve value of 0.2 gives range 12, so the
  /// target alternates between 0.72 and 0.48 within the slider limits. The swung value, not the
  /// dragged force, is what TossCard uses.
  /// </summary>
  private IEnumerator ProgressBar()
  {
    var progress = 0f;
    var t = 0f;

    var left = true;

    while (true)
    {
      if (!m_allowInput)
      {
        yield return null;
        continue;
      }

      t += Time.deltaTime;

      if (t >= m_slingSpeed)
      {
        t = 0;
        m_valueChanged = true;
        left = !left;
      }

      if (m_cardForce > 0 && m_valueChanged)
      {
        var newP = m_cardForce / 100;

        var perc = m_slingRandomness.Evaluate(newP);

        var range = m_cardForce * perc;

        progress = m_cardForce + (left ? range : -range);

        progress = Mathf.Clamp(progress / 100, m_progressSlider.minValue, m_progressSlider.maxValue);
      }
      else if (m_cardForce == 0)
      {
        t = 0f;

        progress = m_progressSlider.minValue;
      }

      if (m_valueChanged)
      {
        m_valueChanged = false;
        m_progressSlider.DOValue(progress, m_slingSpeed);
      }

      if (m_debugMode)
      {
        var l = CardLayer(m_progressSlider.value * 100);
        m_forceText.text = "Force: " + (m_progressSlider.value * 100);
        m_layerText.text = "Layer: " + (l == -100 ? 2 : l);
      }
      yield return null;
    }
  }

  /// <summary>
  /// Needs the toss triggered, input allowed, no player animation, and toss power of at least
  /// m_minTossForce. It clears m_allowInput before tossing so that later releases do nothing.
  /// </summary>
  private void TossBegin()
  {
    if (m_tossTriggered && m_tossComplete)
    {
      return;
    }

    if (m_tossTriggered && m_allowInput && !m_animationPlaying && m_tossPower.magnitude >= m_minTossForce)
    {
      m_allowInput = false;
      TossCard();
      StartCoroutine(EndToss());
    }
  }

  /// <summary>
  /// Waits for the start phase, then plays the stand-up and marks landings safe. After the stand-up
  /// phase it holds the sit-down until the toss completes, plays it, and ends the technique.
  /// </summary>
  private IEnumerator TossRoutine()
  {
    yield return techPhaseController.CompletedPhase("start");

    m_ignoreInitalPresses = false;

    // Stand Up
    var oppTrack = m_opponentAnimState.SetAnimation(0, m_opponentStandUpAnim, false);
    yield return new WaitForSpineAnimationComplete(oppTrack);

    m_opponentSkeleton.gameObject.GetComponent<MeshRenderer>().sortingOrder = 3;

    m_safeToLand = true;

    yield return techPhaseController.CompletedPhase("stand-up");

    if (m_debugMode)
      yield return new WaitForSeconds(m_debugStandTime);

    oppTrack = m_opponentAnimState.SetAnimation(0, m_opponentSitDownAnim, false);
    // The sit-down is set but frozen, so the opponent stays standing until m_tossComplete.
    oppTrack.TimeScale = 0;
    var sitTime = oppTrack.AnimationEnd;

    while (true)
    {
      if (m_tossComplete)
      {
        m_opponentSkeleton.gameObject.GetComponent<MeshRenderer>().sortingOrder = 2;
        oppTrack.TimeScale = 1;
        yield return new WaitForSpineAnimationComplete(oppTrack);
        break;
      }

      yield return null;
    }

    EndTechnique();
  }

  /// <summary>
  /// Plays the lean-in, then enables input and starts charge-pose tracking. m_animationPlaying
  /// covers the lean-in so TossBegin cannot fire during it.
  /// </summary>
  private IEnumerator StartToss()
  {
    m_animationPlaying = true;
    var startHandle = m_playerAnimState.SetAnimation(0, m_playerStartAnim, false);

    yield return new WaitForSpineAnimationComplete(startHandle);

    m_playerIsLeaningToToss = true;

    m_animationPlaying = false;
    if (!AutoPlay)
    {
      // Outside auto play, the right button is prevented on pointer devices and allowed on
      // gamepad.
      preventRightButtonDisplayVar.value = !m_controllerInputDevice;
    }
    m_allowInput = true;
    m_initialInputPress = true;

    m_tossAnimationRoutine = TossAnimationControl();
    StartCoroutine(m_tossAnimationRoutine);
  }

  /// <summary>
  /// Stops charge tracking, then plays release and stop in sequence; EndTechniqueRoutine waits on
  /// m_animationPlaying for this to finish.
  /// </summary>
  private IEnumerator EndToss()
  {
    if (m_tossAnimationRoutine != null)
    {
      StopCoroutine(m_tossAnimationRoutine);
      m_tossAnimationRoutine = null;
    }

    m_animationPlaying = true;

    var releaseHandle = m_playerAnimState.SetAnimation(0, m_playerReleaseAnim, false);
    yield return new WaitForSpineAnimationComplete(releaseHandle);

    releaseHandle = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
    yield return new WaitForSpineAnimationComplete(releaseHandle);

    m_playerIsLeaningToToss = false;

    m_animationPlaying = false;
  }

  /// <summary>
  /// Scrubs the frozen charge animation by toss power, with TrackTime = AnimationEnd /
  /// m_maxTossForce × power. Example: a 1 s animation, max 100 and power 50 show the pose at 0.5 s.
  /// It runs until EndToss or EndTechnique stops it.
  /// </summary>
  private IEnumerator TossAnimationControl()
  {
    var chargeHandle = m_playerAnimState.SetAnimation(0, m_playerChargeAnim, false);
    chargeHandle.TimeScale = 0f;

    var step = chargeHandle.AnimationEnd / m_maxTossForce;

    while (true)
    {
      chargeHandle.TrackTime = step * m_tossPower.magnitude;

      yield return null;
    }
  }

  /// <summary>
  /// Takes the force from the swung slider, or from m_cardForce in auto play. SetCardAnimation then
  /// picks the band, and this method aims and scales the card and starts both card animations.
  /// </summary>
  private void TossCard()
  {
    m_cards.Take(m_cards.Count - 1);

    m_progressSlider.DOKill();

    m_tossSfx.Ref()?.Play();

    var force = AutoPlay ? m_cardForce : m_progressSlider.value * 100f;

    SetCardAnimation(force);

    var randAngle = UnityEngine.Random.Range(-m_failedShotRandomAngleRange, m_failedShotRandomAngleRange);

    // Angle priority: the band's manual angle, then a random angle for a miss, then the fixed
    // angle.
    m_angleBone.Rotation = m_manualAngleOverride ? m_manualAngle : m_failedShotAddRandomAngle ? randAngle : m_fixedCardAngle;
    m_angleShadowBone.Rotation = m_manualAngleOverride ? m_manualAngle : m_failedShotAddRandomAngle ? randAngle : m_fixedCardAngle;

    m_failedShotAddRandomAngle = false;

    // Example: force 70 with m_maxScale 2 gives scale 1.4. A result below m_minScale is raised,
    // but there is no cap at m_maxScale.
    float s = (force / 100) * m_maxScale;
    if (s < m_minScale)
      s = m_minScale;
    m_angleBone.ScaleX = s;
    m_angleShadowBone.ScaleX = s;

    var l = CardLayer(force);
    m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = l == -100 ? 2 : l;

    preventRightButtonDisplayVar.value = true;

    m_cardForce = 0;

    m_cardSkeleton.gameObject.SetActive(true);
    m_cardSkeleton.AnimationState.TimeScale = 1.0f;

    m_shadowCardSkeleton.gameObject.SetActive(true);
    m_shadowCardSkeleton.AnimationState.TimeScale = 1.0f;

    m_progressSlider.value = 0f;
    m_progressSlider.gameObject.SetActive(false);

    StartCoroutine(TossCompleteNeatRoutine());
  }

  /// <summary>
  /// Runs after the card animation ends and records completion, which releases the opponent's
  /// sit-down. It then settles success, shows feedback and leaves a static card where the animated
  /// one stopped, resetting the animated cards for reuse.
  /// </summary>
  private IEnumerator TossCompleteNeatRoutine()
  {
    yield return new WaitForSpineAnimationComplete(m_cardSkeleton.AnimationState.GetCurrent(0));

    m_tossComplete = true;

    // A landing before the opponent has stood up counts as a miss, even in a chair band.
    m_successfulToss &= m_safeToLand;

    // If either feedback object is already active, neither is turned on again.
    if (!AutoPlay && !m_correctFeedback.activeInHierarchy && !m_incorrectFeedback.activeInHierarchy)
    {
      if (m_successfulToss)
      {
        m_correctFeedback.SetActive(true);
      }
      else
      {
        m_incorrectFeedback.SetActive(true);
      }
    }

    m_tossPower = Vector2.zero;

    var thrownCard = Instantiate(m_tossCardPrefab, m_cardsParent);
    m_thrownCard = thrownCard;

    // Copies the animated card's sorting order so the resting card keeps its band's layer.
    thrownCard.GetComponentInChildren<SpriteRenderer>().sortingOrder = m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder;

    var newCardPos = m_cardBone.GetWorldPosition(m_cardSkeleton.transform);
    var q = m_cardBone.GetQuaternion();
    var t = thrownCard.GetComponent<Transform>();
    t.position = newCardPos;
    t.eulerAngles = new Vector3(m_XfloorCardDeformation, m_YfloorCardDeformation, q.eulerAngles.z);

    // Re-freezes both skeletons on frame zero, as Run does, ready for another toss.
    m_cardSkeleton.Initialize(true);
    m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
    m_cardSkeleton.AnimationState.TimeScale = 0.0f;

    m_shadowCardSkeleton.Initialize(true);
    m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
    m_shadowCardSkeleton.AnimationState.TimeScale = 0.0f;

    m_rotOffsetBone.Rotation = 0f;
    m_cardSkeleton.gameObject.SetActive(false);

    m_rotOffsetShadowBone.Rotation = 0f;
    m_shadowCardSkeleton.gameObject.SetActive(false);

    m_landSfx.Ref()?.Play();
  }

  /// <summary>
  /// Force is the stick length ×100 clamped to the force range, and toss power points opposite the
  /// stick. Example: stick (0.6, 0) gives force 60 and power (-60, 0).
  /// </summary>
  private void Toss(Vector2 pos)
  {
    if (AutoPlay) return;
    if (!m_allowInput) return;

    preventRightButtonDisplayVar.value = false;

    tutorialPromptController.value = "";
    Vector2 dir = pos.normalized;

    float scale, force;
    SlingVariableSettings(pos, out scale, out force);

    m_angleBone.ScaleX = scale;
    m_angleShadowBone.ScaleX = scale;
    m_cardForce = force;
    m_valueChanged = true;

    var l = CardLayer(force);
    m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = l == -100 ? 2 : l;

    m_tossPower = -dir * force;
  }

  /// <summary>
  /// Records one drag start per press, ignoring presses before the start phase ends and pointer
  /// positions of exactly zero.
  /// </summary>
  private void OnBeginDrag(Vector2 pos)
  {
    if (AutoPlay) return;
    if (m_hasBegunDrag || m_ignoreInitalPresses) return;

    if (!m_controllerInputDevice && pos == Vector2.zero)
      return;

    m_hasBegunDrag = true;

    tutorialPromptController.value = "";

    m_touchStartPos = pos;
  }

  /// <summary>
  /// Force grows with distance from the drag start, and toss power points from the pointer back
  /// past the start, like a slingshot.
  /// </summary>
  private void OnDrag(Vector2 pos)
  {
    if (AutoPlay) return;
    if (!m_hasBegunDrag) return;

    if (!m_controllerInputDevice && m_touchStartPos == Vector2.zero)
      return;


    // After the toss, m_allowInput stays false, so further drags change nothing.
    if (!m_allowInput) return;

    Vector2 dif = pos - m_touchStartPos;
    Vector2 dir = dif.normalized;

    float scale, force;
    SlingVariableSettings(pos, out scale, out force);

    m_angleBone.ScaleX = scale;
    m_angleShadowBone.ScaleX = scale;

    var l = CardLayer(force);
    m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = l == -100 ? 2 : l;

    m_cardForce = force;
    m_valueChanged = true;

    if (m_debugMode)
    {
      m_forceText.text = "Force: " + force + " | Scale: " + scale;
      m_layerText.text = "Layer: " + (l == -100 ? 2 : l);
    }

    m_tossPower = -dir * force;
  }

  /// <summary>
  /// Releasing the pointer picks a random 0 to 359 degree spin for card and shadow, then tries to
  /// toss.
  /// </summary>
  private void OnEndDrag()
  {
    if (AutoPlay) return;
    if (!m_hasBegunDrag) return;

    m_hasBegunDrag = false;

    if (m_allowInput)
    {
      var randAngle = UnityEngine.Random.Range(0f, 359f);
      m_rotOffsetBone.Rotation = randAngle;
      m_rotOffsetShadowBone.Rotation = randAngle;
      TossBegin();
    }
  }

  /// <summary>
  /// Stops both loops and the slider tween, then publishes the result. failedTechniqueVar and
  /// successAchievement only move from false to true here, so an earlier failure or success is
  /// kept.
  /// </summary>
  private void EndTechnique()
  {
    if (m_tossAnimationRoutine != null)
    {
      StopCoroutine(m_tossAnimationRoutine);
      m_tossAnimationRoutine = null;
    }

    if (m_progressSliderRoutine != null)
    {
      StopCoroutine(m_progressSliderRoutine);
      m_progressSliderRoutine = null;
    }

    m_progressSlider.DOKill();
    m_progressSlider.value = 0.0f;

    if (!AutoPlay)
    {

      if (!failedTechniqueVar.value)
      {
        failedTechniqueVar.value = !m_successfulToss;
      }

      if (!successAchievement.value)
      {
        successAchievement.value = m_successfulToss;
      }
    }

    // Written in auto play too.
    m_plantSuccessful.value = m_successfulToss;

    StartCoroutine(EndTechniqueRoutine());
  }

  /// <summary>
  /// Waits for any player animation and returns the player to rest if still leaning. Outside auto
  /// play it holds the feedback for m_feedbackDisplayTime, then completes the finish phase and
  /// disables the component.
  /// </summary>
  private IEnumerator EndTechniqueRoutine()
  {
    m_allowInput = false;

    if (m_animationPlaying)
    {
      while (m_animationPlaying)
      {
        yield return null;
      }
    }

    if (m_playerIsLeaningToToss)
    {
      m_playerIsLeaningToToss = false;
      var stopHandle = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
      yield return new WaitForSpineAnimationComplete(stopHandle);
    }

    if (!AutoPlay)
    {
      yield return new WaitForSeconds(m_feedbackDisplayTime);

      m_correctFeedback.SetActive(false);
      m_incorrectFeedback.SetActive(false);
    }

    yield return techPhaseController.CompletedPhase("finish");

    this.enabled = false;
  }

  /// <summary>
  /// Copies the outcome of the first band containing the force into the toss flags, using the
  /// band's special animations when hasSpecialAnim is set. With no matching band, the toss is a
  /// miss with a random angle and the default animations.
  /// </summary>
  private void SetCardAnimation(float force)
  {
    foreach (var r in m_cardSettingRules)
    {
      if (force > r.minForce && force <= r.maxForce)
      {
        // A random angle is added only for misses that have no manual angle.
        m_failedShotAddRandomAngle = !r.onChair && !r.manualAngleOverride;
        m_successfulToss = r.onChair;
        m_manualAngleOverride = r.manualAngleOverride;
        m_manualAngle = r.manualAngle;

        m_cardSkeleton.AnimationState.SetAnimation(0, r.hasSpecialAnim ? r.specialAnimation : m_shotAnim, false);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, r.hasSpecialAnim ? r.specialShadowAnimation : m_shadowShotAnim, false);


        return;
      }
    }

    m_failedShotAddRandomAngle = true;
    m_successfulToss = false;
    m_manualAngleOverride = false;

    m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
    m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
  }

  private void GetBoneReferences()
  {
    m_angleBone = m_cardSkeleton.Skeleton.FindBone(m_angleDistanceBoneName);
    m_rotOffsetBone = m_cardSkeleton.Skeleton.FindBone(m_rotOffsetBoneName);
    m_cardBone = m_cardSkeleton.Skeleton.FindBone(m_cardBoneName);
    m_scewedBone = m_cardSkeleton.Skeleton.FindBone(m_scewedBoneName);

    m_angleShadowBone = m_shadowCardSkeleton.Skeleton.FindBone(m_angleDistanceBoneName);
    m_rotOffsetShadowBone = m_shadowCardSkeleton.Skeleton.FindBone(m_rotOffsetBoneName);
  }

  /// <summary>
  /// Same band search as SetCardAnimation; -100 signals no band, and callers replace it with 2.
  /// Example: with bands (0,40] layer 1 and (40,100] layer 4, force 40 gives 1, 40.5 gives 4 and 0
  /// gives -100.
  /// </summary>
  private int CardLayer(float force)
  {
    foreach (var r in m_cardSettingRules)
    {
      if (force > r.minForce && force <= r.maxForce)
      {
        return r.layer;
      }
    }

    return -100;
  }

  /// <summary>
  /// On gamepad, force is the stick length ×100; on pointer, it is m_minTossForce plus a quarter of
  /// the drag distance in pixels. Both are clamped to the force range, and scale is force/100 ×
  /// m_maxScale, raised to at least m_minScale. Example: min 20, max 100 and a 200 px drag give 20
  /// + 50 = 70.
  /// </summary>
  private void SlingVariableSettings(Vector2 pos, out float scale, out float force)
  {
    Vector2 dif = pos - m_touchStartPos;

    force = m_controllerInputDevice ? pos.magnitude * 100f : m_minTossForce + dif.magnitude / 4;
    if (force < m_minTossForce)
      force = m_minTossForce;

    if (force > m_maxTossForce)
      force = m_maxTossForce;


    scale = (force / 100) * m_maxScale;
    if (scale < m_minScale)
      scale = m_minScale;
  }

  /// <summary>
  /// One force band: layer becomes the card's sorting order and onChair marks the toss a success.
  /// manualAngleOverride with manualAngle fixes the card angle, and the special animations replace
  /// the shot animations when hasSpecialAnim is set.
  /// </summary>
  [System.Serializable]
  private struct CardSettings
  {
    /// <summary>
    /// Exclusive lower bound of the band.
    /// </summary>
    public float minForce;
    /// <summary>
    /// Inclusive upper bound of the band.
    /// </summary>
    public float maxForce;
    public int layer;
    public bool hasSpecialAnim;
    public bool onChair;
    public bool manualAngleOverride;
    public float manualAngle;
    [SpineAnimation(dataField = "m_cardSkeleton")]
    public string specialAnimation;
    [SpineAnimation(dataField = "m_shadowCardSkeleton")]
    public string specialShadowAnimation;
  }
}
