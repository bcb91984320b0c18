/*
 * Runs an interactive false-cut card technique in which the player traces a required gesture over
 * a ring of interaction points and a centre point, using a pointer or a gamepad stick or d-pad,
 * while Spine hand animations play in parts. Run resets all state, picks the gesture (random, or
 * the one matching a requested cut type) and starts either the PreviewCut or the Gestures
 * coroutine. Gestures shows the pattern, waits for first input, then polls each frame:
 * SelectInteractionPoint records points and extends the trail line, and CompleteGesturePart queues
 * a part animation whenever the selection count reaches an animationProgressPoint, restarting
 * PlayAnimation to drain the queue. When the attempt ends, CompleteAnimations plays any remaining
 * parts, raises feedback, writes the performed cut type and reports a named phase to the phase
 * controller. The input callbacks only write fields that these coroutines poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;

public class FalseCutAct : Technique
{ 
    /// <summary>
    /// m_settings supplies every animation name, sprite, colour, timing, suspicion amount, the
    /// gesture list and the phase controller used below; the attribute points at DebugRun on this
    /// type.
    /// </summary>
    [InspectorButton("DebugRun", typeof(FalseCutAct), false, null, false, null)]
    [SerializeField] FalseCutSettings m_settings = default;

    [Header("Skeletons")]
    [SerializeField] SkeletonAnimation m_handsSkeleton = default;

    [Header("Interactions")]
    [SerializeField] GameObject         m_interactionHolder = default;
    [SerializeField] GameObject         m_interactionUIHolder = default;
    /// <summary>
    /// m_interactions, m_interactionPoints and the values in a gesture's gestureOrder share one
    /// index space: the same index i picks the touch area, the visual marker and the expected step.
    /// The arrays must therefore be parallel and long enough for every index in gestureOrder and
    /// for the controller mapping in Gestures.
    /// </summary>
    [SerializeField] Interaction[]      m_interactions = default;
    [SerializeField] InteractionSelected[]     m_interactionPoints = default;
    /// <summary>
    /// The centre touch area; trail drawing is anchored here in controller mode and when the
    /// pointer touches it first.
    /// </summary>
    [SerializeField] Interaction        m_interaction_centre = default;
    [SerializeField] InteractionSelected              m_interactionCentralPoint = default;
    [SerializeField] Image[]            m_interactionPointsImage = default;
    [SerializeField] Image              m_gradientImage = default;

    [SerializeField] private bool m_tutorial = false;
    [SerializeField] private bool m_preview = false;
    /// <summary>
    /// Positions 0 and 1 of the trail start as anchors. Each selected point pins the current last
    /// position and appends a new one, so the final position is a live end that follows the pointer
    /// and is dropped when the attempt ends.
    /// </summary>
    [SerializeField] private LineRenderer m_trailLine;    
    [SerializeField] private SpriteRenderer iconSprite;

    public override string TechniqueName => "FalseCut";
    /// <summary>
    /// Tutorial and Preview are read by Run and Gestures, so callers set them before calling Run.
    /// </summary>
    public bool Tutorial { get => m_tutorial; set => m_tutorial = value; } 
    public bool Preview { get => m_preview; set => m_preview = value; } 
    /// <summary>
    /// Trail positions all use z = -1, matching the NewZ(-1f) and z assignments elsewhere, so every
    /// segment sits at the same depth.
    /// </summary>
    static readonly Vector3 CentrePosition = new Vector3(20,10.7f,-1);

    /// <summary>
    /// The last entry started on track 0; PlayAnimation and CompleteAnimations wait on it so a new
    /// part does not cut off the one still playing.
    /// </summary>
    TrackEntry      m_handsTrack = null;
    Spine.AnimationState  m_handsAnimState => m_handsSkeleton.AnimationState;
    
    CardsVar        m_cards = default;

    /// <summary>
    /// Indices already selected in this attempt; a point in this list cannot be selected again.
    /// </summary>
    List<int>       m_interactionOrder = default;
    /// <summary>
    /// Pending animation names, filled by CompleteGesturePart and CompleteAnimations and drained
    /// front first.
    /// </summary>
    List<string>    m_animationQue = default;
    /// <summary>
    /// How many gesture parts have been queued; it is the part index passed to AnimationName and
    /// the starting point for the parts CompleteAnimations adds.
    /// </summary>
    int             m_completedPartIndex = default;

    /// <summary>
    /// Set when the first selected point is not gestureOrder[0]; this leads to the honest-cut
    /// animation, the not-enough feedback and a deck shuffle.
    /// </summary>
    bool m_failedGesture = default;
    bool m_firstPoint = default;
    /// <summary>
    /// Set when any later selection differs from the expected step; the run still plays its parts
    /// but reports the mistake phase.
    /// </summary>
    bool m_messedUpGesture = default;
    /// <summary>
    /// Index of the trail position that the next selection appends; the live end is the position
    /// just before it.
    /// </summary>
    int m_pointIndex = default;
    bool m_centreTouched = default;
    bool m_allowTrailDraw = default;
    /// <summary>
    /// The index selected most recently, or -1 before any selection; it stops the same point from
    /// firing again right away.
    /// </summary>
    int m_lastInteractedSpot = default;
    int m_gestureCount = default;
    /// <summary>
    /// Set when the attempt ends by release, idle timeout or first-point failure.
    /// </summary>
    bool m_failedSequence = default;
    Gesture m_requiredGesture = default;

    IEnumerator     m_animationQueRoutine = null;
    IEnumerator     m_finalAnimationRoutine = null;

    Skin m_playerSkin = default;

    /// <summary>
    /// Captured once in _OnEnable from the active scheme; it chooses which callbacks are attached
    /// and which branch of Gestures runs, and _OnDisable reads the same flag so the detach matches
    /// the attach.
    /// </summary>
    bool m_controllerInputDevice = default;
    GameplayInputActions  m_inputActions = default;
    
    /// <summary>
    /// These fields are written only by the input callbacks and by Gestures, and read each frame by
    /// the coroutines.
    /// </summary>
    Vector2 m_inputPosition = default;
    bool m_inputPressed = default;
    bool m_dpadNorthButtonPress = default;
    bool m_dpadSouthButtonPress = default;
    bool m_dpadWestButtonPress = default;
    bool m_dpadEastButtonPress = default;

    protected override void _OnEnable()
    {
        base._OnEnable();

        // The scheme is sampled here, so a scheme change while the component stays enabled does
        // not switch input mode.
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // Pointer mode listens for position plus press and release; controller mode listens for
        // the stick value and the four d-pad directions. No button action writes m_inputPressed in
        // controller mode, so Gestures sets it itself on the first stick or d-pad input.
        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        } else {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;            
        }
    }

    protected override void _OnDisable()
    {
        base._OnDisable();

        // Removes exactly the handlers _OnEnable added for the same m_controllerInputDevice value.
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        } else {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;
            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;

            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;                 
        }

        // Clears the gesture icon that Run set.
        iconSprite.sprite = null;
    }

    void Awake()
    {
        // _OnEnable reads m_inputActions, so this cache must be filled before it runs.
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    private void OnPointerInteractionPerformed(CallbackContext ctx)
    {
        // In pointer mode this is a screen position that Gestures passes to ScreenToWorldPoint; in
        // controller mode it is a stick vector compared against 0.25 and 0.75 thresholds.
        m_inputPosition = ctx.ReadValue<Vector2>();
    }
    private void OnPointerPressPerformed(CallbackContext ctx)
    {
        // Pointer press state; releasing it while an attempt is running ends the attempt as a
        // failed sequence.
        m_inputPressed = ctx.ReadValueAsButton();
    }
    private void OnPointerPressCanceled(CallbackContext ctx)
    {
        m_inputPressed = false;
    }

    /// <summary>
    /// Each d-pad flag stays true while its direction is held; Gestures combines them into a vector
    /// whose components are -1, 0 or 1.
    /// </summary>
    private void OnDpadNorthBindingStarted(CallbackContext ctx) {
        m_dpadNorthButtonPress = true;
    }
    private void OnDpadSouthBindingStarted(CallbackContext ctx) {
        m_dpadSouthButtonPress = true;
    }
    private void OnDpadWestBindingStarted(CallbackContext ctx) {
        m_dpadWestButtonPress = true;
    }
    private void OnDpadEastBindingStarted(CallbackContext ctx) {
        m_dpadEastButtonPress = true;
    }
    private void OnDpadNorthBindingCanceled(CallbackContext ctx) {
        m_dpadNorthButtonPress = false;
    }
    private void OnDpadSouthBindingCanceled(CallbackContext ctx) {
        m_dpadSouthButtonPress = false;
    }
    private void OnDpadWestBindingCanceled(CallbackContext ctx) {
        m_dpadWestButtonPress = false;
    }
    private void OnDpadEastBindingCanceled(CallbackContext ctx) {
        m_dpadEastButtonPress = false;
    }

    public void DebugRun()
    {
        // Refreshes the test deck and starts a normal run with a random gesture.
        m_settings.m_testDeck.value.FreshDeck(true);
        Run(m_settings.m_testDeck, FalseCutType.None);
    }

    /// <summary>
    /// Entry point for a run: it resets all per-attempt state and visuals, picks the required
    /// gesture, applies the player skin, then starts PreviewCut or Gestures. Calling it again
    /// restarts cleanly because earlier coroutines are stopped first.
    /// </summary>
    public void Run( CardsVar deck, FalseCutType requiredCut = FalseCutType.None )
    {
        enabled = true;

        m_cards = deck;
        // Stops any coroutine from an earlier run before its fields are reset, so an old loop
        // cannot write into the new attempt.
        StopAllCoroutines();

        for (int i = 0; i < m_interactionPoints.Length; i++) {
            m_interactionPoints[i].Awake();
        }
        m_interactionCentralPoint.Awake();

        m_handsAnimState.ClearTracks();
        m_interactionOrder = new List<int>();
        m_animationQue = new List<string>();

        m_inputPressed = false;

        m_handsTrack = null;

        m_finalAnimationRoutine = null;
        m_animationQueRoutine = null;
        m_allowTrailDraw = false;

        // Hides the gradient quickly; GestureTutorial and GestureIndicator fade it back in while
        // they show the pattern.
        _ = m_gradientImage.DOFade(0, 0.1f);

        m_completedPartIndex = 0;
        // None picks at random from the settings list; otherwise the first gesture whose cutType
        // matches is used, and the icon stays empty when none matches.
        if (requiredCut == FalseCutType.None) {
            m_requiredGesture = RandomGesture();
        } else {
            m_requiredGesture = GetGestureForFalseCutType(requiredCut);
        }
        iconSprite.sprite = m_requiredGesture != null ? m_requiredGesture.icon : null;
        m_failedGesture = false;

        // After ResetTrail the line has positions 0 and 1, so 2 is the first index a selection
        // appends and position 1 is the live end.
        m_pointIndex = 2;

        m_centreTouched = false;
        m_failedSequence = false;
        m_messedUpGesture = false;

        m_gestureCount = 1;
        // -1 matches no point index, so the first selection is never blocked as a repeat.
        m_lastInteractedSpot = -1;

        ResetTrail();
        m_firstPoint = true;
        m_interactionHolder.SetActive(false);
        m_interactionUIHolder.SetActive(true);

        // The player's skin is applied and slots reset to the setup pose before the first
        // animation plays.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player",m_handsSkeleton.Skeleton);
        m_handsSkeleton.Skeleton.SetSkin(m_playerSkin);
        m_handsSkeleton.Skeleton.SetSlotsToSetupPose();
        m_handsAnimState.Apply(m_handsSkeleton.Skeleton);

        // In pointer mode each touch area is reset with Deactivate followed by Activate with no
        // interaction type; Gestures repeats this before play starts.
        if (!m_controllerInputDevice)
        {
            for (int i = 0; i < m_interactions.Length; i++)
            {
                m_interactions[i].Deactivate();
                m_interactions[i].Activate(InteractionType.None, false, false, false);
            }
            m_interaction_centre.Deactivate();
            m_interaction_centre.Activate(InteractionType.None, false, false, false);
        }

        // Preview shows the cut and tutorial only, with no input loop.
        if (Preview)
        {
            StartCoroutine(PreviewCut());
            return;
        }

        StartCoroutine(Gestures());
    }
    

    /// <summary>
    /// Queues the four BluffBottom parts back to back with the time scale at 0, so they hold still
    /// until the start-preview phase completes, while GestureTutorial loops the tutorial gesture.
    /// It then plays at normal speed, waits for the last part, reports preview and disables the
    /// component.
    /// </summary>
    IEnumerator PreviewCut()
    {
        StartCoroutine(GestureTutorial());
        m_handsAnimState.SetAnimation(0, m_settings.m_falseCutAnim_Part01, false);
        m_handsAnimState.AddAnimation(0, m_settings.m_falseCutAnim_Part02, false, 0f);
        m_handsAnimState.AddAnimation(0, m_settings.m_falseCutAnim_Part03, false, 0f);
        var lastEntry = m_handsAnimState.AddAnimation(0, m_settings.m_falseCutAnim_Part04, false, 0f);
        m_handsAnimState.TimeScale = 0f;

        yield return m_settings.techPhaseController.CompletedPhase("start-preview");

        m_handsAnimState.TimeScale = 1f;

        yield return new WaitForSpineAnimationComplete(lastEntry,false);

        yield return m_settings.techPhaseController.CompletedPhase("preview");

        enabled = false;
    }

    /// <summary>
    /// Hides the trail and collapses it to two positions at CentrePosition; this is the state the
    /// trail index logic in the rest of the class assumes when an attempt starts.
    /// </summary>
    void ResetTrail()
    {
        m_trailLine.enabled = false;
        m_trailLine.positionCount = 2;
        m_trailLine.SetPosition(0, CentrePosition);
        m_trailLine.SetPosition(1, CentrePosition);
    }

    /// <summary>
    /// Loops without end, once every cycle, through m_tutorialGesture with the AI sprites and
    /// colour. Each step grows the line by one position (trailIndex = 2 + i) and tweens it from the
    /// previous position to the target point. It only stops when the coroutine is stopped by
    /// Gestures or by StopAllCoroutines in Run.
    /// </summary>
    IEnumerator GestureTutorial()
    {
        m_interactionHolder.SetActive(true);
        m_trailLine.enabled = true;
        _ = m_gradientImage.DOFade(1, 0.1f);

        while(true)
        {
            yield return new WaitForSeconds(0.5f);

            for (int i = 0; i < m_interactionPointsImage.Length; i++) {
                m_interactionPointsImage[i].sprite = m_settings.m_aiPointSprite;
            }
            m_trailLine.endColor = m_settings.m_aiSelectionColor;
            m_trailLine.startColor = m_settings.m_aiSelectionColor;

            for (int i=0; i<m_settings.m_tutorialGesture.gestureOrder.Count; i++)
            {
                int point = m_settings.m_tutorialGesture.gestureOrder[i];
                int trailIndex = 2+i;

                m_trailLine.positionCount++;
                Vector3 start = m_trailLine.GetPosition(trailIndex-1);
                Vector3 end = m_interactions[point].transform.position.NewZ(-1f);

                bool crossedMid = false;

                // time is the fraction of m_tutorialPointTime elapsed since st; with 0.4 s per
                // point, a frame 0.2 s in puts the end halfway. The loop exits once time passes 1,
                // and the end is then snapped to the target.
                for(float time = 0, st = Time.time; time <= 1f; time = (Time.time - st) / m_settings.m_tutorialPointTime)
                {
                    m_trailLine.SetPosition(trailIndex, Vector3.Lerp(start, end, time));
                    
                    // crossedMid only turns true if a frame lands with time between 0.5 and 1; a
                    // point time shorter than one frame jumps from 0 past 1, and the centre marker
                    // is then not activated for that step.
                    if (!crossedMid && time >= 0.5f)
                    {
                        crossedMid =  true;
                    }
                    yield return null;
                }

                m_trailLine.SetPosition(trailIndex, end);
                
                if (crossedMid)
                {
                    m_interactionCentralPoint.Activated();
                }
                m_interactionPoints[point].Activated();
            }
            yield return new WaitForSeconds(0.5f);
            _ = m_gradientImage.DOFade(0, 0.5f);
            // ResetTrail brings positionCount back to 2, so the next cycle's trailIndex values
            // line up again.
            ResetTrail();
        }
    }

    public void EndTechnique()
    {
        // Clearing the order here along with disabling the component ends the technique.
        m_interactionOrder.Clear();
        enabled = false;
    }

    /// <summary>
    /// Plays the queued part animations one at a time on track 0. Blank names, which AnimationName
    /// returns for combinations it does not map, are removed first. CompleteGesturePart stops and
    /// restarts this coroutine for each new part, and m_handsTrack carries over between instances,
    /// so a restarted instance still waits for the clip already playing.
    /// </summary>
    private IEnumerator PlayAnimation()
    {
        if(m_animationQue.Count > 0)
        {
            for (int i = m_animationQue.Count - 1; i >= 0; i--)
            {
                if (string.IsNullOrWhiteSpace(m_animationQue[i]))
                {
                    m_animationQue.RemoveAt(i);
                }
            }
        }

        while(m_animationQue.Count > 0)
        {
            if( m_handsTrack != null && m_handsTrack.TrackTime < m_handsTrack.AnimationEnd)
            {
                yield return new WaitForSpineAnimationComplete(m_handsTrack,false);
            }
            // Checks the queue again after the wait, so the coroutine never indexes an empty
            // queue.
            if (m_animationQue.Count == 0)
            {
                yield break;
            }
            m_handsTrack = m_handsAnimState.SetAnimation(0, m_animationQue[0], false);
            m_animationQue.RemoveAt(0);
        }
    }

    /// <summary>
    /// Finishes an attempt. It stops suspicion timing, hides the UI and raises feedback, then plays
    /// either the remaining parts or the honest cut. It reports a phase from the three failure
    /// flags and the gesture's cut type, then calls EndTechnique. Gestures stops PlayAnimation
    /// before starting this, so this coroutine is the only one draining the queue.
    /// </summary>
    private IEnumerator CompleteAnimations()
    {
        suspicionSystem.StopTiming();
        m_interactionHolder.SetActive(false);
        ResetTrail();
        m_interactionUIHolder.SetActive(false);

        RaiseFeedbackEvent();                

        if(!m_failedGesture)
        {
            if(m_requiredGesture != null)
            {
                // Queues part indices from m_completedPartIndex up to gestureOrder.Count - 1. For
                // example, with a 5-point BluffTop gesture and one part done, indices 1 to 4 are
                // asked for; 3 and 4 map to blank names and are removed just below.
                if(m_completedPartIndex < m_requiredGesture.gestureOrder.Count)
                {
                    for (int i = m_completedPartIndex; i < m_requiredGesture.gestureOrder.Count; i++)
                    {
                        string animation = AnimationName(m_requiredGesture.cutType,i,false);
                        m_animationQue.Add(animation);
                    }
                }
            }

            m_handsAnimState.TimeScale = 1;
            if (m_animationQue.Count > 0)
            {
                for (int i = m_animationQue.Count - 1; i >= 0; i--)
                {
                    if (string.IsNullOrWhiteSpace(m_animationQue[i]))
                    {
                        m_animationQue.RemoveAt(i);
                    }
                }
            }

            // Starts one part per iteration and waits for the previous one when it is still
            // running. After the last part starts, the loop exits, and the check below waits for
            // that final clip.
            while( m_animationQue.Count>0 )
            {
                if( m_handsTrack != null && m_handsTrack.TrackTime < m_handsTrack.AnimationEnd)
                {
                    yield return new WaitForSpineAnimationComplete(m_handsTrack,false);
                }

                m_handsTrack = m_handsAnimState.SetAnimation(0, m_animationQue[0], false);

                m_animationQue.RemoveAt(0);
                if (m_animationQue.Count == 0)
                {
                    break;
                }

                yield return null;
            }

            if( m_handsTrack != null && m_handsTrack.TrackTime < m_handsTrack.AnimationEnd)
            {
                yield return new WaitForSpineAnimationComplete(m_handsTrack,false);
            }
        }else{
            // First-point failure shows the honest cut instead of the required cut.
            string animation = AnimationName(FalseCutType.HonestCut,0,false);
            m_handsTrack = m_handsAnimState.SetAnimation(0, animation, false);
            yield return new WaitForSpineAnimationComplete(m_handsTrack,false);
        }

        // End Tech
        if(m_failedGesture || m_failedSequence || m_messedUpGesture)
        {
            m_settings.m_performedFalseCut.value = FalseCutType.None;
            yield return m_settings.techPhaseController.CompletedPhase("mistake");
        }
        else
        {
            if( m_requiredGesture != null )
            {
                m_settings.m_performedFalseCut.value = m_requiredGesture.cutType;
                switch(m_requiredGesture.cutType)
                {
                    case(FalseCutType.BluffBottom):
                        yield return m_settings.techPhaseController.CompletedPhase("bluff-bottom");
                        break;
                    case(FalseCutType.BluffTop):
                        yield return m_settings.techPhaseController.CompletedPhase("bluff-top");
                        break;
                    case(FalseCutType.GamblersCut):
                        yield return m_settings.techPhaseController.CompletedPhase("gamblers-cut");
                        break;
                    case(FalseCutType.ThreeCut):
                        yield return m_settings.techPhaseController.CompletedPhase("three-cut");
                        break;
                    case(FalseCutType.HonestCut):
                        yield return m_settings.techPhaseController.CompletedPhase("honest-cut");
                        break;
                    default:
                        Debug.LogError($"FalseCut: {m_requiredGesture.cutType} not reported as completed phase",this.gameObject);
                        break;
                }
            } else {
                Debug.LogError("Unrecognised state at end of FalseCut",this.gameObject);
            }
        }
        EndTechnique();
    }

    /// <summary>
    /// Main input coroutine. It poses the hands, waits for the run phase, shows the pattern and
    /// waits for the first input. It then loops each frame, selecting points and checking them
    /// against gestureOrder until the attempt ends, and finally runs CompleteAnimations.
    /// </summary>
    private IEnumerator Gestures()
    {
        // Applies the honest-cut animation frozen for one frame, then clears the track and
        // restores normal speed before the run phase is awaited.
        m_handsAnimState.SetAnimation(0, m_settings.m_honestCutAnim, false);
        m_handsAnimState.TimeScale = 0;
        yield return null;
        m_handsAnimState.ClearTracks();
        m_handsAnimState.TimeScale = 1;
        yield return m_settings.techPhaseController.CompletedPhase("run");

        // With Tutorial on, the looping tutorial runs beside play and is stopped at the first
        // input; otherwise the one-pass indicator runs first and play waits for it to finish.
        Coroutine gestureTutorialCoroutine = Tutorial ? StartCoroutine(GestureTutorial()) : null;

        if (!Tutorial) {
            yield return StartCoroutine(GestureIndicator());
        }
        
        m_interactionHolder.SetActive(true);
        suspicionSystem.StartTiming();

        if (!m_controllerInputDevice)
        {
            for (int i = 0; i < m_interactions.Length; i++)
            {
                m_interactions[i].Deactivate();
                m_interactions[i].Activate(InteractionType.None, false, false, false);
            }
            m_interaction_centre.Deactivate();
            m_interaction_centre.Activate(InteractionType.None, false, false, false);
        }

        // Switches markers and the trail colour from the AI look to the player look for the
        // player's own attempt.
        for (int i = 0; i < m_interactionPointsImage.Length; i++) {
            m_interactionPointsImage[i].sprite = m_settings.m_playerPointSprite;
        }

        m_trailLine.endColor = m_settings.m_playerSelectionColor;
        m_trailLine.startColor = m_settings.m_playerSelectionColor;

        if(m_controllerInputDevice)
        {
            // Controller mode treats any stick or d-pad input as the press. m_inputPressed then
            // stays true, so in this mode the attempt ends only by timeout, first-point failure, a
            // mistaken part or completing every point.
            while(!m_inputPressed)
            {
                if(m_inputPosition != Vector2.zero || m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                {
                    m_inputPressed = true;
                }
                yield return null;
            }

            if(gestureTutorialCoroutine != null)
            {
                StopCoroutine(gestureTutorialCoroutine);
                ResetTrail();
            }
            m_trailLine.enabled = true;

            // The controller trail always starts from the centre, so positions 0 and 1 are
            // anchored there before any selection.
            Vector3 startPoint = m_interaction_centre.GetComponent<Transform>().position;

            startPoint.z = -1;
            m_trailLine.SetPosition(0,startPoint);
            m_trailLine.SetPosition(1,startPoint);
        }
        else
        {
            // Pointer mode waits until the pointer is pressed and at least one touch area, ring or
            // centre, reports a touch.
            while(true)
            {
                if(m_inputPressed)
                {
                    bool touchedAny = false;
                    for (int i = 0; i < m_interactions.Length; i++)
                    {
                        if (m_interactions[i].hasTouched) {
                            touchedAny = true;
                            break;
                        }
                    }
                    if (m_interaction_centre.hasTouched) {
                        touchedAny = true;
                    }
                    if (touchedAny) {
                        break;
                    }
                }
                yield return null;
            }

            if(gestureTutorialCoroutine != null)
            {
                StopCoroutine(gestureTutorialCoroutine);
                ResetTrail();
            }
        }
        m_trailLine.enabled = true;

        // timer counts seconds since the effective input last changed. failedCount counts every
        // selected point, right or wrong, and is the index of the next expected step in
        // gestureOrder.
        float timer = 0;
        int failedCount = 0;

        Vector2 lastInput = Vector2.zero;

        // Per-attempt flags passed by ref to SelectInteractionPoint and CompleteGesturePart.
        GestureStatus gestureStatus = new GestureStatus();
        gestureStatus.failedGesture = false;

        bool messedUpPart = false;
        gestureStatus.firstPoint = true;

        while(true)
        {
            timer += Time.deltaTime;

            // Builds the d-pad vector; east wins over west and north wins over south when both are
            // held, so holding east and north gives (1, 1).
            Vector2 currentInput =  new Vector2(m_dpadEastButtonPress ? 1 : (m_dpadWestButtonPress ? -1 : 0), m_dpadNorthButtonPress ? 1 : (m_dpadSouthButtonPress ? -1 : 0));

            // The effective input is the d-pad vector when it is held, otherwise m_inputPosition.
            // Any change resets the idle timer, so holding the pointer at the same pixel for
            // m_interactionFailureTime seconds ends the attempt as a failure.
            if(lastInput != ((currentInput.magnitude > 0.25f) ? currentInput : m_inputPosition))
            {
                timer = 0;
            }
            lastInput = (currentInput.magnitude > 0.25f) ? currentInput : m_inputPosition;

            // Draw a line from last placed point on screen.
            if(!m_controllerInputDevice)
            {
                // Once a point or the centre has been touched, the live end of the trail follows
                // the pointer in world space.
                if(!m_firstPoint)
                {
                    if(m_allowTrailDraw)
                    {
                        Vector2 screenToWorldInput = (Vector2)Camera.main.ScreenToWorldPoint(m_inputPosition);
                        m_trailLine.SetPosition(m_pointIndex - 1, new Vector3(screenToWorldInput.x,screenToWorldInput.y,-1));
                    }
                }
            }

            if(!m_controllerInputDevice) {
                for (int i = 0; i < m_interactions.Length; i++)
                {
                    // A touched point counts only if it has not been used and is not the one just
                    // selected. For example, with gestureOrder [1,5,3] and animationProgressPoint
                    // [1,3], selecting 1 closes part 0 as a success. Selecting 3 next is a
                    // mismatch, and selecting 5 then closes part 1 as a mistake, which ends the
                    // attempt.
                    if(m_interactions[i].hasTouched && !m_interactionOrder.Contains(i) && m_lastInteractedSpot != i)
                    {
                        SelectInteractionPoint(i, ref gestureStatus);

                        // A wrong first point stops the scan at once; the end check below then
                        // closes the attempt.
                        if(m_failedGesture)
                        {
                            break;
                        }

                        if(m_requiredGesture.gestureOrder[failedCount] != i)
                        {
                            m_messedUpGesture = true;
                            suspicionSystem.Mistake(m_settings.m_messedUpGestureSuspicion);
                            messedUpPart = true;
                            failedCount++;
                        } else {
                            failedCount++;
                        }

                        if(m_requiredGesture.animationProgressPoint.Contains(failedCount))
                        {
                            CompleteGesturePart(messedUpPart, ref gestureStatus);
                            messedUpPart = false;
                        }
                    }

                    if(gestureStatus.failedGesture)
                    {
                        break;
                    }

                    // A touch area the pointer has left is reset with the same Deactivate and
                    // Activate pair used at setup.
                    if (m_interactions[i].hasExited)
                    {
                        m_interactions[i].Deactivate();
                        m_interactions[i].Activate(InteractionType.None,false,false,false);
                    }
                }

                // The centre registers once per attempt, since m_centreTouched is only cleared in
                // Run. Touched before any point, it anchors the trail start. Touched after a
                // point, it pins the live end at the centre and appends a new live end while parts
                // remain.
                if(m_interaction_centre.hasTouched)
                {
                    m_allowTrailDraw = true;

                    if(m_firstPoint && !m_centreTouched)
                    {
                        m_centreTouched = true;
                        m_interactionCentralPoint.Activated();
                        
                        m_firstPoint = false;
                        Vector3 tempPoint = m_interaction_centre.GetComponent<Transform>().position;
                        tempPoint.z = -1;
                        m_trailLine.SetPosition(0,tempPoint);
                        m_trailLine.SetPosition(1,tempPoint);
                    } else if(!m_centreTouched)
                    {
                        m_centreTouched = true;
                        m_interactionCentralPoint.Activated();
                        
                        Vector3 tempPoint = m_interaction_centre.GetComponent<Transform>().position;
                        tempPoint.z = -1;
                        m_trailLine.SetPosition(m_pointIndex - 1, tempPoint);
                        if(m_completedPartIndex < (m_requiredGesture.gestureOrder.Count - 1))
                        {
                            m_trailLine.positionCount++;
                            m_trailLine.SetPosition(m_pointIndex, tempPoint);
                            m_pointIndex++;
                        }
                    }

                    m_interaction_centre.Deactivate();
                }
            }
            else
            {
                // Acts when the stick is pushed past 0.75 or a d-pad direction is held; the d-pad
                // vector takes priority when its magnitude exceeds 0.1.
                if(m_inputPosition.magnitude > 0.75f || currentInput.magnitude > 0.25f)
                {
                    Vector2 iconInput = currentInput.magnitude > 0.1f ? currentInput : m_inputPosition;
                    int choice = -1;
                    // Maps the direction onto the ring. With eight points: up gives 7, down 3,
                    // up-right 0, right 1, down-right 2, down-left 4, left 5, up-left 6. For
                    // example, stick (0.5, 0.6) gives 0 and stick (0.9, 0.1) gives 1, while stick
                    // (0.8, 0.8) matches no branch. D-pad east plus north, (1, 1), reaches the
                    // last branch and gives 0.
                    if(Mathf.Abs(iconInput.x) < 0.25f)
                    {
                        if(iconInput.y > 0.75f)
                        {
                            // Interaction B UP
                            choice = (m_interactions.Length) - 1;
                        }
                        if(iconInput.y < -0.75f)
                        {
                            // Interaction F DOWN
                            choice = ((m_interactions.Length / 2) - 1);
                        }
                    } else if(Mathf.Abs(iconInput.x) > 0.25f && Mathf.Abs(iconInput.x) < 0.75f) {
                        if(iconInput.x > 0.25f)
                        {
                            if(iconInput.y > 0.25f)
                            {
                                // Interaction A
                                choice = 0;
                            }
                            else if(iconInput.y < -0.25f)
                            {
                                // Interaction C
                                choice = 2;
                            }
                        } else if(iconInput.x < -0.25f) {
                            if(iconInput.y > 0.25f)
                            {
                                // Interaction G
                                choice = 6;
                            }
                            else if(iconInput.y < -0.25f)
                            {
                                // Interaction E
                                choice = 4;
                            }
                        }
                    } else if(Mathf.Abs(iconInput.y) < 0.25f){
                        if(iconInput.x > 0.75f)
                        {
                            // Interaction D
                            choice = 1;
                        }
                        if(iconInput.x < -0.75f)
                        {
                            // Interaction H
                            choice = 5;
                        }
                    } else if(currentInput.magnitude > 0.25f)
                    {
                        if(currentInput.x == 1 && currentInput.y == 1)
                        {
                            // Interaction A
                            choice = 0;
                        } else if(currentInput.x == 1 && currentInput.y == -1) {
                            // Interaction C
                            choice = 2;
                        } else if(currentInput.x == -1 && currentInput.y == 1) {
                            // Interaction G
                            choice = 6;
                        } else if(currentInput.x == -1 && currentInput.y == -1) {
                            // Interaction E
                            choice = 4;
                        }
                    }

                    // The selection is applied one frame later. A direction that maps to nothing,
                    // to a used point or to the last point skips the end checks for this pass.
                    yield return null;

                    if(choice == -1 || m_interactionOrder.Contains(choice) || m_lastInteractedSpot == choice)
                    {
                        continue;
                    }

                    SelectInteractionPoint(choice, ref gestureStatus);

                    if(!m_failedGesture)
                    {
                        if(m_requiredGesture.gestureOrder[failedCount] != choice)
                        {
                            m_messedUpGesture = true;
                            suspicionSystem.Mistake(m_settings.m_messedUpGestureSuspicion);
                            messedUpPart = true;
                            failedCount++;
                        } else {
                            failedCount++;
                        }

                        if(m_requiredGesture.animationProgressPoint.Contains(failedCount))
                        {
                            CompleteGesturePart(messedUpPart, ref gestureStatus);
                            messedUpPart = false;
                        }
                    }
                }

                // In controller mode a part closed with a mistake leaves the main loop here,
                // before the end checks; the teardown after the loop and the final
                // CompleteAnimations call finish the run.
                if(gestureStatus.failedGesture)
                {
                    break;
                }
            }

            // The attempt ends on pointer release, idle timeout, wrong first point or once every
            // step has been selected. Only the first three mark the technique failed and set
            // m_failedSequence; completing every step ends it normally.
            if( !m_inputPressed || timer >= m_settings.m_interactionFailureTime || m_failedGesture ||
                    ((m_requiredGesture != null) && failedCount >= m_requiredGesture.gestureOrder.Count))
            {
                if( !m_inputPressed || timer >= m_settings.m_interactionFailureTime || m_failedGesture)
                {
                    if(failedTechniqueVar && !failedTechniqueVar.value)
                    {
                        failedTechniqueVar.value = true;
                    }
                    m_failedSequence = true;
                }

                // Not ideal solution.
                m_trailLine.positionCount--;

                for (int i = 0; i < m_interactions.Length; i++)
                {
                    m_interactions[i].Deactivate();
                }
                m_interaction_centre.Deactivate();

                // PlayAnimation is stopped so CompleteAnimations alone drains the queue; the parts
                // still queued are played there.
                if(m_animationQueRoutine != null)
                {
                    StopCoroutine(m_animationQueRoutine);
                    m_animationQueRoutine = null;
                }

                m_finalAnimationRoutine = CompleteAnimations();
                yield return StartCoroutine(m_finalAnimationRoutine);
                break;

            } else if(gestureStatus.failedGesture && !m_failedGesture) {
                // You've actually Failed something in the Gesture.

                if(failedTechniqueVar && !failedTechniqueVar.value)
                    {
                        failedTechniqueVar.value = true;
                    }

                // Not ideal solution.
                m_trailLine.positionCount--;

                for (int i = 0; i < m_interactions.Length; i++)
                {
                    m_interactions[i].Deactivate();
                }
                m_interaction_centre.Deactivate();

                if(m_animationQueRoutine != null)
                {
                    StopCoroutine(m_animationQueRoutine);
                    m_animationQueRoutine = null;
                }

                m_finalAnimationRoutine = CompleteAnimations();
                yield return StartCoroutine(m_finalAnimationRoutine);
                break;
            }

            yield return null;
        }
        
        // First-point failure also shuffles the deck. The controller branch repeats the teardown
        // for runs that left the loop through the controller mistake break.
        if (m_failedGesture) {
            if(failedTechniqueVar && !failedTechniqueVar.value)
            {
                failedTechniqueVar.value = true;
            }
            m_cards.value.Shuffle();
        }
        else if (m_controllerInputDevice) {
            for (int i = 0; i < m_interactions.Length; i++)
            {
                m_interactions[i].Deactivate();
            }
            m_interaction_centre.Deactivate();

            if(m_animationQueRoutine != null)
            {
                StopCoroutine(m_animationQueRoutine);
                m_animationQueRoutine = null;
            }
        }

        // Covers exits that did not already run CompleteAnimations, such as the controller mistake
        // break; first-point failure is excluded here.
        if(m_finalAnimationRoutine == null && !m_failedGesture)
        {
            m_finalAnimationRoutine = CompleteAnimations();
            yield return StartCoroutine(m_finalAnimationRoutine);
        }
        
    }

    /// <summary>
    /// Records a selection, lights its marker and extends the trail. In controller mode, after
    /// anchoring at the centre with m_pointIndex at 2, selecting point 3 pins position 1 there and
    /// appends position 2, leaving m_pointIndex at 3. On the first selection of the attempt it also
    /// checks for gestureOrder[0].
    /// </summary>
    void SelectInteractionPoint(int i, ref GestureStatus status)
    {
        m_interactionOrder.Add(i);
        m_lastInteractedSpot = i;

        if(!m_controllerInputDevice)
        {
            m_allowTrailDraw = true;
        }

        m_interactionPoints[i].Activated();

        // In pointer mode the first contact anchors both starting positions at the point instead
        // of appending.
        if(m_firstPoint && !m_controllerInputDevice)
        {
            m_firstPoint = false;
            Vector3 tempPoint = m_interactions[i].GetComponent<Transform>().position;
            tempPoint.z = -1;
            m_trailLine.SetPosition(0,tempPoint);
            m_trailLine.SetPosition(1,tempPoint);
        }else{
            Vector3 tempPoint = m_interactions[i].GetComponent<Transform>().position;
            tempPoint.z = -1;
            m_trailLine.SetPosition(m_pointIndex - 1, tempPoint);
            // Appends a new live end while fewer parts are done than gestureOrder has entries.
            if(m_completedPartIndex <= (m_requiredGesture.gestureOrder.Count - 1) || (m_completedPartIndex == 0) )
            {
                m_trailLine.positionCount++;
                m_trailLine.SetPosition(m_pointIndex, tempPoint);
                m_pointIndex++;
            }
        }

        if(status.firstPoint)
        {
            status.firstPoint = false;
            // If m_requiredGesture is null, the left side is a null int? and compares unequal to
            // i, so the selection counts as a wrong first point.
            if((m_requiredGesture?.gestureOrder[0] != i))
            {
                m_failedGesture = true;
                suspicionSystem.Mistake(m_settings.m_failedGestureSuspicion);
            }
        }
    }

    /// <summary>
    /// Queues the current part as a success or mistake variant, flags the attempt on a mistake and
    /// restarts PlayAnimation so it sees the new entry. It then advances m_completedPartIndex so
    /// the next call and CompleteAnimations continue from the following part.
    /// </summary>
    void CompleteGesturePart(bool isMessedUp, ref GestureStatus status)
    {
        string animation = AnimationName(m_requiredGesture.cutType,m_completedPartIndex,!isMessedUp);
        m_animationQue.Add(animation);

        if(isMessedUp) {
            status.failedGesture = true;
        }

        if(m_animationQueRoutine != null)
        {
            StopCoroutine(m_animationQueRoutine);
            m_animationQueRoutine = null;
        }

        m_animationQueRoutine = PlayAnimation();
        StartCoroutine(m_animationQueRoutine);

        m_completedPartIndex++;
    }

    /// <summary>
    /// Maps a cut type, part index and success flag to an animation name from the settings. Indices
    /// outside those listed for a type, and any type not listed, give an empty string, which both
    /// animation players remove. HonestCut ignores the index and the flag.
    /// </summary>
    public string AnimationName(FalseCutType cutType, int index, bool successful)
    {
        string animation = "";
        switch(cutType)
        {
            case(FalseCutType.BluffBottom):
                if(index == 0)
                {
                    animation = successful ? m_settings.m_falseCutAnim_Part01 : m_settings.m_falseCutAnim_Part01;
                }else if (index == 1)
                {
                    animation = successful ? m_settings.m_falseCutAnim_Part02 : m_settings.m_falseCutMistakeAnim_Part02;
                } else if (index == 2)
                {
                    animation = successful ? m_settings.m_falseCutAnim_Part03 : m_settings.m_falseCutMistakeAnim_Part03;
                } else if (index == 3)
                {
                    animation = successful ? m_settings.m_falseCutAnim_Part04 : m_settings.m_falseCutAnim_Part04; // This one doesn't change because its the ending part.
                }
                break;
            case(FalseCutType.BluffTop):
                if(index == 0)
                {
                    animation = successful ? m_settings.m_falseCutTopAnim_Part01 : m_settings.m_falseCutTopAnim_Part01;
                }else if (index == 1)
                {
                    animation = successful ? m_settings.m_falseCutTopAnim_Part02 : m_settings.m_falseCutTopMistakeAnim_Part02;
                } else if (index == 2)
                {
                    animation = successful ? m_settings.m_falseCutTopAnim_Part03 : m_settings.m_falseCutTopAnim_Part03;
                }
                break;
            case(FalseCutType.GamblersCut):
                if(index == 0)
                {
                    animation = successful ? m_settings.m_falseCutGamlersCutAnim_Part01 : m_settings.m_falseCutGamlersCutAnim_Part01;
                }else if (index == 1)
                {
                    animation = successful ? m_settings.m_falseCutGamlersCutAnim_Part02 : m_settings.m_falseCutGamlersCutMistakeAnim_Part02;
                } else if (index == 2)
                {
                    animation = successful ? m_settings.m_falseCutGamlersCutAnim_Part03 : m_settings.m_falseCutGamlersCutMistakeAnim_Part03;
                } else if (index == 3)
                {
                    animation = successful ? m_settings.m_falseCutGamlersCutAnim_Part04 : m_settings.m_falseCutGamlersCutAnim_Part04; // This one doesn't change because its the ending part.
                }
                break;
            case(FalseCutType.ThreeCut):
                if(index == 0)
                {
                    animation = successful ? m_settings.m_falseCutThreeAnim_Part01 : m_settings.m_falseCutThreeAnim_Part01;
                }else if (index == 1)
                {
                    animation = successful ? m_settings.m_falseCutThreeAnim_Part02 : m_settings.m_falseCutThreeMistakeAnim_Part02;
                } else if (index == 2)
                {
                    animation = successful ? m_settings.m_falseCutThreeAnim_Part03 : m_settings.m_falseCutThreeMistakeAnim_Part03;
                } else if (index == 3)
                {
                    animation = successful ? m_settings.m_falseCutThreeAnim_Part04 : m_settings.m_falseCutThreeAnim_Part04; // This one doesn't change because its the ending part.
                }
                break;
            case(FalseCutType.HonestCut):
                animation = m_settings.m_honestCutAnim; // Honest Cut doesn't have a failed Gesture.
                break;
            default:
                break;
        }

        return animation;
    }

    IEnumerator DelayHide() {
        yield return new WaitForSeconds(0.5f);
        ResetTrail();
        m_interactionUIHolder.SetActive(false);
    }

    /// <summary>
    /// First-point failure raises only the not-enough feedback. Well-done is raised only when a
    /// gesture exists and neither a mess-up nor a failed sequence occurred; otherwise neither event
    /// is raised.
    /// </summary>
    void RaiseFeedbackEvent() {
        if(m_failedGesture && m_settings.notEnoughFeedback != null) {
            m_settings.notEnoughFeedback.Raise();
            return;
        }
        if ((m_requiredGesture != null) && m_settings.wellDoneFeedback != null && (!m_messedUpGesture && !m_failedSequence)) {
            m_settings.wellDoneFeedback.Raise();
        }
    }

    Gesture RandomGesture()
    {
        // Used when Run receives FalseCutType.None; the index range is passed to Util.RandInt as 0
        // and the gesture count.
        int index = Util.RandInt(0,m_settings.m_gestures.Count);
        return m_settings.m_gestures[index];
    }

    /// <summary>
    /// Returns the first gesture in list order whose cut type matches, or null when none does.
    /// </summary>
    Gesture GetGestureForFalseCutType(FalseCutType falseCutType)
    {
        foreach(var x in m_settings.m_gestures)
        {
            if(x.cutType == falseCutType)
            {
                return x;
            }
        }
        return null;
    }

    /// <summary>
    /// Plays the required gesture once with the AI look, using the same per-point tween as
    /// GestureTutorial. It then fades the gradient, turns off every marker and resets the trail, so
    /// the player's attempt starts from a clean ring; Gestures waits for it when Tutorial is off.
    /// </summary>
    IEnumerator GestureIndicator() {
        m_interactionHolder.SetActive(true);
        m_trailLine.enabled = true;
        _ = m_gradientImage.DOFade(1, 0.1f);

        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < m_interactionPointsImage.Length; i++) {
            m_interactionPointsImage[i].sprite = m_settings.m_aiPointSprite;
        }
        m_trailLine.endColor = m_settings.m_aiSelectionColor;
        m_trailLine.startColor = m_settings.m_aiSelectionColor;

        for (int i = 0; i < m_requiredGesture.gestureOrder.Count; i++)
        {
            int point = m_requiredGesture.gestureOrder[i];
            int trailIndex = 2+i;

            m_trailLine.positionCount++;
            Vector3 start = m_trailLine.GetPosition(trailIndex-1);
            Vector3 end = m_interactions[point].transform.position.NewZ(-1f);

            bool crossedMid = false;

            for(float time = 0, st = Time.time; time <= 1f; time = (Time.time - st) / m_settings.m_tutorialPointTime)
            {
                m_trailLine.SetPosition(trailIndex, Vector3.Lerp(start, end, time));
                
                if (!crossedMid && time >= 0.5f)
                {
                    crossedMid =  true;
                }
                yield return null;
            }

            m_trailLine.SetPosition(trailIndex, end);
            
            if (crossedMid)
            {
                m_interactionCentralPoint.Activated();
            }
            m_interactionPoints[point].Activated();
        }
        
        yield return new WaitForSeconds(0.5f);
        _ = m_gradientImage.DOFade(0, 0.5f);
        for (int i = 0; i < m_interactionPoints.Length; i++) {
            m_interactionPoints[i].Deactivated();
        }
        m_interactionCentralPoint.Deactivated();
        ResetTrail();
    }

    /// <summary>
    /// A struct, so the methods that update it take it by ref; without ref their changes to
    /// firstPoint and failedGesture would not reach the copy held by Gestures.
    /// </summary>
    private struct GestureStatus {
        public bool firstPoint;
        public bool failedGesture;
    }
}
