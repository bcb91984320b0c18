/*
 * Drives a player technique on a hands skeleton. Two of four directional press prompts are shown,
 * and the one picked decides one of four cut variants. Each variant then plays a chain of
 * animation parts that is gated by timed rhythm prompts. Run resets all state, rebuilds the
 * combined display skin and starts either InteractionSequence or NonInteractableSequence, and both
 * of these wait on named phases of m_settings.techPhaseController. Controller button flags are set
 * by input callbacks subscribed in _OnEnable and are polled every frame, and each variant hands
 * its steps to PlayAnimationsSequence before disabling the component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;

/// <summary>
/// Handles the act of 'Cutting Nullifying' as the player.
/// </summary>
public class CutNullifyAct : Technique 
{
    /// <summary>
    /// The four cut variants a player can pick. None is the "nothing chosen yet" value that the
    /// judgement loop in InteractionSequence waits to leave.
    /// </summary>
    public enum CutNullify
    {
        Stall,
        Accident,
        Hop,
        Shift,
        None,
    }

    /// <summary>
    /// Directions of the four rhythm prompts. PlayAnimationsSequence maps each value to
    /// m_sInteraction, m_nInteraction, m_wInteraction or m_eInteraction.
    /// </summary>
    public enum InteractionPoint
    {
        S,
        N,
        W,
        E,
    }

    /// <summary>
    /// Settings entry that ties a cut variant to the ordered directions of its rhythm steps. Stall
    /// reads only inputOrder[0], Hop reads indices 0 to 1, and Accident and Shift read 0 to 2, so
    /// shorter lists throw when that variant starts.
    /// </summary>
    [System.Serializable] 
    public class Pattern 
    {
        public string name;
        public CutNullify cutType;
        public List<InteractionPoint> inputOrder; 
    }

    /// <summary>
    /// One rhythm step of the running variant: the prompt direction plus the animation to queue
    /// when it succeeds and the one to queue after a miss.
    /// </summary>
    [System.Serializable]
    class InteractionOutput
    {
        public InteractionPoint point;
        public string correctAnim;
        public string falseAnim;
        /// <summary>
        /// Set by PlayAnimationsSequence when the step's prompt is missed; it makes that step queue
        /// falseAnim instead of correctAnim.
        /// </summary>
        public bool playFalseAnim;
        /// <summary>
        /// Marks that the step's prompt has been activated, so PlayAnimationsSequence never opens
        /// it twice. It starts false because the constructor leaves it at its default.
        /// </summary>
        public bool displayed;

        public InteractionOutput(InteractionPoint p, string c, string f)
        {
            point = p;
            correctAnim = c;
            falseAnim = f;
            playFalseAnim = false;
        }
    }

    /// <summary>
    /// The attribute adds an inspector button that calls DebugRun.
    /// </summary>
    [InspectorButton("DebugRun")]
    [SerializeField] private CutNullifySettings m_settings;

    [Space()]
    [SerializeField] private bool m_overrideOpponentSkin;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_handsSkeleton;

    [Header("Skin")]
    [SerializeField][SpineSkin(dataField = "m_handsSkeleton")] private string m_opponentOverrideSkin;

    /// <summary>
    /// Press prompts used only to choose the cut variant; InteractionSequence activates two of them
    /// at random.
    /// </summary>
    [Header("Interactions")]
    [SerializeField] private Interactions.InteractionController m_sPressInteraction;
    [SerializeField] private Interactions.InteractionController m_nPressInteraction;
    [SerializeField] private Interactions.InteractionController m_wPressInteraction;
    [SerializeField] private Interactions.InteractionController m_ePressInteraction;

    /// <summary>
    /// Rhythm prompts used by PlayAnimationsSequence, one per InteractionPoint, for the timed steps
    /// after a variant is chosen.
    /// </summary>
    [Space()]
    [SerializeField] private Interaction m_sInteraction;
    [SerializeField] private Interaction m_nInteraction;
    [SerializeField] private Interaction m_wInteraction;
    [SerializeField] private Interaction m_eInteraction;

    /// <summary>
    /// Passed to Run by DebugRun to pick the scripted path without prompts.
    /// </summary>
    [SerializeField] private bool m_nonInteractable;

    /// <summary>
    /// Ordered steps of the current variant. Run replaces the list on every call, so steps from an
    /// earlier run never carry over.
    /// </summary>
    private List<InteractionOutput> m_interactionsOutput;
    private Pattern m_techniqueData;
    private CutNullify m_techniqueChosen;

    /// <summary>
    /// Last track set on layer 0. The variant coroutines check it so their first part starts only
    /// after the entry animation has finished.
    /// </summary>
    private TrackEntry m_handsTrack;

    private Skin m_playerSkin;
    private Skin m_opponentSkin;

    /// <summary>
    /// Captured in _OnEnable from the active input scheme. _OnDisable reuses it so it removes
    /// exactly the handlers that were added, even if the scheme has changed since.
    /// </summary>
    private bool m_controllerInputDevice;
    private GameplayInputActions m_inputActions;

    /// <summary>
    /// Held-button flags written by the controller callbacks and polled every frame by the
    /// judgement loop in InteractionSequence. Run and DeactivateInput clear them.
    /// </summary>
    private bool m_controllerButtonPress_South;
    private bool m_controllerButtonPress_North;
    private bool m_controllerButtonPress_East;
    private bool m_controllerButtonPress_West;

    public override string TechniqueName 
    {
        get { return "CutNullify"; }
    }

    /// <summary>
    /// Fetched from the skeleton on every access rather than cached.
    /// </summary>
    private Spine.AnimationState m_handAnimState => m_handsSkeleton.AnimationState;

    //Methods -----------------------------------------------

    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        Vector2 pointerPosition = ctx.ReadValue<Vector2>();
    }

    private void OnPointerPressPerformed(InputAction.CallbackContext ctx)
    {
        bool pressed = ctx.ReadValueAsButton();
    }

    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {

    }

    /// <summary>
    /// The flag is true while the button is held: performed stores the button value and canceled
    /// clears it. The North, East and West pairs below work the same way.
    /// </summary>
    private void OnSouthButtonPressPerformed(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_South = ctx.ReadValueAsButton();
    }

    private void OnSouthButtonPressCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_South = false;
    }

    private void OnNorthButtonPressPerformed(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_North = ctx.ReadValueAsButton();
    }

    private void OnNorthButtonPressCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_North = false;
    }

    private void OnEastButtonPressPerformed(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_East = ctx.ReadValueAsButton();
    }

    private void OnEastButtonPressCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_East = false;
    }

    private void OnWestButtonPressPerformed(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_West = ctx.ReadValueAsButton();
    }

    private void OnWestButtonPressCanceled(InputAction.CallbackContext ctx)
    {
        m_controllerButtonPress_West = false;
    }

    /// <summary>
    /// Registers both action maps and subscribes either the pointer handlers or the controller
    /// button handlers, depending on the scheme active at this moment. It then builds the display
    /// skin the same way Run does.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();

        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad; 
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.CutNullify.Get());

        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;

            m_inputActions.Pointer.PointerPress.performed += OnPointerPressPerformed;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;

            m_inputActions.CutNullify.SouthButton.performed += OnSouthButtonPressPerformed;
            m_inputActions.CutNullify.SouthButton.canceled += OnSouthButtonPressCanceled;

            m_inputActions.CutNullify.NorthButton.performed += OnNorthButtonPressPerformed;
            m_inputActions.CutNullify.NorthButton.canceled += OnNorthButtonPressCanceled;

            m_inputActions.CutNullify.EastButton.performed += OnEastButtonPressPerformed;
            m_inputActions.CutNullify.EastButton.canceled += OnEastButtonPressCanceled;

            m_inputActions.CutNullify.WestButton.performed += OnWestButtonPressPerformed;
            m_inputActions.CutNullify.WestButton.canceled += OnWestButtonPressCanceled;
        }

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handsSkeleton.Skeleton);
        m_opponentSkin = SpineSkinSelector.Instance.GetOpponentSkin(m_handsSkeleton.Skeleton, "King");
        // A fresh empty skin receives, in order, the player's attachments, the opponent's
        // attachments and the hand skin. In Spine a later skin's attachment replaces an earlier
        // one for the same slot and name, so the hand skin takes precedence.
        m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);

        if (m_overrideOpponentSkin)
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_opponentOverrideSkin));
        }
        else
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_opponentSkin);
        }

        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_handSkin));
        // Resets the slots so they pick up attachments from the newly assigned skin, and Apply
        // poses the skeleton at once instead of waiting for the next update.
        m_handsSkeleton.Skeleton.SetSlotsToSetupPose();

        m_handAnimState.Apply(m_handsSkeleton.Skeleton);
    }

    /// <summary>
    /// Unregisters the action maps and removes the same handler set that _OnEnable added, chosen by
    /// the stored m_controllerInputDevice.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.CutNullify.Get());

        if (!m_controllerInputDevice)
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;

            m_inputActions.Pointer.PointerPress.performed -= OnPointerPressPerformed;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerInteractionController.performed -= OnPointerInteractionPerformed;

            m_inputActions.CutNullify.SouthButton.performed -= OnSouthButtonPressPerformed;
            m_inputActions.CutNullify.SouthButton.canceled -= OnSouthButtonPressCanceled;

            m_inputActions.CutNullify.NorthButton.performed -= OnNorthButtonPressPerformed;
            m_inputActions.CutNullify.NorthButton.canceled -= OnNorthButtonPressCanceled;

            m_inputActions.CutNullify.EastButton.performed -= OnEastButtonPressPerformed;
            m_inputActions.CutNullify.EastButton.canceled -= OnEastButtonPressCanceled;

            m_inputActions.CutNullify.WestButton.performed -= OnWestButtonPressPerformed;
            m_inputActions.CutNullify.WestButton.canceled -= OnWestButtonPressCanceled;
        }
    }

    /// <summary>
    /// Caches the shared action wrapper. It must run before _OnEnable reads m_inputActions.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Copies the debug talker into the opponent talker variable, then runs with the inspector's
    /// non-interactable choice.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_debugOpponentTalker.value = m_settings.m_debugTalker;
        Run(m_nonInteractable);
    }

    /// <summary>
    /// Restarts the technique from a clean state. StopAllCoroutines cancels any sequence from an
    /// earlier run so two runs never drive the skeleton together. Tracks, button flags, the step
    /// list and the chosen variant are reset, and all eight prompts are deactivated. The skin is
    /// rebuilt and one of the two sequences is started.
    /// </summary>
    public void Run(bool nonInteractable = false)
    {
        enabled = true;
        StopAllCoroutines();

        m_settings.m_hasMadeRhythmMistake.value = false;
        m_handAnimState.ClearTracks();
        m_handsTrack = null;
        m_controllerButtonPress_South = false;
        m_controllerButtonPress_North = false;
        m_controllerButtonPress_East = false;
        m_controllerButtonPress_West = false;
        m_interactionsOutput = new List<InteractionOutput>();
        // Must be None, otherwise the judgement loop would accept the previous run's choice on its
        // first frame.
        m_techniqueChosen = CutNullify.None;

        // Clears stored press results, so HasPressed cannot report a press left over from an
        // earlier run.
        m_sPressInteraction.FlushState();
        m_nPressInteraction.FlushState();
        m_wPressInteraction.FlushState();
        m_ePressInteraction.FlushState();
        
        m_sPressInteraction.Deactivate();
        m_nPressInteraction.Deactivate();
        m_wPressInteraction.Deactivate();
        m_ePressInteraction.Deactivate();

        m_sInteraction.Deactivate();
        m_nInteraction.Deactivate();
        m_wInteraction.Deactivate();
        m_eInteraction.Deactivate();

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handsSkeleton.Skeleton);
        m_opponentSkin = SpineSkinSelector.Instance.GetOpponentSkin(m_handsSkeleton.Skeleton, "King");
        m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);

        if (m_overrideOpponentSkin)
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_opponentOverrideSkin));
        }
        else
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_opponentSkin);
        }

        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_handSkin));
        m_handsSkeleton.Skeleton.SetSlotsToSetupPose();

        m_handAnimState.Apply(m_handsSkeleton.Skeleton);

        if (!nonInteractable)
        {
            StartCoroutine(InteractionSequence());
        }
        else
        {
            StartCoroutine(NonInteractableSequence());
        }
    }

    /// <summary>
    /// Scripted path without prompts: reset pose, entry animation, then the honest cut animation.
    /// It waits for the start, entry and end phases in between and disables the component at the
    /// end.
    /// </summary>
    private IEnumerator NonInteractableSequence()
    {
        // The looping reset animation is set and applied together with the setup bone pose, so the
        // skeleton shows the reset pose right away while the start phase is awaited.
        m_handAnimState.SetAnimation(0, m_settings.m_resetAnim, true);
        m_handsSkeleton.Skeleton.SetBonesToSetupPose();
        m_handAnimState.Apply(m_handsSkeleton.Skeleton);

        DeactivateInput();

        yield return m_settings.techPhaseController.CompletedPhase("start");

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_entryAnim, false);
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("entry");

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_honestCutAnim, false);
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    /// <summary>
    /// Interactive path: after the start phase and the entry animation, it opens two random press
    /// prompts and polls every frame until a variant is chosen. It then starts that variant's
    /// coroutine and ends itself.
    /// </summary>
    private IEnumerator InteractionSequence()
    {
        m_handAnimState.SetAnimation(0, m_settings.m_resetAnim, true);
        m_handsSkeleton.Skeleton.SetBonesToSetupPose();
        m_handAnimState.Apply(m_handsSkeleton.Skeleton);
        
        DeactivateInput();

        yield return m_settings.techPhaseController.CompletedPhase("start");
        
        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_entryAnim, false);
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        // Draws two different prompts from the remaining entries by removing each one after it is
        // used. For example, index 2 selects value 2 (W) and leaves {0,1,3}; a second index 2 then
        // selects value 3 (E).
        List<int> intRef = new List<int>{ 0, 1, 2, 3 } ;
        for (int i = 0; i < 2; i++)
        {
            int random = Util.RandInt(0, intRef.Count);
            switch (intRef[random])
            {
                case 0:
                    m_nPressInteraction.Activate(Interactions.InteractionFlags.Pressed, false);
                    break;
                case 1:
                    m_sPressInteraction.Activate(Interactions.InteractionFlags.Pressed, false);
                    break;
                case 2:
                    m_wPressInteraction.Activate(Interactions.InteractionFlags.Pressed, false);
                    break;
                case 3:
                    m_ePressInteraction.Activate(Interactions.InteractionFlags.Pressed, false);
                    break;
            }
            
            intRef.RemoveAt(random);
        }

        // Wait for the judgement
        while (true)
        {
            // On a controller any of the four buttons is accepted, whichever two prompts are
            // shown. If several are held in one frame, priority is South, North, East, West.
            // Pointer input checks the prompts in the order N, S, W, E. Both modes map S to Stall,
            // N to Shift, W to Accident and E to Hop.
            if (m_controllerInputDevice)
            {
                if (m_controllerButtonPress_South)
                {
                    m_techniqueChosen = CutNullify.Stall;
                }
                else if (m_controllerButtonPress_North)
                {
                    m_techniqueChosen = CutNullify.Shift;
                }
                else if (m_controllerButtonPress_East)
                {
                    m_techniqueChosen = CutNullify.Hop;
                }
                else if (m_controllerButtonPress_West)
                {
                    m_techniqueChosen = CutNullify.Accident;
                }
            }
            else
            {
                if (m_nPressInteraction.HasPressed)
                {
                    m_techniqueChosen = CutNullify.Shift;
                }
                else if (m_sPressInteraction.HasPressed)
                {
                    m_techniqueChosen = CutNullify.Stall;
                }
                else if (m_wPressInteraction.HasPressed)
                {
                    m_techniqueChosen = CutNullify.Accident;
                }
                else if (m_ePressInteraction.HasPressed)
                {
                    m_techniqueChosen = CutNullify.Hop;
                }
            }

            if (m_techniqueChosen != CutNullify.None)
            {
                // Stops further input before the variant starts, so a second press cannot change
                // the choice.
                DeactivateInput();

                // Takes the first Pattern whose cutType matches. If none matches, m_techniqueData
                // keeps the value it already had.
                for (int i = 0; i < m_settings.m_techniquesData.Count; i++)
                {
                    if (m_settings.m_techniquesData[i].cutType == m_techniqueChosen)
                    {
                        m_techniqueData = m_settings.m_techniquesData[i];
                        break;
                    }
                }

                switch(m_techniqueChosen)
                {
                    case CutNullify.Stall:
                        StartCoroutine(StallSequence());
                        break;
                    case CutNullify.Accident:
                        StartCoroutine(AccidentSequence());
                        break;
                    case CutNullify.Hop:
                        StartCoroutine(HopSequence());
                        break;
                    case CutNullify.Shift:
                        StartCoroutine(ShiftSequence());
                        break;
                }

                break;
            }

            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Clears all button flags and deactivates both the press prompts and the rhythm prompts.
    /// </summary>
    private void DeactivateInput()
    {
        m_controllerButtonPress_South = false;
        m_controllerButtonPress_North = false;
        m_controllerButtonPress_East = false;
        m_controllerButtonPress_West = false;

        m_nPressInteraction.Deactivate();
        m_sPressInteraction.Deactivate();
        m_ePressInteraction.Deactivate();
        m_wPressInteraction.Deactivate();

        m_nInteraction.Deactivate();
        m_sInteraction.Deactivate();
        m_eInteraction.Deactivate();
        m_wInteraction.Deactivate();
    }

    /// <summary>
    /// Stall has a single rhythm step: part 01 plays, PlayAnimationsSequence queues part 02 or its
    /// mistake version behind it, and then part 03 closes the sequence. Accident, Hop and Shift
    /// follow the same pattern with three, two and three steps.
    /// </summary>
    private IEnumerator StallSequence()
    {
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[0], m_settings.m_stallPart_02, m_settings.m_stallPart_02_mistake));

        // InteractionSequence has already waited for the entry track, so this normally passes
        // straight through. The null check covers a run in which no track was stored.
        if (m_handsTrack != null)
        {
            if (!m_handsTrack.IsComplete) yield return new WaitForSpineAnimationComplete(m_handsTrack);
        }

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_stallPart_01, false);
        yield return StartCoroutine(PlayAnimationsSequence(m_interactionsOutput));

        // SetAnimation replaces whatever is on layer 0. This is safe here because
        // PlayAnimationsSequence returns only after the last queued part has completed. The time
        // scale is forced to 1 for the closing animation.
        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_stallPart_03, false);
        m_handAnimState.TimeScale = 1f;
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    private IEnumerator AccidentSequence()
    {
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[0], m_settings.m_accidentPart_02, m_settings.m_accidentPart_02_mistake));
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[1], m_settings.m_accidentPart_03, m_settings.m_accidentPart_03_mistake));
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[2], m_settings.m_accidentPart_04, m_settings.m_accidentPart_04_mistake));

        if (m_handsTrack != null)
        {
            if (!m_handsTrack.IsComplete) yield return new WaitForSpineAnimationComplete(m_handsTrack);
        }

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_accidentPart_01, false);
        yield return StartCoroutine(PlayAnimationsSequence(m_interactionsOutput));

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_accidentPart_05, false);
        m_handAnimState.TimeScale = 1f;
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    private IEnumerator HopSequence()
    {
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[0], m_settings.m_hopPart_02, m_settings.m_hopPart_02_mistake));
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[1], m_settings.m_hopPart_03, m_settings.m_hopPart_03_mistake));

        if (m_handsTrack != null)
        {
            if (!m_handsTrack.IsComplete) yield return new WaitForSpineAnimationComplete(m_handsTrack);
        }

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_hopPart_01, false);
        yield return StartCoroutine(PlayAnimationsSequence(m_interactionsOutput));

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_hopPart_04, false);
        m_handAnimState.TimeScale = 1f;
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    private IEnumerator ShiftSequence()
    {
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[0], m_settings.m_shiftPart_02, m_settings.m_shiftPart_02_mistake));
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[1], m_settings.m_shiftPart_03, m_settings.m_shiftPart_03_mistake));
        m_interactionsOutput.Add(new InteractionOutput(m_techniqueData.inputOrder[2], m_settings.m_shiftPart_04, m_settings.m_shiftPart_04_mistake));

        if (m_handsTrack != null)
        {
            if (!m_handsTrack.IsComplete) yield return new WaitForSpineAnimationComplete(m_handsTrack);
        }

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_shiftPart_01, false);
        yield return StartCoroutine(PlayAnimationsSequence(m_interactionsOutput));

        m_handsTrack = m_handAnimState.SetAnimation(0, m_settings.m_shiftPart_05, false);
        m_handAnimState.TimeScale = 1f;
        yield return new WaitForSpineAnimationComplete(m_handsTrack);

        yield return m_settings.techPhaseController.CompletedPhase("end");

        enabled = false;
    }

    /// <summary>
    /// Shows the steps' rhythm prompts one at a time and queues each step's animation on layer 0 as
    /// its prompt ends. It finishes after every step has been shown and resolved, then waits for
    /// the last queued animation. The step currently allowed to open is tracked by
    /// currentDisplayIndex, which moves on only when a prompt is resolved.
    /// </summary>
    private IEnumerator PlayAnimationsSequence(List<InteractionOutput> output)
    {
        float animTime = 0f;
        List<Interaction> interactionList = new List<Interaction>();
        List<int> outputIndex = new List<int>();
        int currentDisplayIndex = 0;
        TrackEntry finalTrack = null;
        while (true)
        {
            animTime += Time.deltaTime;

            // Manage Interaction to open
            for (int i = 0; i < output.Count; i++)
            {
                // Only the step at currentDisplayIndex that has not yet been shown is opened, so
                // at most one prompt is live. With three steps, step 0 opens first, and step 1
                // opens on the frame after step 0 is resolved.
                if (!output[i].displayed && i == currentDisplayIndex)
                {
                    Interaction interaction = null;

                    switch (output[i].point)
                    {
                        case InteractionPoint.S:
                            interaction = m_sInteraction;
                            break;
                        case InteractionPoint.N:
                            interaction = m_nInteraction;
                            break;
                        case InteractionPoint.W:
                            interaction = m_wInteraction;
                            break;
                        case InteractionPoint.E:
                            interaction = m_eInteraction;
                            break;
                    }

                    if (interaction != null)
                    {
                        interaction.ActivateRhythm(InteractionType.Pressed, m_settings.m_rhythmSignalDuration);
                        interactionList.Add(interaction);
                        outputIndex.Add(i);
                    }

                    output[i].displayed = true;
                }
            }

            // Monitor Interaction to display the corresponding animation
            int interactionCount = interactionList.Count;
            // A prompt that is no longer active has either been missed or hit. In both cases the
            // step's animation is appended with AddAnimation at delay 0, so it plays after the
            // track queued before it. The loop handles one resolution per frame because of the
            // break.
            for (int i = 0; i < interactionCount; i++)
            {
                // On a miss, the technique's failed flag is set if one is assigned, suspicion
                // rises and the rhythm mistake flag is raised. Because only one prompt is live,
                // outputIndex[i] equals currentDisplayIndex here, so the flag just set makes the
                // queue pick falseAnim.
                if (!interactionList[i].isActive && interactionList[i].hasMissedRhythm)
                {
                    if (failedTechniqueVar != null)
                    {
                        if (!failedTechniqueVar.value) { failedTechniqueVar.value = true; }
                    }

                    suspicionSystem.Mistake(m_settings.m_mistakeSuspicion);
                    m_settings.m_hasMadeRhythmMistake.value = true;
                    output[currentDisplayIndex].playFalseAnim = true;
                    finalTrack = m_handAnimState.AddAnimation(0, output[outputIndex[i]].playFalseAnim ? output[outputIndex[i]].falseAnim : output[outputIndex[i]].correctAnim, false, 0f);
                    interactionList.RemoveAt(i);
                    outputIndex.RemoveAt(i);
                    currentDisplayIndex++;
                    break;
                }
                else if (!interactionList[i].isActive && !interactionList[i].hasMissedRhythm)
                {
                    // A hit that also counts as perfectly timed lowers suspicion; an ordinary hit
                    // only queues the correct animation.
                    if (interactionList[i].PerfectTimed)
                    {
                        suspicionSystem.PerfectRhythm(m_settings.m_perfectRhythmReduction);
                    }

                    finalTrack = m_handAnimState.AddAnimation(0, output[outputIndex[i]].playFalseAnim ? output[outputIndex[i]].falseAnim : output[outputIndex[i]].correctAnim, false, 0f);
                    interactionList.RemoveAt(i);
                    outputIndex.RemoveAt(i);
                    currentDisplayIndex++;
                    break;
                }
            }

            // All interactions handled, stop the loop
            bool allDisplayed = interactionList.Count == 0;
            if (allDisplayed)
            {
                for (int i = 0; i < output.Count; i++)
                {
                    if (!output[i].displayed)
                    {
                        allDisplayed = false;
                    }
                }
            }

            if (allDisplayed)
            {
                break;
            }

            yield return null;
        }

        // finalTrack is the last part queued, so the caller's closing animation starts only after
        // the whole chain has played.
        yield return new WaitForSpineAnimationComplete(finalTrack);
    }
}
