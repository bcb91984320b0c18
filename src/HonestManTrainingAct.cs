/*
 * Runs a card-tossing minigame in which the player charges a sling by dragging the pointer or
 * tilting the left stick, then releases to throw a Spine-animated card and its shadow. Run resets
 * all state and waits for the interaction press, which starts the intro animation, the charge-pose
 * coroutine and the oscillating power slider. Release goes through TossBegin, which fires TossCard
 * when enough power is held; EndShot then waits for the card animation, scores the shot, leaves a
 * static card on the floor and rearms the skeletons. A phase barrier from the tech phase
 * controller blocks input between landings, and the exit event ends the technique.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using Fentafen;

using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using TMPro;
using UnityEngine.InputSystem;
using Interactions;
using Spine;
using Fentafen.Audio;

/// <summary>
/// Implements the technique and listens for the exit game event; most state is shared between input
/// callbacks and several coroutines running at once.
/// </summary>
public class HonestManTrainingAct : Technique, IGameEventListener
{
    #region Serialized Settings&References
    [SerializeField] private GameEvent exitTechnique;
    [SerializeField] private TechniquePhaseController techPhaseController;
    [SerializeField] private StringVar tutorialPromptController;
    [SerializeField] private IntVar cardsInHatAchievement;

    [Header("Skeletons")]
    [InspectorButton("DebugRun")]
    [SerializeField] private SkeletonAnimation m_playerSkeleton;
    [SerializeField] private SkeletonAnimation m_cardSkeleton;
    [SerializeField] private SkeletonAnimation m_shadowCardSkeleton;

    [Header("Animations")]
    [SerializeField, SpineAnimation(dataField: "m_playerSkeleton")]
    private string m_playerStartAnim;
    [SerializeField, SpineAnimation(dataField: "m_playerSkeleton")]
    private string m_playerStopAnim;
    [SerializeField, SpineAnimation(dataField: "m_playerSkeleton")]
    private string m_playerChargeAnim;
    [SerializeField, SpineAnimation(dataField: "m_playerSkeleton")]
    private string m_playerReleaseAnim;


    [Space]
    [SerializeField, SpineAnimation(dataField: "m_cardSkeleton")]
    private string m_shotAnim;
    [SerializeField, SpineAnimation(dataField: "m_shadowCardSkeleton")]
    private string m_shadowShotAnim;

    [Header("Settings/References")]
    [SerializeField] private GameObject m_tossCardPrefab;
    [SerializeField] private Transform m_cardsParent;

    [SerializeField] private IntVar m_cardsTossed;
    [SerializeField] private IntVar m_cardTossStreak;
    [SerializeField] private BoolVar m_cardTossSuccessful;

    [Space]
    [SerializeField] private Slider m_progressSlider;
    [SerializeField] private BoolVar m_controllerPreventButtonVar;

    [Header("Interactions")]
    [SerializeField] private InteractionController m_interaction;

    [Header("Sling Shot Settings")]
    [SerializeField] private float m_maxTossForce;
    [SerializeField] private float m_minTossForce;

    [Space]
    [SerializeField] private float m_minScale;
    [SerializeField] private float m_maxScale;

    [Space]
    [SerializeField] private AnimationCurve m_slingRandomness;

    [Space]
    [SerializeField, Range(-180, 180)] private int m_fixedCardAngle;
    /// <summary>
    /// Half-width of the random angle used for shots that match no in-hat or manual-angle rule; an
    /// int range, so 30 gives -30 to 29.
    /// </summary>
    [SerializeField, Range(-180, 180)] private int m_failedShotRandomAngleRange;

    /// <summary>
    /// Seconds between slider direction flips, also used as the tween duration for each new slider
    /// target.
    /// </summary>
    [SerializeField] private float m_slingSpeed;

    [Header("Card Layer Settings")]
    [SerializeField] private CardSettings[] m_cardSettingRules;
    [Space]
    [SerializeField] private float m_XfloorCardDeformation;
    [SerializeField] private float m_YfloorCardDeformation;

    [Header("UI ELEMENTS")]
    [SerializeField] private TextMeshProUGUI m_highestScore;
    [SerializeField] private TextMeshProUGUI m_inHatScore;
    [SerializeField] private IntVar m_highestScoreVariable;
    [SerializeField] private IntVar m_streakVariable;

    [Header("Sound Effects")]
    [SerializeField] private SoundEffect m_tossSfx;
    [SerializeField] private SoundEffect m_landSfx;

    [Header("DEBUG UI")]
    [SerializeField] private bool m_displayDebugUI;
    [SerializeField] private GameObject m_debugSlingshotUI;
    [SerializeField] private TextMeshProUGUI m_slingAngleText;
    [SerializeField] private TextMeshProUGUI m_forceText;
    [SerializeField] private TextMeshProUGUI m_layerText;

    [Space]
    [SerializeField] private RectTransform m_perfectUIGameObject;
    [SerializeField] private RectTransform m_uiPerfectHolder;
    [SerializeField] private RectTransform m_temporaryHolder;
    [SerializeField] private RectTransform m_perfectZoner;
    [SerializeField] private RectTransform m_perfectZonerUI;

    [SerializeField] private bool m_hidePerfectZone;

    [Header("DEBUG TESTING")]
    [SerializeField] private bool m_useDebugPowerOverride;
    [SerializeField] private float m_debugForcePower;


    #endregion

    #region Private variables

    // States

    private List<GameObject> m_tossedCards;

    /// <summary>
    /// Consecutive hit and miss counters used only by the TossCount setter.
    /// </summary>
    private int m_correctTossCounter;
    private int m_incorrectTossCounter;

    private float m_cardForce;

    /// <summary>
    /// Set once the interaction press has started the sequence; AfterDoPhase plays the stop
    /// animation only when this is set.
    /// </summary>
    private bool m_tossTriggered;
    private bool m_tossComplete;
    private bool m_animationPlaying;
    private bool m_insideHatShot;

    private Vector2 m_touchStartPos;
    /// <summary>
    /// Drag or stick vector scaled by force, pointing opposite the pull; its magnitude drives the
    /// charge pose and gates TossBegin.
    /// </summary>
    private Vector2 m_tossPower;
    /// <summary>
    /// Held so EndToss and EndTechnique can stop the running charge-pose coroutine before starting
    /// another.
    /// </summary>
    private IEnumerator m_tossAnimationRoutine;
    private IEnumerator m_progressSliderRoutine;

    // Bones
    private readonly string m_angleDistanceBoneName = "Angle and Distance control";
    private readonly string m_rotOffsetBoneName = "Rotation offset control";
    private readonly string m_xYPosBoneName = "X Y";
    private readonly string m_zPosBoneName = "Z";
    private readonly string m_cardBoneName = "Rotation";
    private readonly string m_scewedBoneName = "Card Tilt";

    /// <summary>
    /// Resolved by GetBoneReferences and must be looked up again after each skeleton Initialize,
    /// because the skeleton is rebuilt.
    /// </summary>
    private Bone m_angleBone;
    private Bone m_rotOffsetBone;
    private Bone m_cardBone;
    private Bone m_scewedBone;

    private Bone m_angleShadowBone;
    private Bone m_rotOffsetShadowBone;
    private Bone m_cardShadowBone;

    private int m_renderLayer;

    private int m_inHatCount;
    private int m_failedInRowCount;

    private bool m_displayedOnce = false;

    /// <summary>
    /// Stays false until the start animation finishes; every input callback ignores events until
    /// then.
    /// </summary>
    private bool m_initialInputPress;
    private bool m_valueChanged;
    /// <summary>
    /// Set by SetCardAnimation and consumed once by TossCard, which clears it after choosing the
    /// angle.
    /// </summary>
    private bool m_failedShotAddRandomAngle;
    private bool m_manualAngleOverride;
    private float m_manualAngle;

    /// <summary>
    /// Slider width in UI units, used to size the perfect zone relative to the force range.
    /// </summary>
    private float m_maxSliderWidth = 645.43f;

    // Input

    private bool m_controllerInputDevice;
    private GameplayInputActions m_inputActions;
    private bool m_allowInput;
    private bool m_hasBegunDrag;
    /// <summary>
    /// Set after a gamepad toss so the stick must return near centre before a new aim is taken.
    /// </summary>
    private bool m_controllerReset;
    private Vector2 m_inputPosition;
    #endregion

    public override string TechniqueName { get => "HonestManTraining"; }

    #region Structures
    [Serializable]
    private struct CardSettings
    {
        public float minForce;
        public float maxForce;
        public int layer;
        public bool hasSpecialAnim;
        public bool insideHatShot;
        public bool manualAngleOverride;
        public float manualAngle;

        [SpineAnimation(dataField: "m_cardSkeleton")]
        public string specialAnimation;

        [SpineAnimation(dataField: "m_shadowCardSkeleton")]
        public string specialShadowAnimation;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Write-only; 0 records a miss and any other value a hit, and every write finishes by marking
    /// the toss complete and starting PhaseCardLanded. EndShot always writes 1.
    /// </summary>
    public int TossCount
    {
        set
        {
            if (value == 0)
            {
                // A miss after one or more hits resets the streak variable.
                if (m_correctTossCounter != 0)
                {
                    m_cardTossStreak.value = 0;
                }
                m_correctTossCounter = 0;
                m_incorrectTossCounter++;
            }
            else
            {
                // A hit after misses, or any hit once m_displayedOnce is set, restarts the streak
                // from 0.
                if (m_incorrectTossCounter != 0 || m_displayedOnce)
                {
                    m_cardTossStreak.value = 0;
                }
                m_incorrectTossCounter = 0;
                m_correctTossCounter++;
                if (m_cardTossStreak.value > 3 && !m_displayedOnce)
                {
                    m_displayedOnce = true;
                }
            }

            // The streak never stays above 3 after a write; for example a value of 4 is cleared to
            // 0 here.
            if (m_cardTossStreak.value > 3)
            {
                m_cardTossStreak.value = 0;
            }

            // EndShot writes TossCount before clearing m_insideHatShot, so this copies the result
            // of the shot that just landed.
            m_cardTossSuccessful.value = m_insideHatShot;
            m_tossComplete = true;
            StartCoroutine(PhaseCardLanded());

        }
    }

    private Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

    #endregion

    #region Event Functions

    /// <summary>
    /// The input scheme is read once here and only that scheme's handlers are attached, so
    /// _OnDisable detaches the matching set using the same flag.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        exitTechnique.RegisterListener(this);

        // Pick input device
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        // Input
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

        // preventRightButtonDisplayVar is a base-class member, cleared here and set again in
        // EndTechnique.
        preventRightButtonDisplayVar.value = false;

        //Prevent console
        m_controllerPreventButtonVar.value = true;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        exitTechnique.UnregisterListener(this);

        // Unsubscribe to input events
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnControllerLeftJoystickPerformed;
            m_inputActions.Pointer.ValidateBinding.performed -= OnValidateBindingPerformed;
        }
        else if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
    }

    /// <summary>
    /// Caches the action asset; Unity calls Awake before the first OnEnable, which depends on this
    /// reference.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    // Controller

    private void OnControllerLeftJoystickPerformed(InputAction.CallbackContext ctx)
    {
        // Stick moves aim directly through Toss; there is no drag start for the gamepad, so the
        // raw stick vector is the pull.
        if (m_initialInputPress)
        {
            m_inputPosition = ctx.ReadValue<Vector2>();
            Toss(m_inputPosition);
        }
    }
    private void OnValidateBindingPerformed(InputAction.CallbackContext ctx)
    {
        if (ctx.ReadValueAsButton() && m_initialInputPress)
        {
            // One random spin is applied to both the card and the shadow offset bones so the
            // shadow matches the card.
            float randRot = UnityEngine.Random.Range(0f, 359f);
            m_rotOffsetBone.Rotation = randRot;
            m_rotOffsetShadowBone.Rotation = randRot;
            TossBegin();
        }

    }

    // Mouse controls

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        if (m_initialInputPress)
        {
            OnDrag(ctx.ReadValue<Vector2>());
        }
    }
    private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
    {
        if (ctx.ReadValueAsButton() && m_initialInputPress)
        {
            // Reads the current pointer position at press time because the press action itself
            // only carries a button value.
            Vector2 pos = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
            OnBeginDrag(pos);
        }
    }
    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        if (m_initialInputPress)
        {
            OnEndDrag();
        }
    }

    #endregion

    /// <summary>
    /// Inspector-button entry point for testing; builds a fresh deck before running.
    /// </summary>
    private void DebugRun()
    {
        Cards cardDeck = new();
        cardDeck.FreshDeck(true);
        Run();
    }

    /// <summary>
    /// Entry point that restarts the technique from scratch; it stops all coroutines, so any
    /// pending toss, slider or phase wait is abandoned, which is also why the barrier flag is
    /// cleared by hand.
    /// </summary>
    public void Run()
    {
        enabled = true;
        m_waitingForTechPhaseBarrier = false;
        StopAllCoroutines();

        tutorialPromptController.value = "";

        //player gets told once the has hit a throw without the sling shot
        m_displayedOnce = false;
        m_streakVariable.value = 0;

        //Reset counters
        m_inHatCount = 0;
        UpdateUIText();

        // Reset state variables
        m_progressSlider.DOKill();
        m_progressSlider.value = 0;
        m_progressSliderRoutine = null;
        m_debugSlingshotUI.SetActive(m_displayDebugUI);
        m_controllerPreventButtonVar.value = true;

        m_allowInput = false;
        m_hasBegunDrag = false;
        m_tossTriggered = false;
        m_tossComplete = true;
        m_initialInputPress = false;
        // Default sorting order, the same value used when CardLayer finds no matching rule.
        m_renderLayer = 2;

        // Reset Counters
        m_correctTossCounter = 0;
        m_incorrectTossCounter = 0;
        m_failedInRowCount = 0;
        m_cardsTossed.value = 0;

        m_controllerReset = false;
        m_manualAngleOverride = false;

        // Clear Tossed cards
        if (m_tossedCards != null && m_tossedCards.Count > 0)
        {
            for (int i = 0; i < m_tossedCards.Count; i++)
            {
                Destroy(m_tossedCards[i]);
            }
        }
        m_tossedCards = new List<GameObject>();

        // Reset controller
        m_tossPower = Vector2.zero;

        // Reset sling charge variables
        m_animationPlaying = false;
        m_failedShotAddRandomAngle = false;
        m_cardForce = 0;

        // Flush the interaction
        m_interaction.FlushState();
        m_interaction.Deactivate();

        //Limit progress bar from playing
        m_progressSlider.minValue = m_minTossForce / 100;
        m_progressSlider.maxValue = m_maxTossForce / 100;

        m_progressSlider.value = 0.7f;

        // Set the scaling of the rectangle
        m_perfectUIGameObject.SetParent(m_temporaryHolder);
        m_perfectUIGameObject.anchoredPosition = Vector2.zero;
        m_perfectUIGameObject.SetParent(m_uiPerfectHolder);

        float forceDiff = (m_maxTossForce - m_minTossForce);
        // Width per force unit; with the default width and a force range of 80, one unit is about
        // 8.07 wide, so the zone is about 16.14.
        float sliderUnitWidth = m_maxSliderWidth / forceDiff;

        m_perfectZoner.sizeDelta = new Vector2(sliderUnitWidth * 2, m_perfectZoner.sizeDelta.y);
        m_perfectZonerUI.offsetMin = new Vector2(0, m_perfectZonerUI.offsetMin.y);
        m_perfectZonerUI.offsetMax = new Vector2(0, m_perfectZonerUI.offsetMax.y);

        m_perfectZoner.gameObject.SetActive(!m_hidePerfectZone);

        m_progressSlider.value = 0;

        {
            // Jumps the stop animation to its last frame and freezes it, leaving the player in the
            // resting pose.
            var apply = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
            apply.TrackTime = apply.AnimationEnd; // to end animation state.
            apply.TimeScale = 0; // stoping the thing
        }

        // Do one time card tosser reset
        m_cardSkeleton.Initialize(true);
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_cardSkeleton.AnimationState.TimeScale = 0;

        // Do one time shadow card tosser reset
        m_shadowCardSkeleton.Initialize(true);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
        m_shadowCardSkeleton.AnimationState.TimeScale = 0;
        GetBoneReferences();

        // Hide cards
        m_cardSkeleton.gameObject.SetActive(false);
        m_shadowCardSkeleton.gameObject.SetActive(false);

        preventRightButtonDisplayVar.value = false;

        StartCoroutine(StartInteraction());
    }

    /// <summary>
    /// Waits frame by frame for the interaction press, then starts the intro toss animation and the
    /// slider in parallel and exits.
    /// </summary>
    private IEnumerator StartInteraction()
    {
        m_interaction.Activate(InteractionFlags.Pressed, false);
        while (true)
        {
            if (m_interaction.HasPressed)
            {
                // tell tutorial we are going to start a scene
                tutorialPromptController.value = "interact";

                m_tossTriggered = true;

                // prevent console, buton will be needed and keyboard doesnt need the console
                m_controllerPreventButtonVar.value = m_controllerInputDevice;

                // Start toss when the interaction it was used
                StartCoroutine(StartToss());

                m_progressSliderRoutine = ProgressBar();
                StartCoroutine(m_progressSliderRoutine);
                break;
            }
            yield return null;
        }

    }

    /// <summary>
    /// Each flip, the slider target swings above and then below the current force, so the player
    /// has to release at the right moment. Example: force 60 with a curve value of 0.1 gives an
    /// extra 6, so the target alternates between 0.66 and 0.54, clamped to the slider range.
    /// </summary>
    private IEnumerator ProgressBar()
    {
        float targetSliderProgress = 0;
        float time = 0;
        bool left = true;
        while (true)
        {
            // When slingshot has input
            if (m_useDebugPowerOverride || !m_allowInput)
            {
                yield return null;
                continue;
            }

            time += Time.deltaTime;
            // After m_slingSpeed seconds the direction flips and a new tween is requested.
            if (time >= m_slingSpeed)
            {
                time = 0;
                m_valueChanged = true;
                left = !left;
            }

            // Cache result and compare
            if (m_cardForce > 0 && m_valueChanged)
            {
                float forcePercentage = m_cardForce / 100;

                float extraSliderValue = m_slingRandomness.Evaluate(forcePercentage);

                float extraSliderAdd = m_cardForce * extraSliderValue;

                targetSliderProgress = Mathf.Clamp((left ? m_cardForce + extraSliderAdd : m_cardForce - extraSliderAdd) / 100, m_progressSlider.minValue, m_progressSlider.maxValue);
            }
            else if (m_cardForce == 0)
            {
                time = 0;
                targetSliderProgress = m_progressSlider.minValue;
            }

            // A tween starts only when the target changes, either from a flip or from new aim in
            // Toss or OnDrag.
            if (m_valueChanged)
            {
                m_valueChanged = false;
                m_progressSlider.DOValue(targetSliderProgress, m_slingSpeed);
            }

            if (m_displayDebugUI)
            {
                // -100 is the no-rule value from CardLayer and is shown as the default layer 2.
                int layer = CardLayer(m_progressSlider.value * 100);
                m_forceText.text = "Force: " + (m_progressSlider.value * 100);
                m_layerText.text = "Layer: " + (layer == -100 ? 2 : layer);
            }


            yield return null;
        }
    }

    #region Toss Section 

    /// <summary>
    /// True from a landing until the tech phase controller finishes the card-landed phase; every
    /// input path returns early while it is set.
    /// </summary>
    private bool m_waitingForTechPhaseBarrier = false;

    /// <summary>
    /// Counts the throw, then holds input until the card-landed phase completes; the streak only
    /// grows after that phase returns.
    /// </summary>
    private IEnumerator PhaseCardLanded()
    {
        m_cardsTossed.value++;
        m_waitingForTechPhaseBarrier = true;
        yield return techPhaseController.CompletedPhase("card-landed");
        m_cardTossStreak.value++;
        m_waitingForTechPhaseBarrier = false;
    }

    /// <summary>
    /// Shared release step for the button and pointer paths. A card is thrown only if the held
    /// power reaches the minimum, but the release animation in EndToss plays either way.
    /// </summary>
    private void TossBegin()
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (m_tossComplete && m_tossTriggered && m_allowInput && !m_animationPlaying)
        {
            // The card force needs to at least be minimum to work
            if (m_tossPower.magnitude >= m_minTossForce)
            {
                // Locks input for the flight; EndShot unlocks it after the card lands.
                m_allowInput = false;
                TossCard();
            }
            StartCoroutine(EndToss());
        }
    }

    /// <summary>
    /// Stops the charge pose, plays the release animation to the end, clears the held power and
    /// restarts the charge pose.
    /// </summary>
    private IEnumerator EndToss()
    {
        if (m_tossAnimationRoutine != null)
        {
            StopCoroutine(m_tossAnimationRoutine);
            m_tossAnimationRoutine = null;
        }

        m_animationPlaying = true;
        var anim = m_playerAnimState.SetAnimation(0, m_playerReleaseAnim, false);

        yield return new WaitForSpineAnimationComplete(anim);

        m_tossPower = Vector2.zero;
        m_animationPlaying = false;

        m_tossAnimationRoutine = TossAnimationControl();
        StartCoroutine(m_tossAnimationRoutine);
    }

    /// <summary>
    /// Input opens only after the intro animation ends; before that m_initialInputPress keeps every
    /// handler idle.
    /// </summary>
    private IEnumerator StartToss()
    {
        m_animationPlaying = true;
        var anim = m_playerAnimState.SetAnimation(0, m_playerStartAnim, false);
        yield return new WaitForSpineAnimationComplete(anim);

        m_animationPlaying = false;
        m_allowInput = true;
        m_initialInputPress = true;
        m_tossAnimationRoutine = TossAnimationControl();
        StartCoroutine(m_tossAnimationRoutine);
    }

    // Charging animation control for player
    private IEnumerator TossAnimationControl()
    {
        // The charge animation is frozen and scrubbed by hand each frame instead of being played.
        var track = m_playerAnimState.SetAnimation(0, m_playerChargeAnim, false);
        track.TimeScale = 0; // freeze it.

        // how much the single step is worth
        float step = track.AnimationEnd / m_maxTossForce;

        while (true)
        {
            track.TrackTime = step * m_tossPower.magnitude;
            yield return null;
        }
    }

    /// <summary>
    /// Fires the card using the slider's value at the moment of release, not the raw aim force, so
    /// timing against the oscillation decides the shot.
    /// </summary>
    private void TossCard()
    {
        // Stops the oscillation so the slider stays at the value that was read.
        m_progressSlider.DOKill();
        m_tossSfx.Ref()?.Play();

        // Clear tutorial hint regardless of perfect throw
        tutorialPromptController.value = "";

        float shotForce = (m_progressSlider.value * 100);
        if (m_useDebugPowerOverride)
        {
            shotForce = m_debugForcePower;
            // The debug override is only capped at the maximum here.
            if (shotForce > m_maxTossForce)
            {
                shotForce = m_maxTossForce;
            }
        }
        SetCardAnimation(shotForce);

        int randAngle = UnityEngine.Random.Range(-m_failedShotRandomAngleRange, m_failedShotRandomAngleRange);
        // The order of precedence is the rule's manual angle, then a random miss angle, then the
        // fixed angle.
        float slingAngle = m_manualAngleOverride ? m_manualAngle : (m_failedShotAddRandomAngle ? randAngle : m_fixedCardAngle);

        m_angleBone.Rotation = slingAngle;
        m_angleShadowBone.Rotation = slingAngle;

        m_failedShotAddRandomAngle = false;

        // Example: force 80 with max scale 2 gives a sling length of 1.6, raised to m_minScale if
        // it comes out lower.
        float scale = (shotForce / 100) * m_maxScale;
        if (scale < m_minScale)
        {
            scale = m_minScale;
        }
        m_angleBone.ScaleX = scale;
        m_angleShadowBone.ScaleX = scale;

        int layer = CardLayer(shotForce);

        m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = (layer == -100 ? 2 : layer);

        m_controllerPreventButtonVar.value = true;

        // Clears the aim force so the slider routine falls back to its minimum once input is
        // allowed again.
        m_cardForce = 0;
        m_cardSkeleton.gameObject.SetActive(true);
        m_cardSkeleton.AnimationState.TimeScale = 1;

        m_shadowCardSkeleton.gameObject.SetActive(true);
        m_shadowCardSkeleton.AnimationState.TimeScale = 1;

        if (m_controllerInputDevice)
        {
            // This is required so the user lets go of input, then places it for another toss
            m_controllerReset = true;
        }

        StartCoroutine(EndShot());
    }

    /// <summary>
    /// Waits for the card's flight animation, then scores the shot, leaves a static copy on the
    /// floor and resets the flying card.
    /// </summary>
    private IEnumerator EndShot()
    {
        yield return new WaitForSpineAnimationComplete(m_cardSkeleton.AnimationState.GetCurrent(0));

        m_progressSlider.value = 0;

        // Add failure count...
        m_failedInRowCount = m_insideHatShot ? 0 : m_failedInRowCount + 1;

        // in hat successful count
        m_inHatCount = m_insideHatShot ? m_inHatCount + 1 : 0;
        cardsInHatAchievement.value = m_insideHatShot ? m_inHatCount : 0;
        m_streakVariable.value = m_inHatCount;
        UpdateUIText();

        // This write marks the toss complete and starts the phase barrier through PhaseCardLanded.
        TossCount = 1;

        m_tossPower = Vector2.zero;
        // Input reopens here even though the card-landed phase may still hold the barrier.
        m_allowInput = true;

        var newCard = Instantiate(m_tossCardPrefab, m_cardsParent);

        // The floor card takes the sorting order the flying card used for this force.
        newCard.GetComponentInChildren<SpriteRenderer>().sortingOrder = m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder;

        if (m_insideHatShot)
        {
            // Hat shots only show inside the sprite mask.
            newCard.GetComponentInChildren<SpriteRenderer>().maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        }

        // Read before the skeleton is reset below, while the bone still holds the landing pose.
        Vector3 position = m_cardBone.GetWorldPosition(m_cardSkeleton.transform);
        Quaternion rotation = m_cardBone.GetQuaternion();

        var card = newCard.GetComponent<Transform>();
        card.position = position;

        // Deform card over the floor at all times
        card.eulerAngles = new Vector3(m_XfloorCardDeformation, m_YfloorCardDeformation, rotation.eulerAngles.z);

        // Store for clearing later
        m_tossedCards.Add(newCard);



        // Reset the toss animation
        m_cardSkeleton.Initialize(true);
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_cardSkeleton.AnimationState.TimeScale = 0;

        // Do one time shadow card tosser reset
        m_shadowCardSkeleton.Initialize(true);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
        m_shadowCardSkeleton.AnimationState.TimeScale = 0;
        GetBoneReferences();

        m_rotOffsetBone.Rotation = 0;

        // Hide cards
        m_cardSkeleton.gameObject.SetActive(false);
        m_rotOffsetShadowBone.Rotation = 0;
        m_shadowCardSkeleton.gameObject.SetActive(false);
        // Cleared after TossCount has already copied it into the success flag.
        m_insideHatShot = false;

        // Starts the slider routine only when none is recorded.
        if (m_progressSliderRoutine == null)
        {
            m_progressSliderRoutine = ProgressBar();
            StartCoroutine(m_progressSliderRoutine);
        }

        m_landSfx.Ref()?.Play();
    }

    /// <summary>
    /// Gamepad aim: the stick vector is the pull, so its length sets the force and the card is sent
    /// the opposite way.
    /// </summary>
    private void Toss(Vector2 pos)
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (!m_allowInput)
        {
            return;
        }

        //Allow keyboard.
        m_controllerPreventButtonVar.value = false;

        // After a gamepad throw the stick must drop below 0.1 before aim resumes; held input is
        // ignored until then.
        if (m_controllerReset && m_tossComplete)
        {
            if (pos.magnitude < 0.1f)
            {
                m_controllerReset = false;
            }
            else
            {
                return;
            }
        }

        Vector2 direction = pos.normalized;

        SlingVariableSettings(pos, out float scaleToUse, out float power);
        m_angleBone.ScaleX = scaleToUse;
        m_angleShadowBone.ScaleX = scaleToUse;
        m_cardForce = power;
        m_valueChanged = true;
        int layer = CardLayer(power);
        m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = (layer == -100 ? 2 : layer);

        m_tossPower = -direction * power;
    }
    /// <summary>
    /// Records where a pointer drag starts; a zero pointer position is not accepted as a start
    /// point on mouse input.
    /// </summary>
    private void OnBeginDrag(Vector2 pos)
    {
        if (m_waitingForTechPhaseBarrier)
        {
            return;
        }

        if (m_hasBegunDrag)
        {
            return;
        }

        if (!m_allowInput)
        {
            TossBegin();
        }

        if (!m_controllerInputDevice && pos == Vector2.zero)
        {
            return;
        }

        m_hasBegunDrag = true;
        m_touchStartPos = pos;
    }

    /// <summary>
    /// Pointer aim: the pull runs from the drag start to the current position, and the toss
    /// direction is its reverse.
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

        if (!m_controllerInputDevice && m_touchStartPos == Vector2.zero)
        {
            return;
        }

        if (!m_allowInput)
        {
            return;
        }

        Vector2 toPos = pos - m_touchStartPos;
        Vector2 direction = toPos.normalized;

        SlingVariableSettings(pos, out float scale, out float force);
        m_angleBone.ScaleX = scale;
        m_angleShadowBone.ScaleX = scale;

        int layer = CardLayer(force);
        m_cardSkeleton.GetComponent<MeshRenderer>().sortingOrder = (layer == -100 ? 2 : layer);

        m_cardForce = force;
        m_valueChanged = true;
        if (m_displayDebugUI)
        {
            m_forceText.text = "Force: " + force + " | Scale: " + scale;
            m_layerText.text = "Layer: " + (layer == -100 ? 2 : layer);
        }

        m_tossPower = -direction * force;

    }

    /// <summary>
    /// Works out force and sling length from the pull. The stick gives magnitude times 100, so 0.5
    /// gives 50; the pointer gives min force plus a quarter of the drag distance, so min 20 and 160
    /// units gives 60. Force is then clamped to the min-max range, and scale is force/100 times
    /// m_maxScale, raised to m_minScale.
    /// </summary>
    private void SlingVariableSettings(Vector2 pos, out float scale, out float force)
    {
        Vector2 toPosition = pos - m_touchStartPos;
        force = m_controllerInputDevice ? (pos.magnitude * 100) : m_minTossForce + (toPosition.magnitude / 4);

        if (m_useDebugPowerOverride)
        {
            force = m_debugForcePower;
        }

        if (force < m_minTossForce)
        {
            force = m_minTossForce;
        }

        if (force > m_maxTossForce)
        {
            force = m_maxTossForce;
        }

        scale = (force / 100) * m_maxScale;
        if (scale < m_minScale)
        {
            scale = m_minScale;
        }
    }

    /// <summary>
    /// On release, a drag that began while input is open gets a random spin and goes through
    /// TossBegin.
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
            float randRot = UnityEngine.Random.Range(0f, 359f);
            m_rotOffsetBone.Rotation = randRot;
            m_rotOffsetShadowBone.Rotation = randRot;
            TossBegin();
        }
    }

    /// <summary>
    /// Locks the buttons, stops the charge pose and hands over to AfterDoPhase to finish.
    /// </summary>
    public void EndTechnique()
    {
        m_controllerPreventButtonVar.value = true;
        preventRightButtonDisplayVar.value = true;
        if (m_tossAnimationRoutine != null)
        {
            StopCoroutine(m_tossAnimationRoutine);
            m_tossAnimationRoutine = null;
        }
        StartCoroutine(AfterDoPhase());
    }

    /// <summary>
    /// Lets any running start or release animation finish, plays the stop animation only if the
    /// sequence had started, then waits for the end phase before disabling the component.
    /// </summary>
    private IEnumerator AfterDoPhase()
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
            var anim = m_playerAnimState.SetAnimation(0, m_playerStopAnim, false);
            yield return new WaitForSpineAnimationComplete(anim);
        }

        yield return techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    /// <summary>
    /// Only the angle and rotation-offset bones are looked up on the shadow skeleton; the card and
    /// tilt bones come from the main card.
    /// </summary>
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
    /// Returns the layer of the first rule whose range holds the force, or -100 if none does.
    /// Example: rules (0,40] and (40,70] give the first for 40 and the second for 40.5.
    /// </summary>
    private int CardLayer(float force)
    {
        foreach (CardSettings cardSetting in m_cardSettingRules)
        {
            if (force > cardSetting.minForce && force <= cardSetting.maxForce)
            {
                return cardSetting.layer;
            }
        }
        return -100;
    }

    private void SetCardAnimation(float force)
    {
        // First one that matches is the rule
        foreach (CardSettings cardSetting in m_cardSettingRules)
        {
            if (force > cardSetting.minForce && force <= cardSetting.maxForce)
            {
                // Random miss angles apply only to bands that neither land in the hat nor set
                // their own angle.
                m_failedShotAddRandomAngle = !cardSetting.insideHatShot && !cardSetting.manualAngleOverride;
                m_insideHatShot = cardSetting.insideHatShot;

                m_manualAngleOverride = cardSetting.manualAngleOverride;
                m_manualAngle = cardSetting.manualAngle;

                m_cardSkeleton.AnimationState.SetAnimation(0, cardSetting.hasSpecialAnim ? cardSetting.specialAnimation : m_shotAnim, false);
                m_shadowCardSkeleton.AnimationState.SetAnimation(0, cardSetting.hasSpecialAnim ? cardSetting.specialShadowAnimation : m_shadowShotAnim, false);
                return;
            }
        }
        // Not in your rules? Play default
        m_failedShotAddRandomAngle = true;
        m_insideHatShot = false;
        m_manualAngleOverride = false;
        m_cardSkeleton.AnimationState.SetAnimation(0, m_shotAnim, false);
        m_shadowCardSkeleton.AnimationState.SetAnimation(0, m_shadowShotAnim, false);
    }
    // Checking for std and high scores
    private void UpdateUIText()
    {
        // The best score is only ever raised, never lowered, so it carries over between runs.
        if (m_streakVariable.value > m_highestScoreVariable.value)
        {
            m_highestScoreVariable.value = m_streakVariable.value;
        }

        m_inHatScore.text = m_streakVariable.value.ToString();
        m_highestScore.text = m_highestScoreVariable.value.ToString();
    }

    #region Game Engine Events

    /// <summary>
    /// Only the exit event is registered, and any raised event ends the technique.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        EndTechnique();
    }
    #endregion
    #endregion
}
