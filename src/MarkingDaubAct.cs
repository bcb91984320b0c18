/*
 * Runs one card-marking technique on an animated Spine hand. The player picks a card to bring to
 * the top of the hand, picks red or black, then steers the hand to one of four corners and
 * confirms, which daubs the top card and adds it to the deck. Run resets state and the skeleton,
 * then starts a chain of coroutines: CardSelect starts ColorSelector, and ColorSelector starts
 * MarkCard. In tutorial mode the chain can begin at a later stage, and a failed tutorial check
 * stops it. Input callbacks only write flags and a vector, which the coroutines poll every frame.
 * Exit and reset game events stop the running stage and then either play a closing clip or restart
 * from card selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Interactions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;


/// <summary>
/// Listens for the exit and reset events held in m_settings, but only while enabled. The hand skin
/// is always rebuilt from the player skin plus one named hand skin, and the card images are placed
/// again after each rebuild.
/// </summary>
public class MarkingDaubAct : Technique, IGameEventListener
{
    /// <summary>
    /// Colour chosen in ColorSelector, or forced by MarkCard in tutorial stages entered directly.
    /// It decides the hand skin, the select animation, the daub colour and how the result is
    /// judged.
    /// </summary>
    private enum ColorPicked
    {
        Red,
        Black
    }

    /// <summary>
    /// Corner the hand is posed at while marking. Each corner stands for a card value and a daub
    /// position: Top is Ace and top-right, Right is King and bottom-right, Bottom is Queen and
    /// bottom-left, Left is Jack and top-left. None means that no corner is shown or requested.
    /// </summary>
    private enum SelectionDirection
    {
        None,
        Top,
        Right,
        Bottom,
        Left
    }

    /*
     * Constants
     */
    private const int SIGNAL_COUNT = 4;

    #region  Inspector Property
    /// <summary>
    /// Holds every animation name, skin name, game event and shared variable read here. Most
    /// animation lists are indexed by hand size minus one, through m_index; the rearrange list is
    /// indexed by hand size minus two.
    /// </summary>
    [InspectorButton("DebugRun", typeof(MarkingDaubAct), false, null, false, null)]
    [SerializeField] private MarkingDaubSettings m_settings;

    /// <summary>
    /// Spine hand whose skin is rebuilt at each stage and whose track 0 plays every animation
    /// started here.
    /// </summary>
    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_handSkeleton;

    /// <summary>
    /// Pressed to choose black or red in ColorSelector. DeactivateInput flushes and deactivates
    /// both.
    /// </summary>
    [Header("Interactions")]
    [SerializeField] private InteractionController m_interactionRed;
    [SerializeField] private InteractionController m_interactionBlack;
    /// <summary>
    /// Scroll-style pointer interaction, used only without a gamepad. Its x and y pick a corner in
    /// MarkCard, and its release confirms the mark.
    /// </summary>
    [SerializeField] private Interaction m_interactionMain;
    /// <summary>
    /// Gamepad highlights for card selection. Index i stands for hand position i, and the last
    /// element stands for the top card whatever the hand size.
    /// </summary>
    [Space]
    [SerializeField] private Interaction[] m_selectionArrow;
    /// <summary>
    /// Pointer counterparts of the arrows. When the hand's count differs from this array's length,
    /// the last element also maps to the top card.
    /// </summary>
    [SerializeField] private Interaction[] m_interactionSelection;
    /// <summary>
    /// Shows the value the current corner stands for, tinted for the picked colour, and is cleared
    /// at each stage change.
    /// </summary>
    [SerializeField] private MarkingDaubUI m_uiController;

    /// <summary>
    /// When true, Run enters the stages by m_tutorialCheckpointIndex and each stage reports pass or
    /// fail to the phase controller. failedTechniqueVar is never touched in this mode.
    /// </summary>
    [Space]
    [SerializeField] private bool m_tutorialMode;
    #endregion

    #region Controller input
    /// <summary>
    /// Lowered during free marking only for a gamepad and raised everywhere else.
    /// preventRightButtonDisplayVar is raised and lowered in step with it.
    /// </summary>
    [SerializeField] private BoolVar m_controllerPreventDisplayVar;

    /// <summary>
    /// Slot and attachment names for the resting hand, parallel by index. Hand position i uses
    /// entry i, while the last card in m_hand, the top card, always uses the final TopCard entry.
    /// </summary>
    private readonly string[] m_slotName = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    private readonly string[] m_attachmentName = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>
    /// Names used while cards are rearranged. They start at position 1, so hand position i uses
    /// entry i - 1, which names position i; the final entry is for the top card.
    /// </summary>
    private readonly string[] m_slotNameAlternative = { "Common/cardblank1B", "Common/cardblank2B", "Common/cardblank3B", "Common/cardblank4B", "Common/cardblank5B", "TopCardB" };
    private readonly string[] m_attachmentNameAlternative = { "Card 1B", "Card 2B", "Card 3B", "Card 4B", "Card 5B", "TopCardB" };
    #endregion

    #region Private Variables
    /// <summary>
    /// Hand being played. Its last element is the top card, the one that is marked and removed.
    /// </summary>
    private Cards m_hand;
    /// <summary>
    /// Deck that receives the marked card.
    /// </summary>
    private CardsVar m_deck;

    private ColorPicked m_pickedColor;
    
    private Daub m_markedLocation;


    private IEnumerator m_handSignalRoutine;

    /// <summary>
    /// Corner the hand is currently posed at. ChangeAnimation plans its clips from it, and MarkCard
    /// picks the daub from it.
    /// </summary>
    private SelectionDirection m_curDir;
    /// <summary>
    /// Corner last requested by input. A request equal to it is ignored, so holding a direction
    /// does not replay animations.
    /// </summary>
    private SelectionDirection m_nextDir;

    /// <summary>
    /// Index into the per-size animation lists, set to hand size minus one by Run and ResetHand. It
    /// is not lowered when the marked card leaves the hand, so the mark clip still matches the hand
    /// the player saw.
    /// </summary>
    private int m_index;
    /// <summary>
    /// CardSelect uses it as the lowest selectable position and as the target when right-stepping
    /// wraps.
    /// </summary>
    private int m_markCount = 0;

    /// <summary>
    /// While selecting, this holds an arrow or selection index, so for the top card it may be the
    /// last array index rather than hand size minus one.
    /// </summary>
    private int m_chosenCardIndex;

    /// <summary>
    /// Set once MarkCard reaches free marking. ExitRoutine then plays a mark clip instead of the
    /// exit clip.
    /// </summary>
    private bool m_markCard;
    /// <summary>
    /// Set when a tutorial colour stage passes. MarkCard then keeps that colour and skin and runs
    /// the guided corner demo.
    /// </summary>
    private bool m_continousToMarkCard;

    /// <summary>
    /// Player skin fetched in Run. It is re-added after every Skin.Clear so that the hand keeps the
    /// player's attachments.
    /// </summary>
    private Skin m_playerSkin;

    // Properties
    private Spine.AnimationState m_handAnimState => m_handSkeleton.AnimationState;
    #endregion
    
    // Pointer Interaction
    private GameplayInputActions m_inputActions;
    /// <summary>
    /// Last stick or pointer vector, written by the performed callback and polled every frame by
    /// CardSelect and MarkCard with their own dead zones.
    /// </summary>
    private Vector2 m_inputPosition;

    /// <summary>
    /// Fixed in _OnEnable from the active scheme. _OnDisable reads it to remove the same handlers
    /// it added, so it must not change while the component is enabled.
    /// </summary>
    private bool m_controllerInputDevice;
    
    /// <summary>
    /// Held-state flags, subscribed only for a gamepad. Each one rises on its started or performed
    /// callback and falls on canceled, so it stays true while the button is down.
    /// </summary>
    private bool m_validationButtonPress;
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    public override string TechniqueName
    {
        get { return "Marking Daub"; }
    }

    /// <summary>
    /// Write-only switch, set before Run to choose between tutorial and normal play.
    /// </summary>
    public bool TutorialMode { set { m_tutorialMode = value; } }

    /// <summary>
    /// Stores the raw vector; the threshold checks happen in the coroutines that read it.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        this.m_inputPosition = ctx.ReadValue<Vector2>();
    }
    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_validationButtonPress = true;
    }
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validationButtonPress = false;
    }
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
    
    /// <summary>
    /// Caches the gameplay action set, through which _OnEnable and _OnDisable subscribe and
    /// unsubscribe.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Registers both event listeners and both action maps. For a gamepad it subscribes the stick,
    /// the validation button and the four d-pad directions; for keyboard and mouse it subscribes
    /// only the pointer vector.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        
        m_settings.m_exitEvent.RegisterListener(this);

        m_settings.m_resetTechnique.RegisterListener(this);

        // Read once here, so a scheme switch while enabled does not change which handlers are
        // attached.
        m_controllerInputDevice = (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad);
        
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        
        // Controller input
        if (m_controllerInputDevice == true)
        {
            m_inputActions.Pointer.PointerInteractionController.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.ValidateBinding.started += OnValidateBindingStarted;
            m_inputActions.Pointer.ValidateBinding.canceled += OnValidateBindingCanceled;
            
            // The d-pad "Started" handlers are attached to performed, so each flag rises when its
            // action performs and falls when it is canceled.
            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        // Keyboard/Mouse input
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
        }
        
        // Both display-prevention flags start raised; only MarkCard lowers them, during free
        // marking.
        this.preventRightButtonDisplayVar.value = true;
        m_controllerPreventDisplayVar.value = true;
    }

    /// <summary>
    /// Undoes _OnEnable through the same branches. This only matches if m_controllerInputDevice
    /// kept the value it had at enable time.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        m_settings.m_exitEvent.UnregisterListener(this);
        m_settings.m_resetTechnique.UnregisterListener(this);
        
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        
        // Controller input
        if (m_controllerInputDevice == true)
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
        // Keyboard/Mouse input
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
        }
    }

    /// <summary>
    /// Builds a five-card hand from a fresh debug deck, taking each card from index 0, and runs the
    /// technique with that deck as the receiving deck.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_debugDeck.value.FreshDeck(true);

        Cards hand = new Cards();

        for (int i = 0; i < 5; i++)
        {
            hand.Add(m_settings.m_debugDeck.value.Take(0));
        }

        this.Run(hand, m_settings.m_debugDeck);
    }

    /// <summary>
    /// Entry point. It stops any running stage and input, resets the per-run state, rebuilds the
    /// hand skin, places the card images and the resting loop, then starts the first stage.
    /// </summary>
    public void Run(Cards hand, CardsVar deck)
    {
        this.enabled = true;
        // Stopping coroutines first means that a repeated Run never leaves an old stage polling
        // input alongside the new one.
        this.StopAllCoroutines();
        DeactivateInput();
        m_settings.m_objectiveText.value = "";

        m_hand = hand;
        m_deck = deck;
        // With five cards m_index is 4, which selects entry 4 of every list indexed by it.
        m_index = m_hand.Count - 1;

        m_markedLocation = Daub.None;
        m_markCount = 0;
        // Both corners start as None. The first push in any direction therefore differs from
        // m_nextDir and counts as a new request.
        m_curDir = SelectionDirection.None;
        m_nextDir = SelectionDirection.None;

        m_markCard = false;
        m_continousToMarkCard = false;

        m_uiController.ResetChoice();

        preventRightButtonDisplayVar.value = true;
        m_controllerPreventDisplayVar.value = true;
        
        var _ = m_hand.Count;


        // The player skin is fetched against this hand's skeleton so that its attachments fit the
        // slots used below.
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handSkeleton.Skeleton);

        // 1.1. Reset skin
        m_handSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));

        // 1.2. Adding player skin
        m_handSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);

        // 1.3. Adding hand skins
        m_handSkeleton.Skeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_settings.m_initSkin));

        // 2.1. Set Slots To Setup Pose
        m_handSkeleton.Skeleton.SetSlotsToSetupPose();

        // 2.2. Update skeleton cache
        m_handSkeleton.Skeleton.UpdateCache();

        // 3.1. Update Skeleton
        m_handSkeleton.Update(0.0f);

        // 3.2. Force apply animation again
        m_handAnimState.Apply(m_handSkeleton.Skeleton);

        // Card images are set on attachments of the skin just built, so this call must follow the
        // rebuild. The resting loop is chosen by hand size, so a one-card hand uses entry 0.
        SetUpCards();
        m_handAnimState.SetAnimation(0, m_settings.m_staticAnim[m_hand.Count - 1], true);

        // Checkpoints 0 and 3 start at card selection, 1 and 4 at colour choice, and 2 and 5 at
        // marking. Any other index starts no stage, leaving the component enabled and idle.
        if (this.m_tutorialMode == true)
        {
            switch (m_settings.m_tutorialCheckpointIndex.value)
            {
                case 0:
                    StartCoroutine(CardSelect());
                    break;
                case 1:
                    StartCoroutine(ColorSelector());
                    break;
                case 2:
                    StartCoroutine(MarkCard());
                    break;
                case 3:
                    StartCoroutine(CardSelect());
                    break;
                case 4:
                    StartCoroutine(ColorSelector());
                    break;
                case 5:
                    StartCoroutine(MarkCard());
                    break;
            }
        }
        else
        {
            StartCoroutine(CardSelect());
        }
    }

    /// <summary>
    /// Restarts from card selection with the current contents of m_hand, so an earlier
    /// rearrangement stays in place. Fields such as m_pickedColor, m_markCard and
    /// m_continousToMarkCard keep their values, and the restart uses CardSelect even in tutorial
    /// mode.
    /// </summary>
    private void ResetHand()
    {
        StopAllCoroutines();

        DeactivateInput();

        m_index = m_hand.Count - 1;

        m_markedLocation = Daub.None;

        m_curDir = SelectionDirection.None;
        m_nextDir = SelectionDirection.None;

        m_uiController.ResetChoice();

        // The skin is not rebuilt here, so the images go onto whichever skin the hand currently
        // has.
        SetUpCards();
        m_handAnimState.SetAnimation(0, m_settings.m_staticAnim[m_hand.Count - 1], true);
        StartCoroutine(CardSelect());
    }

    /// <summary>
    /// Switches off every interaction this component uses and also flushes both colour controllers.
    /// It is called at stage boundaries, on reset and on exit, so no stage starts with another
    /// stage's input still live.
    /// </summary>
    private void DeactivateInput()
    {
        m_interactionRed.FlushState();
        m_interactionBlack.FlushState();

        m_interactionRed.Deactivate();
        m_interactionBlack.Deactivate();

        m_interactionMain.Deactivate();
        for (int i = 0; i < m_selectionArrow.Length; i++)
        {
            m_selectionArrow[i].Deactivate();
        }
        for (int i = 0; i < m_interactionSelection.Length; i++)
        {
            m_interactionSelection[i].Deactivate();
        }
    }

    /// <summary>
    /// Writes each card's atlas region onto its slot attachment in the current skin: position i
    /// uses slot i, and the last card uses TopCard. With three cards, cards 0 and 1 go to
    /// cardblank0 and cardblank1, card 2 goes to TopCard, and cardblank2 is not written.
    /// </summary>
    private void SetUpCards()
    {
        Skeleton handSkeleton = m_handSkeleton.Skeleton;
                    
        for (int i = 0; i < m_hand.Count; i++)
        {
            if (i == m_hand.Count - 1)
            {
                handSkeleton.Skin.GetAttachment(
                    m_slotName[m_slotName.Length - 1],
                    m_attachmentName[m_attachmentName.Length - 1],
                    handSkeleton)
                    .SetRegion(CardAtlasRegions.instance[m_hand[i]]);
            }
            else
            {
                handSkeleton.Skin.GetAttachment(
                    m_slotName[i],
                    m_attachmentName[i],
                    handSkeleton)
                    .SetRegion(CardAtlasRegions.instance[m_hand[i]]);

            }
        }
        handSkeleton.UpdateCache();
    }

    /// <summary>
    /// Rotates the hand so that the chosen card becomes the last, top card while the cyclic order
    /// is kept. For example, [A, B, C, D, E] with chosen 1 gives [C, D, E, A, B]. The chosen index
    /// must be below the hand size, and the count is unchanged.
    /// </summary>
    private void RearrangeCards(int chosenCard)
    {
        // The temporary list always ends up with exactly m_hand.Count cards, so the copy back
        // below overwrites every position.
        List<Card> _temp = new List<Card>();
        // Cards after the chosen card move to the front
        for (int i = chosenCard + 1; i < m_hand.Count; i++)
        {
            _temp.Add(m_hand[i]);
        }

        // Cards up to the chosen card are placed after them
        for (int i = 0; i <= chosenCard; i++)
        {
            _temp.Add(m_hand[i]);
        }

        for (int i = 0; i < m_hand.Count; i++)
        {
            m_hand[i] = _temp[i];
        }
    }

    /// <summary>
    /// Places cards on the rearrange skin. Cards up to the chosen one keep the normal slots, later
    /// cards use the alternative set at the same position number, and the top card uses TopCardB.
    /// With five cards and chosen 1, cards 0 and 1 go to cardblank0 and cardblank1, cards 2 and 3
    /// go to cardblank2B and cardblank3B, and card 4 goes to TopCardB.
    /// </summary>
    private void SetUpShuffleCards(int chosenCard)
    {
        Skeleton handSkeleton = m_handSkeleton.Skeleton;
                    
        for (int i = 0; i < m_hand.Count; i++)
        {
            if (i == m_hand.Count - 1)
            {
                handSkeleton.Skin.GetAttachment(
                    m_slotNameAlternative[m_slotNameAlternative.Length - 1],
                    m_attachmentNameAlternative[m_attachmentNameAlternative.Length - 1],
                    handSkeleton)
                    .SetRegion(CardAtlasRegions.instance[m_hand[i]]);
            }
            else if (i <= chosenCard)
            {
                handSkeleton.Skin.GetAttachment(
                    m_slotName[i],
                    m_attachmentName[i],
                    handSkeleton)
                    .SetRegion(CardAtlasRegions.instance[m_hand[i]]);
            }
            else
            {
                handSkeleton.Skin.GetAttachment(
                    m_slotNameAlternative[i - 1],
                    m_attachmentNameAlternative[i - 1],
                    handSkeleton)
                    .SetRegion(CardAtlasRegions.instance[m_hand[i]]);

            }
        }
        handSkeleton.UpdateCache();
    }

    /// <summary>
    /// Card-selection stage. It waits for the "run" phase, then lets the player pick a card with
    /// the gamepad arrows or the pointer targets. If the pick is below the top card, it plays the
    /// rearrange clip and rotates the hand so that the pick becomes the top card. Afterwards it
    /// moves on to ColorSelector, or in tutorial mode to the pass or fail check.
    /// </summary>
    private IEnumerator CardSelect()
    {
        DeactivateInput();

        // Selection always starts at position 0, the first arrow.
        m_chosenCardIndex = 0;
        yield return m_settings.techPhaseController.CompletedPhase("run");

        int startSelectionPoint = m_markCount;

        if (m_controllerInputDevice == true)
        {
            for (int i = 0; i < m_interactionSelection.Length; i++)
            {
                m_interactionSelection[i].Deactivate();
            }
            for (int i = startSelectionPoint; i < m_selectionArrow.Length; i++)
            {
                if (i == m_chosenCardIndex)
                {
                    m_selectionArrow[i].Activate(InteractionType.Pressed, false, false, false);
                }
                else
                {
                    m_selectionArrow[i].Deactivate();
                }
            }
            
            // pressed latches one step per tilt: it clears only once the stick is back within 0.15
            // and both side d-pad buttons are up. change records that the arrows were hidden
            // because input was blocked or dialogue was showing.
            bool pressed = false;
            bool change = false;
            
            while (true)
            {
                // While input is blocked or dialogue is showing, the arrows are hidden once and
                // the loop then only waits a frame at a time.
                if (m_settings.m_blockInput.value == true || 
                    m_settings.m_dialogueDisplayed.value == true)
                {
                    if (change == false)
                    {
                        change = true;
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            m_selectionArrow[i].Deactivate();
                        }
                    }
                }
                
                if ((m_settings.m_blockInput.value == true || 
                     m_settings.m_dialogueDisplayed.value == true) &&
                    change == true)
                {
                    yield return null;
                }
                else
                {
                    // When the block lifts, the arrow for the current choice is lit again.
                    if (change == true && 
                        m_settings.m_blockInput.value == false &&
                        m_settings.m_dialogueDisplayed.value == false)
                    {
                        change = false;
                        
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            if (i == m_chosenCardIndex)
                            {
                                m_selectionArrow[i].Activate(InteractionType.Pressed, false, false, false);
                            }
                            else
                            {
                                m_selectionArrow[i].Deactivate();
                            }
                        }
                    }
                    
                    // Stepping right wraps from the top card's arrow to startSelectionPoint, jumps
                    // from the card just below the top to the last arrow, and otherwise moves one
                    // place. With five cards, 3 goes to the last arrow, and the last arrow wraps
                    // to 0 when there are at least five arrows.
                    if (m_inputPosition.x > .15f || m_dpadEastButtonPress == true)
                    {
                        if (pressed == false)
                        {
                            pressed = true;
                            
                            if (m_chosenCardIndex + 1 >= m_hand.Count)
                            {
                                m_chosenCardIndex = startSelectionPoint;
                            }
                            else if (m_chosenCardIndex + 1 == m_hand.Count - 1)
                            {
                                m_chosenCardIndex = m_selectionArrow.Length - 1;
                            }
                            else
                            {
                                m_chosenCardIndex++;
                            }
                            
                            for (int i = 0; i < m_selectionArrow.Length; i++)
                            {
                                if (i == m_chosenCardIndex)
                                {
                                    m_selectionArrow[i].Activate(InteractionType.Pressed, false, false, false);
                                }
                                else
                                {
                                    m_selectionArrow[i].Deactivate();
                                }
                            }
                        }
                    }
                    // Stepping left mirrors this: going below startSelectionPoint wraps to the
                    // last arrow, and the last arrow goes to hand size minus two, the card just
                    // below the top. With five cards, 0 goes to the last arrow, which then goes to
                    // 3.
                    if (m_inputPosition.x < -.15f || m_dpadWestButtonPress == true)
                    {
                        if (pressed == false)
                        {
                            pressed = true;
                            
                            if (m_chosenCardIndex - 1 < startSelectionPoint)
                            {
                                m_chosenCardIndex = m_selectionArrow.Length - 1;
                            }
                            else if (m_chosenCardIndex == m_selectionArrow.Length - 1)
                            {
                                m_chosenCardIndex = m_hand.Count - 2;
                            }
                            else
                            {
                                m_chosenCardIndex--;
                            }
                            
                            for (int i = 0; i < m_selectionArrow.Length; i++)
                            {
                                if (i == m_chosenCardIndex)
                                {
                                    m_selectionArrow[i].Activate(InteractionType.Pressed, false, false, false);
                                }
                                else
                                {
                                    m_selectionArrow[i].Deactivate();
                                }
                            }
                        }
                    }
                    else if (Mathf.Abs(m_inputPosition.x) < .15f && 
                        m_dpadEastButtonPress == false && 
                        m_dpadWestButtonPress == false)
                    {
                        // Because this branch follows the left check, holding right also keeps the
                        // latch set until the stick is neutral again.
                        pressed = false;
                    }
                    
                    // Confirming ends the selection, but never while input is blocked or dialogue
                    // is showing.
                    if (m_validationButtonPress == true && 
                        m_settings.m_blockInput.value == false &&
                        m_settings.m_dialogueDisplayed.value == false)
                    {
                        for (int i = 0; i < m_selectionArrow.Length; i++)
                        {
                            m_selectionArrow[i].Deactivate();
                        }
                        
                        break;
                    }
                    
                    yield return null;
                }
            }
        }
        else if (m_controllerInputDevice == false)
        {
            // Pointer path: every gamepad arrow is hidden, and the selection targets from
            // startSelectionPoint upward are armed.
            for (int i = 0; i < m_selectionArrow.Length; i++)
            {
                m_selectionArrow[i].Deactivate();
            }
            for (int i = startSelectionPoint; i < m_interactionSelection.Length; i++)
            {
                m_interactionSelection[i].Activate(InteractionType.None, false);
            }
            
            bool change = false;
            bool pressed = false;
            while (true)
            {
                
                // In this loop pressed marks that the targets were hidden for a block or for
                // dialogue. They are re-armed from startSelectionPoint once both conditions clear.
                if (m_settings.m_blockInput.value == true || m_settings.m_dialogueDisplayed.value == true)
                {
                    if (pressed == false)
                    {
                        pressed = true;
                        for (int i = 0; i < m_interactionSelection.Length; i++)
                        {
                            m_interactionSelection[i].Deactivate();
                        }
                    }
                }

                if ((m_settings.m_blockInput.value == true || m_settings.m_dialogueDisplayed.value == true) && pressed == true)
                {
                    yield return null;
                }
                else
                {

                    if (pressed == true && m_settings.m_blockInput.value == false && m_settings.m_dialogueDisplayed.value == false)
                    {
                        pressed = false;
                        for (int i = startSelectionPoint; i < m_interactionSelection.Length; i++)
                        {
                            m_interactionSelection[i].Activate(InteractionType.None, false);
                        }
                    }

                    // The first target released after a press gives the choice. If the hand size
                    // differs from the target count, the last target maps to the top card: with
                    // four cards and six targets, target 5 gives position 3.
                    for (int i = 0; i < m_interactionSelection.Length; i++)
                    {
                        if (m_interactionSelection[i].hasReleasedAfterHavingBeenPressed)
                        {
                            change = true;
                            if (m_hand.Count != m_interactionSelection.Length && i == m_interactionSelection.Length - 1)
                            {
                                m_chosenCardIndex = m_hand.Count - 1;
                                break;
                            }

                            m_chosenCardIndex = i;
                            break;
                        }
                    }

                    if (change == true)
                    {
                        for (int i = 0; i < m_interactionSelection.Length; i++)
                        {
                            m_interactionSelection[i].Deactivate();
                        }

                        break;
                    }

                    yield return null;
                }
            }
        }

        DeactivateInput();

        // Only a pick below the top card runs the rearrange sequence; choosing the top card skips
        // straight to the checks.
        if (m_chosenCardIndex < m_hand.Count - 1)
        {
            // The rearrange skin for the chosen position replaces the hand skin, and the player's
            // attachments are kept.
            Skeleton handSkeleton = m_handSkeleton.Skeleton;
            handSkeleton.Skin.Clear();

            // 1.1. Adding player skin
            handSkeleton.Skin.AddAttachments(m_playerSkin);

            // 1.2. Adding hand skins
            handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_handRearrangeSkins[m_chosenCardIndex]));

            // 2.1. Set Slots To Setup Pose
            handSkeleton.SetSlotsToSetupPose();

            // 2.2. Update skeleton cache
            handSkeleton.UpdateCache();

            // 3.1. Force apply animation again
            m_handAnimState.Apply(handSkeleton);

            // Cards are placed on the rearrange slots before the clip starts, so the motion begins
            // from the current order.
            SetUpShuffleCards(m_chosenCardIndex);

            // The rearrange clip is picked by hand size minus two, so a five-card hand uses entry
            // 3.
            TrackEntry handEntry = m_handAnimState.SetAnimation(0, m_settings.m_rearrangeAnim[m_hand.Count - 2], false);
            m_handSkeleton.Update(0.0f);
            m_handSkeleton.Skeleton.UpdateCache();
            yield return new WaitForSpineEvent(m_handAnimState, this.m_settings.m_rearrangeEvent);

            // At the clip's rearrange event the hand is rotated and the images are placed again,
            // so the swap happens mid-motion.
            RearrangeCards(m_chosenCardIndex);
            SetUpShuffleCards(m_chosenCardIndex);

            yield return new WaitForSpineAnimationComplete(handEntry);
            
            // Once the clip ends, the skin named m_blackSkin is rebuilt and SetUpCards puts the
            // rotated hand onto the normal slots.
            handSkeleton.Skin.Clear();

            // 1.1. Adding player skin
            handSkeleton.Skin.AddAttachments(m_playerSkin);

            // 1.2. Adding hand skins
            handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_blackSkin));

            // 2.1. Set Slots To Setup Pose
            handSkeleton.SetSlotsToSetupPose();

            // 2.2. Update skeleton cache
            handSkeleton.UpdateCache();

            // 3.1. Force apply animation again
            m_handAnimState.Apply(handSkeleton);

            this.SetUpCards();
        }


        // Tutorial check on the new top card. Checkpoint 0 needs an Ace, King, Queen or Jack, and
        // checkpoint 3 needs a Two to Five. A pass moves on to colour choice, and any other result
        // reports "fail" and disables the component.
        if (m_tutorialMode == true)
        {
            if (
                   (this.m_settings.m_tutorialCheckpointIndex.value == 0
                 && (this.m_hand[m_hand.Count - 1].value == CardValue.Ace
                  || this.m_hand[m_hand.Count - 1].value == CardValue.King
                  || this.m_hand[m_hand.Count - 1].value == CardValue.Queen
                  || this.m_hand[m_hand.Count - 1].value == CardValue.Jack))
                ||
                   (this.m_settings.m_tutorialCheckpointIndex.value == 3
                 && (this.m_hand[m_hand.Count - 1].value == CardValue.Two
                  || this.m_hand[m_hand.Count - 1].value == CardValue.Three
                  || this.m_hand[m_hand.Count - 1].value == CardValue.Four
                  || this.m_hand[m_hand.Count - 1].value == CardValue.Five))
                )
            {
                yield return m_settings.techPhaseController.CompletedPhase("pass");
                StartCoroutine(ColorSelector());
            }
            else
            {
                yield return m_settings.techPhaseController.CompletedPhase("fail");
                this.enabled = false;
            }
        }
        else
        {
            StartCoroutine(ColorSelector());
        }
    }

    /// <summary>
    /// Colour stage. It plays the select clip, arms the black and red controllers and waits for a
    /// press, re-arming them after any block. It then applies the matching skin and select clip and
    /// starts MarkCard, unless a tutorial check fails first.
    /// </summary>
    private IEnumerator ColorSelector()
    {
        TrackEntry handEntry;
        handEntry = m_handAnimState.SetAnimation(0, m_settings.m_selectAnim[m_hand.Count - 1], false);
        yield return new WaitForSpineAnimationComplete(handEntry);

        // Starts true when input is blocked, so that the loop arms the controllers as soon as the
        // block lifts.
        bool interactionDeactivated = m_settings.m_blockInput.value;
        if (m_settings.m_blockInput.value == false)
        {
            m_interactionBlack.FlushState();
            m_interactionRed.FlushState();

            m_interactionBlack.Activate(InteractionFlags.Pressed);
            m_interactionRed.Activate(InteractionFlags.Pressed);
        }

        while (true)
        {
            // While input is blocked, all input is switched off every frame and nothing is read.
            if (m_settings.m_blockInput.value == true)
            {
                DeactivateInput();
                interactionDeactivated = true;
                yield return null;
            }
            else
            {
                if (interactionDeactivated == true)
                {
                    interactionDeactivated = false;

                    m_interactionBlack.FlushState();
                    m_interactionRed.FlushState();

                    m_interactionBlack.Activate(InteractionFlags.Pressed);
                    m_interactionRed.Activate(InteractionFlags.Pressed);
                }

                // Black is checked first, so if both controllers report a press in the same frame,
                // Black wins.
                if (m_interactionBlack.HasPressed)
                {
                    m_pickedColor = ColorPicked.Black;
                    break;
                }

                else if (m_interactionRed.HasPressed)
                {
                    m_pickedColor = ColorPicked.Red;
                    break;
                }

                yield return null;
            }
        }

        // In tutorial mode, checkpoint 1 needs Red and checkpoint 4 needs Black. A pass sets
        // m_continousToMarkCard, so MarkCard keeps this colour and runs the guided demo; a fail
        // disables the component before any skin change.
        if (m_tutorialMode == true)
        {
            if (
                   (this.m_settings.m_tutorialCheckpointIndex.value == 1
                 && this.m_pickedColor == ColorPicked.Red)
                ||
                   (this.m_settings.m_tutorialCheckpointIndex.value == 4
                 && this.m_pickedColor == ColorPicked.Black)
                )
            {
                yield return m_settings.techPhaseController.CompletedPhase("pass");
                this.m_continousToMarkCard = true;
            }
            else
            {
                yield return m_settings.techPhaseController.CompletedPhase("fail");
                this.DeactivateInput();
                this.enabled = false;
                yield break;
            }
        }

        this.DeactivateInput();

        // The colour skin is rebuilt from the player skin plus the red or black hand skin.
        // SetUpCards then gives its card attachments the hand's images, and the select clip is
        // chosen by m_index.
        TrackEntry colorEntry = null;
        switch (m_pickedColor)
        {
            case ColorPicked.Red:
                Skeleton handSkeleton = m_handSkeleton.Skeleton;
                handSkeleton.Skin.Clear();

                // 1.1. Adding player skin
                handSkeleton.Skin.AddAttachments(m_playerSkin);

                // 1.3. Adding hand skins
                handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_redSkin));

                // 2.1. Set Slots To Setup Pose
                handSkeleton.SetSlotsToSetupPose();

                // 2.2. Update skeleton cache
                handSkeleton.UpdateCache();

                // 3.1. Force apply animation again
                m_handAnimState.Apply(handSkeleton);

                colorEntry = m_handAnimState.SetAnimation(0, m_settings.m_redSelectAnim[m_index], false);
                break;
            case ColorPicked.Black:
                handSkeleton = m_handSkeleton.Skeleton;
                handSkeleton.Skin.Clear();

                // 1.1. Adding player skin
                handSkeleton.Skin.AddAttachments(m_playerSkin);

                // 1.3. Adding hand skins
                handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_blackSkin));

                // 2.1. Set Slots To Setup Pose
                handSkeleton.SetSlotsToSetupPose();

                // 2.2. Update skeleton cache
                handSkeleton.UpdateCache();

                // 3.1. Force apply animation again
                m_handAnimState.Apply(handSkeleton);

                colorEntry = m_handAnimState.SetAnimation(0, m_settings.m_blackSelectAnim[m_index], false);
                break;
        }
        SetUpCards();
        if (colorEntry != null)
        {
            yield return new WaitForSpineAnimationComplete(colorEntry);
        }

        StartCoroutine(MarkCard());
    }

    /// <summary>
    /// Marking stage. In tutorial mode it may first force the colour or run the guided demo. It
    /// then reads corner requests and moves the hand with ChangeAnimation. On confirm it daubs the
    /// top card by the current corner and colour, moves the card to the deck, plays the mark clip,
    /// and finally judges the result.
    /// </summary>
    private IEnumerator MarkCard()
    {
        if (m_tutorialMode == true)
        {
            // When marking is entered directly at checkpoint 2 or 5, the colour is forced (Red at
            // 2, Black otherwise) and applied the same way ColorSelector applies it.
            if (m_continousToMarkCard == false)
            {
                m_pickedColor = ((m_settings.m_tutorialCheckpointIndex.value == 2) ? ColorPicked.Red : ColorPicked.Black);

                TrackEntry colorEntry = null;
                switch (m_pickedColor)
                {
                    case ColorPicked.Red:
                        Skeleton handSkeleton = m_handSkeleton.Skeleton;
                        handSkeleton.Skin.Clear();

                        // 1.1. Adding player skin
                        handSkeleton.Skin.AddAttachments(m_playerSkin);

                        // 1.3. Adding hand skins
                        handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_redSkin));

                        // 2.1. Set Slots To Setup Pose
                        handSkeleton.SetSlotsToSetupPose();

                        // 2.2. Update skeleton cache
                        handSkeleton.UpdateCache();

                        // 3.1. Force apply animation again
                        m_handAnimState.Apply(handSkeleton);

                        colorEntry = m_handAnimState.SetAnimation(0, m_settings.m_redSelectAnim[m_index], false);
                        break;
                    case ColorPicked.Black:
                        handSkeleton = m_handSkeleton.Skeleton;
                        handSkeleton.Skin.Clear();

                        // 1.1. Adding player skin
                        handSkeleton.Skin.AddAttachments(m_playerSkin);

                        // 1.3. Adding hand skins
                        handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(this.m_settings.m_blackSkin));

                        // 2.1. Set Slots To Setup Pose
                        handSkeleton.SetSlotsToSetupPose();

                        // 2.2. Update skeleton cache
                        handSkeleton.UpdateCache();

                        // 3.1. Force apply animation again
                        m_handAnimState.Apply(handSkeleton);

                        colorEntry = m_handAnimState.SetAnimation(0, m_settings.m_blackSelectAnim[m_index], false);
                        break;
                }
                this.SetUpCards();

                if (colorEntry != null)
                {
                    yield return new WaitForSpineAnimationComplete(colorEntry);
                }
            }

            // The phase wait comes after the colour is applied, so the hand already shows the
            // right skin while it waits.
            yield return m_settings.techPhaseController.CompletedPhase("run");

            if (m_continousToMarkCard == true)
            {
                // Walks the hand through all four corners before the player marks freely. It
                // leaves the hand posed at the Left corner, with m_curDir at Left, which is kept
                // below.
                yield return StartCoroutine(MarkTutorial());
            }
        }


        m_settings.m_objectiveText.value = "scroll";


        // From here on ExitRoutine treats the technique as being in free marking.
        m_markCard = true;


        if (m_controllerInputDevice == false)
        {
            // The pointer marks by scrolling m_interactionMain, while a gamepad uses the stick or
            // the d-pad instead.
            m_interactionMain.ActivateScrolled(7, 7, -4, -4);
        }
            
        #region User Input Calculation
        // The dead zone depends on the device: 0.25 for the pointer and 0.15 for a gamepad. A
        // direction counts only past the dead zone on the dominant axis; a stick at (0.3, 0.1) is
        // Right, and one at (0.1, -0.2) is Bottom. When both axes are equal, no direction is
        // taken.
        float _clampTrigger = 0.25f;
        if (m_controllerInputDevice == true)
        {
            _clampTrigger = 0.15f;
        }
        float leftTrigger = -_clampTrigger;
        float rightTrigger = _clampTrigger;
        float topTrigger = _clampTrigger;
        float bottomTrigger = -_clampTrigger;
        #endregion

        // The hand starts posed at the Right corner, or at the Left corner after the guided demo.
        // ChangeAnimation plans its moves from this starting point.
        if (m_continousToMarkCard == false)
            this.m_curDir = SelectionDirection.Right;
        CardValue chosenValue = CardValue.None;
        Card markedCard = null;

        m_uiController.ResetChoice();
        // The UI is cleared and set to the picked colour before the first request, so it never
        // shows a value from an earlier run.
        m_uiController.ActivateVisuals(m_pickedColor == ColorPicked.Black);

        // During free marking the gamepad display flag is lowered only for a gamepad, and the
        // right-button flag stays raised only in tutorial mode.
        m_controllerPreventDisplayVar.value = !m_controllerInputDevice;
        preventRightButtonDisplayVar.value = m_tutorialMode;
        while (true)
        {
            // Left requests Jack, Right King, Top Ace and Bottom Queen, checked in that order.
            // Each request waits for ChangeAnimation to finish, so m_curDir matches the request
            // before input is read again.
            if ((m_inputPosition.x < leftTrigger && Mathf.Abs(m_inputPosition.x) > Mathf.Abs(m_inputPosition.y)
                && m_controllerInputDevice == true) ||
                (m_dpadWestButtonPress == true && m_controllerInputDevice == true) ||
                (m_interactionMain.x < leftTrigger && Mathf.Abs(m_interactionMain.x) > Mathf.Abs(m_interactionMain.y)
                && m_controllerInputDevice == false))
            {
                m_settings.m_objectiveText.value = "";

                if (m_nextDir != SelectionDirection.Left)
                {
                    m_nextDir = SelectionDirection.Left;
                    chosenValue = CardValue.Jack;
                    m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

                    yield return StartCoroutine(ChangeAnimation());
                }
            }
            else if ((m_inputPosition.x > rightTrigger && Mathf.Abs(m_inputPosition.x) > Mathf.Abs(m_inputPosition.y)
                && m_controllerInputDevice == true) ||
                (m_dpadEastButtonPress == true && m_controllerInputDevice == true) ||
                (m_interactionMain.x > rightTrigger && Mathf.Abs(m_interactionMain.x) > Mathf.Abs(m_interactionMain.y)
                && m_controllerInputDevice == false))
            {
                m_settings.m_objectiveText.value = "";
                if (m_nextDir != SelectionDirection.Right)
                {
                    m_nextDir = SelectionDirection.Right;
                    chosenValue = CardValue.King;
                    m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

                    yield return StartCoroutine(ChangeAnimation());
                }
            }
            else if ((m_inputPosition.y > topTrigger && Mathf.Abs(m_inputPosition.x) < Mathf.Abs(m_inputPosition.y)
                && m_controllerInputDevice == true) ||
                (m_dpadNorthButtonPress == true && m_controllerInputDevice == true) ||
                (m_interactionMain.y > topTrigger && Mathf.Abs(m_interactionMain.x) < Mathf.Abs(m_interactionMain.y)
                && m_controllerInputDevice == false))
            {
                m_settings.m_objectiveText.value = "";
                if (m_nextDir != SelectionDirection.Top)
                {
                    m_nextDir = SelectionDirection.Top;
                    chosenValue = CardValue.Ace;
                    m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

                    yield return StartCoroutine(ChangeAnimation());
                }
            }
            else if ((m_inputPosition.y < bottomTrigger && Mathf.Abs(m_inputPosition.x) < Mathf.Abs(m_inputPosition.y)
                && m_controllerInputDevice == true) ||
                m_dpadSouthButtonPress == true ||
                (m_interactionMain.y < bottomTrigger && Mathf.Abs(m_interactionMain.x) < Mathf.Abs(m_interactionMain.y)
                && m_controllerInputDevice == false))
            {
                m_settings.m_objectiveText.value = "";
                if (m_nextDir != SelectionDirection.Bottom)
                {
                    m_nextDir = SelectionDirection.Bottom;
                    chosenValue = CardValue.Queen;
                    m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

                    yield return StartCoroutine(ChangeAnimation());
                }
            }

            yield return null;
            
            
            // While no corner has been picked, a pointer release only re-arms the scroll
            // interaction and never confirms.
            if (chosenValue == CardValue.None && m_controllerInputDevice == false && m_interactionMain.hasReleased == true)
            {
                m_interactionMain.Deactivate();
                m_interactionMain.ActivateScrolled(7, 7, -4, -4);
            }
            
            if (chosenValue != CardValue.None)
            {
                // Confirming means the validation button on a gamepad, or the pointer release
                // otherwise, and only counts once a corner has been picked.
                if ((m_validationButtonPress == true && m_controllerInputDevice == true) || 
                    (m_interactionMain.hasReleased == true && m_controllerInputDevice == false))
                {
                    m_controllerPreventDisplayVar.value = true;
                    preventRightButtonDisplayVar.value = true;
                    
                    m_uiController.ResetChoice();

                    string markAnim = "";

                    // The daub follows m_curDir, the corner the hand has actually reached, in the
                    // picked colour. Top gives top-right, Right bottom-right, Bottom bottom-left
                    // and Left top-left.
                    switch (this.m_curDir)
                    {
                        case SelectionDirection.Top:
                            markAnim = this.m_settings.m_playTRAnim[m_index];
                            m_hand[m_hand.Count - 1].MarkDaubCard(
                                m_pickedColor == ColorPicked.Black ?
                                    Daub.BlackTopRight : Daub.RedTopRight);
                            break;

                        case SelectionDirection.Right:
                            markAnim = this.m_settings.m_playBRAnim[m_index];
                            m_hand[m_hand.Count - 1].MarkDaubCard(
                                m_pickedColor == ColorPicked.Black ?
                                    Daub.BlackBottomRight : Daub.RedBottomRight);
                            break;

                        case SelectionDirection.Bottom:
                            markAnim = this.m_settings.m_playBLAnim[m_index];
                            m_hand[m_hand.Count - 1].MarkDaubCard(
                                m_pickedColor == ColorPicked.Black ?
                                    Daub.BlackBottomLeft : Daub.RedBottomLeft);
                            break;

                        case SelectionDirection.Left:
                            markAnim = this.m_settings.m_playTLAnim[m_index];
                            m_hand[m_hand.Count - 1].MarkDaubCard(
                                m_pickedColor == ColorPicked.Black ?
                                    Daub.BlackTopLeft : Daub.RedTopLeft);
                            break;
                    }

                    // The marked top card is taken from the hand and added to the deck before the
                    // mark animation plays; it is kept to be judged below.
                    markedCard = m_hand.Take(m_hand.Count - 1);
                    this.m_deck.value.Add(markedCard);

                    this.m_handAnimState.SetAnimation(0, markAnim, false);
                    this.m_handAnimState.TimeScale = 1f;

                    // Waits on whatever entry is current on track 0, which is the mark clip just
                    // set.
                    yield return new WaitForSpineAnimationComplete(this.m_handAnimState.GetCurrent(0));

                    break;
                }
            }
            
            yield return null;
        }
        
        // The right-button flag is raised again as soon as marking ends, before any judging.
        preventRightButtonDisplayVar.value = true;

        // Tutorial judging. Checkpoint 2 needs the chosen value to equal the card's value.
        // Checkpoint 5 first maps Ace to Five, King to Four, Queen to Three and Jack to Two, so a
        // Two needs the Left corner.
        if (m_tutorialMode == true)
        {
            if (this.m_settings.m_tutorialCheckpointIndex.value == 2)
            {
                if (chosenValue == markedCard.value)
                {
                    yield return m_settings.techPhaseController.CompletedPhase("pass");
                }
                else
                {
                    yield return m_settings.techPhaseController.CompletedPhase("fail");
                }
            }
            else if (m_settings.m_tutorialCheckpointIndex.value == 5)
            {
                switch (chosenValue)
                {
                    case CardValue.Ace:
                        chosenValue = CardValue.Five;
                        break;
                    case CardValue.King:
                        chosenValue = CardValue.Four;
                        break;
                    case CardValue.Queen:
                        chosenValue = CardValue.Three;
                        break;
                    case CardValue.Jack:
                        chosenValue = CardValue.Two;
                        break;
                }
                if (chosenValue == markedCard.value)
                {
                    yield return m_settings.techPhaseController.CompletedPhase("pass");
                }
                else
                {
                    yield return m_settings.techPhaseController.CompletedPhase("fail");
                }
            }
        }

        // In normal play, an Ace, King, Queen or Jack must be marked Red at the corner of its own
        // value, while a Two to Five only needs Black. A wrong mark raises failedTechniqueVar, and
        // other values are not judged. For example, a Queen marked red at Bottom passes, but
        // marked red at Right it fails.
        if (m_tutorialMode == false && markedCard != null)
        {
            if (markedCard.value == CardValue.Ace ||
                markedCard.value == CardValue.King ||
                markedCard.value == CardValue.Queen ||
                markedCard.value == CardValue.Jack)
            {
                if (m_pickedColor != ColorPicked.Red || (
                    chosenValue != markedCard.value))
                {
                    if (failedTechniqueVar != null && failedTechniqueVar.value == false)
                    {
                        failedTechniqueVar.value = true;
                    }
                }
            }
            else if (markedCard.value == CardValue.Two ||
                markedCard.value == CardValue.Three ||
                markedCard.value == CardValue.Four ||
                markedCard.value == CardValue.Five)
            {
                if (m_pickedColor != ColorPicked.Black)
                {
                    if (failedTechniqueVar != null && failedTechniqueVar.value == false)
                    {
                        failedTechniqueVar.value = true;
                    }
                }
            }
        }

        // No further stage is started, so disabling here ends the technique.
        this.enabled = false;
    }

    private void ClickPointConverter(Vector2 pressPoint)
    {
        Vector2 _screenResolution = new Vector2(
            UnityEngine.Screen.width,
            UnityEngine.Screen.height);
        if (_screenResolution.x > 1920f)
        {
            float _screenShiftX = _screenResolution.x - 1920f;
            _screenResolution.x = 1920f;
            pressPoint.x -= _screenShiftX / 2f;
        }
        float _subX = pressPoint.x / _screenResolution.x;
        float _subY = pressPoint.y / _screenResolution.y;
        float _camX = 1920 * _subX;
        float _camY = 1080 * _subY;
        m_uiController.UiHolderPosition = new Vector2(_camX, _camY);
    }

    /// <summary>
    /// Guided demo. Starting from Right, it moves the hand to Top, Right, Bottom and then Left,
    /// showing each corner's value in the UI. After each move it waits for the phase event named
    /// after that corner.
    /// </summary>
    private IEnumerator MarkTutorial()
    {
        // Forced to Right, so the first move plays the Right-to-Top clip forwards.
        m_curDir = SelectionDirection.Right;
        var chosenValue = CardValue.King;

        m_uiController.ResetChoice();


        this.m_nextDir = SelectionDirection.Top;
        chosenValue = CardValue.Ace;
        m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

        yield return StartCoroutine(ChangeAnimation());
        yield return m_settings.techPhaseController.CompletedPhase("top");

        this.m_nextDir = SelectionDirection.Right;
        chosenValue = CardValue.King;
        m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

        yield return StartCoroutine(ChangeAnimation());
        yield return m_settings.techPhaseController.CompletedPhase("right");

        this.m_nextDir = SelectionDirection.Bottom;
        chosenValue = CardValue.Queen;
        m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

        yield return StartCoroutine(ChangeAnimation());
        yield return m_settings.techPhaseController.CompletedPhase("bottom");

        this.m_nextDir = SelectionDirection.Left;
        chosenValue = CardValue.Jack;
        m_uiController.SetChoice(chosenValue, this.m_pickedColor == ColorPicked.Black);

        yield return StartCoroutine(ChangeAnimation());
        yield return m_settings.techPhaseController.CompletedPhase("left");

        // The hand stays at the Left corner. No direction is left requested, so the player's
        // first push counts, a push to the left included.
        this.m_nextDir = SelectionDirection.None;
        chosenValue = CardValue.King;
        m_uiController.ResetChoice();
    }

    /// <summary>
    /// Moves the hand from m_curDir to m_nextDir and then records the new corner. The corners form
    /// a ring: Top, Right, Bottom, Left. Each neighbouring pair shares one clip, played forwards
    /// one way and backwards the other, and opposite corners go through a neighbour using two
    /// clips. Nothing plays when the corners match or when either corner is None.
    /// </summary>
    private IEnumerator ChangeAnimation()
    {
        if (m_curDir != m_nextDir)
        {
            TrackEntry track = this.m_handAnimState.GetCurrent(0);

            switch (this.m_curDir)
            {
                case SelectionDirection.Top:
                    switch (this.m_nextDir)
                    {
                        case SelectionDirection.Right:
                            // Backwards playback freezes the clip with TimeScale 0, starts it at
                            // its end and steps it back by each frame's delta until time 0,
                            // leaving the hand on the clip's first pose. Top to Right is the
                            // Right-to-Top clip played in reverse.
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_TrAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }

                            break;
                        case SelectionDirection.Bottom:
                            // Top to Bottom goes by way of Left: the Left-to-Top clip in reverse,
                            // then the Left-to-Bottom clip forwards.
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_TrAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;
                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            track.TimeScale = 1f;

                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_BlAnim[m_index], false);
                            yield return new WaitForSpineAnimationComplete(track);

                            break;
                        case SelectionDirection.Left:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_TrAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }

                            break;
                    }
                    break;

                case SelectionDirection.Right:
                    switch (this.m_nextDir)
                    {
                        case SelectionDirection.Top:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_TrAnim[m_index], false);
                            track.TimeScale = 1f;
                            yield return new WaitForSpineAnimationComplete(track);
                            break;
                        case SelectionDirection.Bottom:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_BlAnim[m_index], false);
                            track.TimeScale = 1f;
                            yield return new WaitForSpineAnimationComplete(track);
                            break;
                        case SelectionDirection.Left:
                            // Right to Left goes by way of Bottom: the Right-to-Bottom clip
                            // forwards, then the Left-to-Bottom clip in reverse.
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_BlAnim[m_index], false);
                            track.TimeScale = 1f;
                            yield return new WaitForSpineAnimationComplete(track);
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_BlAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            break;
                    }
                    break;
                case SelectionDirection.Bottom:
                    switch (this.m_nextDir)
                    {
                        case SelectionDirection.Top:
                            // Bottom to Top goes by way of Right: the Right-to-Bottom clip in
                            // reverse, then the Right-to-Top clip forwards.
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_BlAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            track.TimeScale = 1f;

                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_TrAnim[m_index], false);

                            yield return new WaitForSpineAnimationComplete(track);

                            break;
                        case SelectionDirection.Right:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_BlAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            break;
                        case SelectionDirection.Left:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_BlAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            break;
                    }
                    break;
                case SelectionDirection.Left:
                    switch (this.m_nextDir)
                    {
                        case SelectionDirection.Top:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_TrAnim[m_index], false);
                            track.TimeScale = 1f;
                            yield return new WaitForSpineAnimationComplete(track);
                            break;
                        case SelectionDirection.Right:
                            // Left to Right goes by way of Bottom: the Left-to-Bottom clip
                            // forwards, then the Right-to-Bottom clip in reverse.
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_BlAnim[m_index], false);
                            track.TimeScale = 1f;
                            yield return new WaitForSpineAnimationComplete(track);

                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveBr_BlAnim[m_index], false);
                            track.TimeScale = 0f;
                            track.TrackTime = track.AnimationEnd;

                            while (track.TrackTime > 0)
                            {
                                track.TrackTime = Mathf.Max(track.TrackTime - Time.deltaTime, 0);
                                yield return null;
                            }
                            break;
                        case SelectionDirection.Bottom:
                            track = this.m_handAnimState.SetAnimation(0, m_settings.m_moveTl_BlAnim[m_index], false);
                            track.TimeScale = 1f;

                            yield return new WaitForSpineAnimationComplete(track);

                            break;
                    }
                    break;
            }
            // Set only after the clips finish, so the marking loop always reads the corner that
            // was actually reached.
            this.m_curDir = this.m_nextDir;
        }
    }

    #region User Interaction
    /// <summary>
    /// Handles the exit event. It raises both display flags, reports m_hasEnded and plays the
    /// closing clip.
    /// </summary>
    private void EndInteraction()
    {
        // The running stage is stopped and its input switched off, as disabling the component
        // would not stop it.
        StopAllCoroutines();
        DeactivateInput();

        m_controllerPreventDisplayVar.value = true;
        this.preventRightButtonDisplayVar.value = true;
        this.m_settings.m_hasEnded.value = true;
        StartCoroutine(ExitRoutine());
    }
    #endregion

    /// <summary>
    /// Plays the closing clip, waits for it to finish and then disables the component. Once free
    /// marking was reached, the closing clip is the one used for a Left-corner mark; before that,
    /// it is the exit clip.
    /// </summary>
    private IEnumerator ExitRoutine()
    {
        if (this.m_markCard == true)
        {
            this.m_handAnimState.SetAnimation(0, m_settings.m_playTLAnim[m_index], false);
            this.m_handAnimState.TimeScale = 1f;
        }
        else
        {
            this.m_handAnimState.SetAnimation(0, m_settings.m_exitAnim, false);
            this.m_handAnimState.TimeScale = 1f;
        }
        yield return new WaitForSpineAnimationComplete(this.m_handAnimState.GetCurrent(0));
        this.enabled = false;
    }

    /// <summary>
    /// The exit event ends the technique. The reset event raises both display flags and restarts
    /// from card selection. Any other event is ignored.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == this.m_settings.m_exitEvent)
            this.EndInteraction();
        else if (raisedEvent == this.m_settings.m_resetTechnique)
        {
            m_controllerPreventDisplayVar.value = true;
            this.preventRightButtonDisplayVar.value = true;
            this.ResetHand();
        }
    }
}
