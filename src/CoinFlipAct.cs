/*
 * Runs a coin-flip minigame on a Spine skeleton. Run resets the coin, skin and UI, then either
 * plays the scripted Preview or chains three coroutines: SideSelection, RhythmSequence and
 * CoinToss, each starting the next when it ends. The player first toggles heads or tails by swipe,
 * stick or d-pad and confirms. Then a slider and the swing animation oscillate, and the player
 * must stop them inside a shrinking correct zone. Input handlers only write shared fields such as
 * m_inputPosition and the button flags, which the coroutines poll each frame. The outcome goes to
 * the results BoolVar and the feedback labels, and then the component disables itself.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using Spine.Unity;
using UnityEngine.UI;
using DG.Tweening;
using Spine;
using Interactions;
using Fentafen.Localisation;
using UnityEngine.InputSystem;
using Spine.Unity.AttachmentTools;

public class CoinFlipAct : Technique
{
    private const int SWIPE_COUNT = 4;
    public override string TechniqueName => "CoinFlip";
    /// <summary>
    /// Shortcut to the coin skeleton's animation state. Every animation in this class plays on
    /// track 0, so each SetAnimation replaces the one before it.
    /// </summary>
    private AnimationState m_coinAnimState => m_coinSkeleton.AnimationState;

    [InspectorButton("DebugRun")]
    [SerializeField] private CoinFlipSettings m_settings;
    [SerializeField] private bool m_overrideSkin;
    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_coinSkeleton;
    [Header("Skins")]
    [SerializeField][SpineSkin(dataField: "m_coinSkeleton")] private string m_handSkin;
    [Header("Interactions")]
    [SerializeField] private InteractionController m_pressUIInteraction;
    [SerializeField] private Interaction m_pressInteraction;
    [Header("Other Settings/References")]
    [SerializeField] private bool m_previewMode;
    public bool PreviewMode { get => m_previewMode; set => m_previewMode = value; }
    [SerializeField] private bool m_tutorialMode;
    public bool TutorialMode { get => m_tutorialMode; set => m_tutorialMode = value; }
    [SerializeField] private bool m_debugWantsHeads;
    [SerializeField] private int m_round;
    /// <summary>
    /// Captured in _OnEnable from the active input scheme. It decides both which handlers are
    /// subscribed and which input branch the coroutines poll. _OnDisable reads it again, so it
    /// removes exactly the set that was added.
    /// </summary>
    private bool m_controllerInputDevice;
    [Header("UI Elements")]
    [SerializeField] private GameObject m_sideSelectionGo;
    [SerializeField] private TextMeshProUGUI m_sideTextDisplay;
    [SerializeField] private LocalisedText m_sideText;
    [SerializeField] private Image m_sideSelectionArrow;
    [SerializeField] private RectTransform m_correctAreaImage;
    [SerializeField] private GameObject m_slideGo;
    [SerializeField] private Slider m_movementSlider;
    [SerializeField] private GameObject m_controllerInstructions;
    [Space]
    [SerializeField] private GameObject m_correctFeedbackLabel;
    [SerializeField] private GameObject m_incorrectFeedbackLabel;

    /// <summary>
    /// m_wantsHeads is the side the caller needs, m_currentSelectionHeads is the side the player
    /// picked, and m_goodToss records whether the timing press landed in a correct zone. CoinToss
    /// uses all three to decide the result.
    /// </summary>
    private bool m_wantsHeads, m_currentSelectionHeads, m_goodToss;
    /// <summary>
    /// m_correctZoneSize is a half-width in slider units (0 to 1) around 0, 0.5 and 1.
    /// RhythmSequence tweens it down while the player is timing.
    /// </summary>
    private float m_animationSpeed, m_correctZoneSize, m_sliderHeight;
    /// <summary>
    /// Chosen by SetGoodAnim or SetBadAnim and played by CoinToss.
    /// </summary>
    private string m_finalTossAnimationName;

    private Skin m_playerSkin;

    /// <summary>
    /// Each d-pad flag is true from the performed callback until the canceled callback, so it reads
    /// as a held button rather than a single press.
    /// </summary>
    private bool m_dpadNorthButtonPress = false;
    private bool m_dpadSouthButtonPress = false;
    private bool m_dpadWestButtonPress = false;
    private bool m_dpadEastButtonPress = false;

    private GameplayInputActions m_inputActions;
    /// <summary>
    /// Stick or pointer vector written by OnPointerInteractionPerformed. Only the controller branch
    /// of SideSelection reads it.
    /// </summary>
    private Vector2 m_inputPosition;
    /// <summary>
    /// Set by the validate button and cleared by whichever coroutine reads it, so one press
    /// confirms only one step.
    /// </summary>
    private bool m_controllerValidatePress;

    private void DebugRun() => Run(m_debugWantsHeads, m_round);

    protected override void _OnEnable()
    {
        base._OnEnable();

        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // Gamepad mode listens to the controller pointer action, the validate button and all four
        // d-pad directions. Pointer mode listens only to the plain pointer action.
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;

            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        else m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        // The removals below mirror the subscriptions in _OnEnable branch by branch, so each
        // handler added there is removed once.
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started -= OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled -= OnValidateBindingCanceled;

            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
        else m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
    }

    /// <summary>
    /// Caches the shared action set that _OnEnable and _OnDisable subscribe to. It must be set
    /// before those run.
    /// </summary>
    private void Awake() => m_inputActions = InputManager.Instance.GameplayInputActions;

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx) => m_inputPosition = ctx.ReadValue<Vector2>();
    /// <summary>
    /// Stores the button state when the press starts. The canceled handler below clears it on
    /// release.
    /// </summary>
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx) => m_controllerValidatePress = ctx.ReadValueAsButton();
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx) => m_controllerValidatePress = false;
    private void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    private void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    private void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    private void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;
    private void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    private void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    private void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    private void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;

    /// <summary>
    /// Starts one coin-flip attempt. wantsHeads is the side that counts as success, and round picks
    /// the per-round speed and zone size. When result is not null, it receives the outcome in
    /// CoinToss.
    /// </summary>
    public void Run(bool wantsHeads, int round = 0, BoolVar result = null)
    {
        enabled = true;

        // Ends any coroutine from an earlier run, including the endless TextRoutine, so a new call
        // restarts from a clean state.
        StopAllCoroutines();
        // Stored on the shared settings asset, so the latest Run call decides where the result is
        // written.
        m_settings.m_resultsVar = result;
        m_wantsHeads = wantsHeads;

        m_coinSkeleton.Initialize(true);

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_coinSkeleton.Skeleton);

        // Builds a fresh skin each run from the hand skin plus either the settings' override skin
        // or the player's character skin, so attachments from an earlier run do not linger.
        m_coinSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        SkinUtilities.AddAttachments(m_coinSkeleton.Skeleton.Skin, m_coinSkeleton.Skeleton.Data.FindSkin(m_handSkin));
        SkinUtilities.AddAttachments(m_coinSkeleton.Skeleton.Skin, m_overrideSkin ? m_coinSkeleton.Skeleton.Data.FindSkin(m_settings.m_dAlambertSkin) : m_playerSkin);

        // Resets the slots so attachments from the newly combined skin are shown, then applies the
        // current animation state to the skeleton.
        m_coinSkeleton.Skeleton.SetSlotsToSetupPose();

        m_coinAnimState.Apply(m_coinSkeleton.Skeleton);
        m_currentSelectionHeads = false;
        m_goodToss = false;

        m_settings.tutorialPromptController.value = "";

        m_pressUIInteraction.FlushState();
        m_pressUIInteraction.Deactivate();
        m_pressInteraction.Deactivate();

        m_correctFeedbackLabel.SetActive(false);
        m_incorrectFeedbackLabel.SetActive(false);

        // A negative round is logged and treated as round 0.
        if (round < 0)
        {
            Debug.LogError("Invalid round index in CoinFlipAct");
            round = 0;
        }

        m_sideTextDisplay.gameObject.SetActive(false);
        m_sideSelectionArrow.enabled = false;
        m_slideGo.SetActive(false);
        // Rounds past the end of a per-round array reuse its last entry. For example, with three
        // speeds, round 5 reads index 2. Each such array needs at least one entry.
        m_animationSpeed = m_settings.m_minimumMoveSpeed[round < m_settings.m_minimumMoveSpeed.Length ? round : m_settings.m_minimumMoveSpeed.Length - 1];
        m_movementSlider.value = 0f;

        // Preview mode skips sizing the zone and all input, and plays the scripted sequence
        // instead.
        if (PreviewMode)
        {
            StartCoroutine(Preview());

            return;
        }

        m_correctZoneSize = m_settings.m_initialCorrectZoneArea[round < m_settings.m_initialCorrectZoneArea.Length ? round : m_settings.m_initialCorrectZoneArea.Length - 1];
        m_sliderHeight =  m_movementSlider.gameObject.GetComponent<RectTransform>().sizeDelta.y;

        // The zone image is sized from the slider's height h and zone size z. The offset is h -
        // (h/2 + h*z), which equals h/2 - h*z, and it is applied at both top and bottom. This
        // leaves a centred band 2*h*z tall. With h = 400 and z = 0.1, the offset is 160 and the
        // band is 80 tall, inset 20 on each side horizontally.
        float scaledPercentage = m_sliderHeight * m_correctZoneSize;
        float scaledOffset = m_sliderHeight - (m_sliderHeight / 2f + scaledPercentage);

        m_correctAreaImage.offsetMin = new Vector2(20f, scaledOffset);
        m_correctAreaImage.offsetMax = new Vector2(-20f, -scaledOffset);

        m_slideGo.SetActive(false);
        m_controllerInstructions.SetActive(false);

        StartCoroutine(SideSelection());
    }

    /// <summary>
    /// Scripted demo: tails idle, then tails swing, then a bad tails spin. Each step is held until
    /// the phase controller reports the named phase completed. The spin starts only after the
    /// bad-spin event fires on the coin's animation state.
    /// </summary>
    private IEnumerator Preview()
    {
        m_controllerInstructions.SetActive(false);
        m_coinAnimState.SetAnimation(0, m_settings.m_tailsSetAnim, true);

        yield return m_settings.techPhaseController.CompletedPhase("start");

        m_coinAnimState.SetAnimation(0, m_settings.m_tailsSwingAnim, true);

        yield return m_settings.techPhaseController.CompletedPhase("swinging");

        yield return new WaitForSpineEvent(m_coinAnimState, m_settings.m_tailsBadSpinEvent, true);

        var coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_tailsBadSpinAnim, false);
        yield return new WaitForSpineAnimationComplete(coinTrack);

        yield return new WaitForSeconds(1f);

        yield return m_settings.techPhaseController.CompletedPhase("flip");

        enabled = false;
    }

    /// <summary>
    /// Lets the player toggle heads or tails until they confirm. In gamepad mode, a horizontal
    /// stick push or left/right d-pad toggles and the validate button confirms. In pointer mode, a
    /// horizontal scroll beyond 2 toggles and a press on the UI interaction confirms. Confirming
    /// starts RhythmSequence.
    /// </summary>
    private IEnumerator SideSelection()
    {
        m_sideTextDisplay.gameObject.SetActive(true);
        m_sideText.SetText(m_currentSelectionHeads ? "COINFLIP_HEADS" : "COINFLIP_TAILS");
        m_sideSelectionArrow.enabled = true;

        bool switchSide = false;
        TrackEntry coinTrack;
        if (m_currentSelectionHeads)
        {
            coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_headsSetAnim, true);
            m_sideText.SetText("COINFLIP_HEADS");
        }
        else
        {
            coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_tailsSetAnim, true);
            m_sideText.SetText("COINFLIP_TAILS");
        }

        if (!m_controllerInputDevice) 
        {
            m_pressInteraction.ActivateScrolled(7, 7, -4, -4, true);
        }
        
        m_pressUIInteraction.Activate(InteractionFlags.Pressed);

        m_settings.tutorialPromptController.value = TutorialMode ? "swipe" : "";
        bool inputPress = false;
        // inputPress latches after a controller toggle, so a held stick or d-pad switches only
        // once. tutorial tracks whether the first switch has happened yet.
        bool tutorial = true;

        StartCoroutine(TextRoutine());

        while(true)
        {
            if (m_controllerInputDevice)
            {
                if (m_controllerValidatePress) 
                {
                    m_controllerValidatePress = false;
                    break;
                }                    

                if (!inputPress)
                {
                    // A push counts only when x exceeds 0.15 while y stays under 0.15, so diagonal
                    // pushes are ignored. For example, (0.6, 0.1) toggles but (0.6, 0.4) does not.
                    if ((Mathf.Abs(m_inputPosition.x) > 0.15f && Mathf.Abs(m_inputPosition.y) < 0.15f) || (m_dpadWestButtonPress || m_dpadEastButtonPress)) 
                    {
                        inputPress = true;
                        switchSide = true;
                    }
                }
                
                // The latch reopens only once the stick is back inside 0.15 on both axes and
                // neither side d-pad button is held.
                if (Mathf.Abs(m_inputPosition.x) < 0.15f && Mathf.Abs(m_inputPosition.y) < 0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress) inputPress = false;

            }
            else
            {
                if (m_pressUIInteraction.HasPressed)
                {
                    m_pressUIInteraction.Deactivate();
                    break;
                }

                if (m_pressInteraction.isActive && Mathf.Abs(m_pressInteraction.x) > 2f)
                {
                    switchSide = true;
                    // The scroll interaction is deactivated after a switch and re-armed after the
                    // switch animation below, so one swipe toggles once.
                    m_pressInteraction.Deactivate();
                }
            }

            if (switchSide)
            {
                m_pressInteraction.Deactivate();
                m_settings.tutorialPromptController.value = "";
                // In tutorial mode, the first switch replaces the swipe prompt with the tap
                // prompt. Later switches leave the prompt empty.
                if(tutorial)
                {
                    tutorial = false;
                    m_settings.tutorialPromptController.value = TutorialMode ? "tap" : "";
                }

                switchSide = false;

                m_currentSelectionHeads = !m_currentSelectionHeads;

                // The coroutine waits for the switch animation to finish before showing the new
                // side. Input is not polled during that wait.
                coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_switchAnim, false);
                yield return new WaitForSpineAnimationComplete(coinTrack);

                if (m_currentSelectionHeads)
                {
                    coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_headsSetAnim, true);
                    m_sideText.SetText("COINFLIP_HEADS");
                }
                else
                {
                    coinTrack = m_coinAnimState.SetAnimation(0, m_settings.m_tailsSetAnim, true);
                    m_sideText.SetText("COINFLIP_TAILS");
                }

                if (!m_controllerInputDevice)
                {
                    m_pressInteraction.ActivateScrolled(7, 7, -4, -4, true);
                }
                
                // Re-activated only when it is not already active, since the confirm interaction
                // stays armed across switches.
                if(!m_pressUIInteraction.IsActive) m_pressUIInteraction.Activate(InteractionFlags.Pressed);
            }

            yield return null;
        }
        
        m_settings.tutorialPromptController.value = "";
        m_pressUIInteraction.FlushState();
        m_pressUIInteraction.Deactivate();
        m_pressInteraction.Deactivate();

        StartCoroutine(RhythmSequence());
    }

    /// <summary>
    /// Bobs the side selection object between the upper and lower offsets, one second each way. It
    /// never ends on its own; Run's StopAllCoroutines stops it.
    /// </summary>
    private IEnumerator TextRoutine()
    {
        bool up = true;
        while (true)
        {
            m_sideSelectionGo.GetComponent<RectTransform>().DOLocalMoveY(up ? m_settings.m_upperSelectionMovement : m_settings.m_lowerSelectionMovement, 1f);
            up = !up;
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Timing phase. The chosen side's swing animation is frozen with TimeScale 0 and scrubbed by
    /// hand, so its position tracks movementValue as it runs from 0 to 1 and wraps back to 0. The
    /// slider shows the same value through the settings curve. A confirm press while movementValue
    /// lies in a correct zone counts as good, otherwise as bad, and CoinToss follows either way.
    /// </summary>
    private IEnumerator RhythmSequence()
    {
        m_sideTextDisplay.gameObject.SetActive(false);
        m_sideSelectionArrow.enabled = false;
        m_slideGo.SetActive(true);
        var coinTrack = m_coinAnimState.SetAnimation(0, m_currentSelectionHeads ? m_settings.m_headsSwingAnim : m_settings.m_tailsSwingAnim, false);
        coinTrack.TimeScale = 0f;

        // step is the animation's length, so TrackTime = movementValue * step maps 0..1 onto the
        // whole swing.
        float step = coinTrack.AnimationEnd;
        float movementValue = 0f;

        if (!m_controllerInputDevice) m_pressInteraction.Activate(InteractionType.Pressed);
        else if (!m_previewMode) m_controllerInstructions.SetActive(true);

        // Delay in seconds between the timing press and the start of CoinToss.
        float waitTime = 0.5f;

        // Target offset for the smallest zone, computed the same way as in Run. The three tweens
        // shrink the zone value and its image together over m_decrementTime seconds.
        float sliderHeight = m_movementSlider.gameObject.GetComponent<RectTransform>().sizeDelta.y;
        float scaledPercentage = sliderHeight * m_settings.m_minimumCorrectZoneArea;
        float scaledOffset = sliderHeight - (sliderHeight / 2f + scaledPercentage);

        Tween sizeTween = DOTween.To(() => { return m_correctZoneSize; }, x => m_correctZoneSize = x, m_settings.m_minimumCorrectZoneArea, m_settings.m_decrementTime);
        Tween upperTween = DOTween.To(() => { return m_correctAreaImage.offsetMin; }, x => m_correctAreaImage.offsetMin = x, new Vector2(m_correctAreaImage.offsetMin.x, scaledOffset), m_settings.m_decrementTime);
        Tween lowerTween = DOTween.To(() => { return m_correctAreaImage.offsetMax; }, x => m_correctAreaImage.offsetMax = x, new Vector2(m_correctAreaImage.offsetMax.x, -scaledOffset), m_settings.m_decrementTime);
        
        while(true)
        {
            // Each time movementValue reaches 1, it wraps to 0 and the speed grows by
            // m_speedUpIncrement, capped at m_maximumMoveSpeed. The else branch runs on the first
            // frame, while movementValue is still 0, so the speed is raised once before any
            // movement.
            if (movementValue >= 1f)
            {
                movementValue = 0f;
                m_animationSpeed += m_settings.m_speedUpIncrement;
                if (m_animationSpeed >= m_settings.m_maximumMoveSpeed) m_animationSpeed = m_settings.m_maximumMoveSpeed;
            }
            else if (movementValue <= 0f)
            {
                movementValue = 0f;
                m_animationSpeed += m_settings.m_speedUpIncrement;
                if (m_animationSpeed >= m_settings.m_maximumMoveSpeed) m_animationSpeed = m_settings.m_maximumMoveSpeed;
            }

            if (m_controllerInputDevice)
            {
                if (m_controllerValidatePress)
                {
                    m_controllerInstructions.SetActive(false);
                    m_controllerValidatePress = false;
                    // With zone size z, the correct zones are [0, z], [0.5 - z, 0.5 + z] and [1 -
                    // z, 1]. With z = 0.1, a press at 0.45 is good and one at 0.3 is bad.
                    if (movementValue >= 0f && movementValue <= m_correctZoneSize || 
                                    (movementValue >= 0.5f - m_correctZoneSize && movementValue <= 0.5f + m_correctZoneSize) || 
                                    (movementValue >= 1f - m_correctZoneSize && movementValue <= 1f))
                    {
                        SetGoodAnim(movementValue);
                        yield return new WaitForSeconds(waitTime);
                        break;
                    }
                    else
                    {
                        SetBadAnim(movementValue);
                        yield return new WaitForSeconds(waitTime);
                        break;
                    }
                }
            }
            else
            {
                // In pointer mode, the press counts only after both the press and its release have
                // been seen.
                if (m_pressInteraction.isActive && m_pressInteraction.hasPressed && m_pressInteraction.hasReleased)
                {
                    m_pressInteraction.Deactivate();
                    if (movementValue >= 0f && movementValue <= m_correctZoneSize || 
                                    (movementValue >= 0.5f - m_correctZoneSize && movementValue <= 0.5f + m_correctZoneSize) ||
                                    (movementValue >= 1f - m_correctZoneSize && movementValue <= 1f))
                    {
                        SetGoodAnim(movementValue);
                        yield return new WaitForSeconds(waitTime);
                        break;
                    }
                    else
                    {
                        SetBadAnim(movementValue);
                        yield return new WaitForSeconds(waitTime);
                        break;
                    }
                }
            }

            // The slider is set from the same movementValue the press was judged against this
            // frame, and the value advances afterwards.
            m_movementSlider.value = m_settings.m_coinAnimationCurve.Evaluate(movementValue);
            movementValue += Time.deltaTime * m_animationSpeed;
            coinTrack.TrackTime = movementValue * step;
            yield return null;
        }

        // Kills any zone tweens still running, so they stop changing the zone once the timing
        // phase is over.
        sizeTween.Kill();
        upperTween.Kill();
        lowerTween.Kill();

        m_slideGo.SetActive(false);
        m_controllerInstructions.SetActive(false);
        m_movementSlider.value = 0f;
        
        StartCoroutine(CoinToss());
    }

    /// <summary>
    /// A bad toss plays the bad spin for the side opposite m_wantsHeads, whatever side the player
    /// selected.
    /// </summary>
    private void SetBadAnim(float value)
    {
        m_goodToss = false;
        m_finalTossAnimationName = m_wantsHeads ? m_settings.m_tailsBadSpinAnim : m_settings.m_headsBadSpinAnim;
    }

    /// <summary>
    /// Called only with a value inside a correct zone. Within 0.025 of 0, 0.5 or 1, the selected
    /// side's perfect animation plays; otherwise its good animation plays. For example, 0.49 is
    /// perfect and 0.45 is good.
    /// </summary>
    private void SetGoodAnim(float value)
    {
        m_goodToss = true;
        if ((value >= 0f && value <= 0.025f) ||
            (value >= 0.475f && value <= 0.525f) ||
            (value >= 0.975f && value <= 1f))
        {
            if (m_currentSelectionHeads) m_finalTossAnimationName = m_settings.m_headsPerfectAnim;
            else m_finalTossAnimationName = m_settings.m_tailsPerfectAnim;
        }
        else
        {
            if (m_currentSelectionHeads) m_finalTossAnimationName = m_settings.m_headsGoodAnim;
            else m_finalTossAnimationName = m_settings.m_tailsGoodAnim;
        }
    }

    private IEnumerator CoinToss()
    {
        // Plays the chosen toss and waits for it to complete before reporting the outcome.
        var coinTrack = m_coinAnimState.SetAnimation(0, m_finalTossAnimationName, false);
        yield return new WaitForSpineAnimationComplete(coinTrack);

        if (m_settings.m_resultsVar != null)
        {
            // Success needs both a good toss and the selected side matching the wanted side. For
            // example, wanting heads, selecting tails and timing well still gives false.
            if (m_wantsHeads == m_currentSelectionHeads && m_goodToss) m_settings.m_resultsVar.value = true;
            else m_settings.m_resultsVar.value = false;
        }
        if (m_wantsHeads == m_currentSelectionHeads && m_goodToss) m_correctFeedbackLabel.SetActive(true);
        else m_incorrectFeedbackLabel.SetActive(true);

        // The feedback label stays visible for 1.7 seconds before the failure check and
        // self-disable.
        yield return new WaitForSeconds(1.7f);

        // The failed-technique flag is raised only on a bad toss, and only changed from false to
        // true. A good toss on the wrong side leaves it untouched.
        if (!m_goodToss && failedTechniqueVar != null && failedTechniqueVar.value == false) failedTechniqueVar.value = true;

        enabled = false;
    }
}
