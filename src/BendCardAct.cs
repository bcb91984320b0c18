/*
 * Runs a two-part card technique on Spine skeletons: the player picks a card from a fanned hand,
 * then drags a side-view hand downward to bend that card forwards or backwards. Run stores the
 * hand and the number of cards to play, then calls SetupHand, which rebuilds the hand skin and
 * starts the CardSelection coroutine. That coroutine rotates the chosen card to the last index,
 * hands it on and calls SetupBendCard, which starts the BendCard coroutine. BendCard turns the
 * final bone angle into a BendState and shows feedback, then either calls SetupHand for the next
 * card or disables the component. The input callbacks registered in _OnEnable only set shared
 * fields (pointer value, d-pad flags, target hand position); Update and the coroutines read those
 * fields every frame.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fentafen.Audio;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;

public class BendCardAct : Technique
{
    /// <summary>
    /// Supplies the animation and skin names, the hand start position, the axis boundaries, the
    /// smoothing rates and the phase controller that both parts read.
    /// </summary>
    [SerializeField, InspectorButton("DebugRun")]
    private BendCardSettings m_bendCardSettings;
    /// <summary>
    /// Objective prompt: cleared when a run starts, set to "scroll" when bending begins, and
    /// cleared again once the hand crosses the bend trigger or the controller validates.
    /// </summary>
    [SerializeField] private StringVar m_objectiveText;
    /// <summary>
    /// When true, card faces come from the skull card regions, no correct/incorrect feedback is
    /// shown, and SetupBendCard disables the component instead of bending the card that would
    /// complete the play count.
    /// </summary>
    [SerializeField] private bool limboVersion;

    /// <summary>
    /// When false, Run hides the constraint container and UpdateConstraintUIs returns at once, so
    /// no card is ever assigned to either slot.
    /// </summary>
    [Header("Settings")]
    [SerializeField] private bool m_displayHighAndLowConstraints = true;
    
    [Header("FIRST PART")]
    [SerializeField] private GameObject m_partOne;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_handSkeleton;
    
    [Header("Interactions")]
    [SerializeField] private Interaction[] m_interactions;
    
    [Header("UI")]
    [SerializeField] private GameObject m_constraintUIContainer;
    [SerializeField] private SingleCardUIController m_highConstraintUI;
    [SerializeField] private SingleCardUIController m_lowConstraintUI;
    /// <summary>
    /// When true, SetupHand keeps the low slot hidden until the high slot already holds a card. A
    /// hidden slot fails isActiveAndEnabled, so the first chosen card always goes to the high slot.
    /// </summary>
    [SerializeField] private bool m_hideLowConstraintUIInitially;
    
    /// <summary>
    /// Used only by DebugRun: the number of cards taken from a fresh deck to form the test hand.
    /// </summary>
    [SerializeField] private int m_debugStartGameCardAmount;
    [SerializeField] private CardsVar m_debugHandCards;
    
    /// <summary>
    /// Gamepad selection arrows, one per hand position. The last element always stands for the top
    /// card, the one at the last index, whatever the hand size; the selection loop jumps to it and
    /// the later clamp maps it back onto that card.
    /// </summary>
    [Header("Controller Specific")]
    [SerializeField] private Interaction[] m_arrowControllerInteraction;
    
    /// <summary>
    /// The hand being played. After a selection its last index holds the chosen card, and each
    /// later step reads that index.
    /// </summary>
    private Cards m_cards;
    /// <summary>
    /// Receives each selected card. It may be null (DebugRun passes null), which is why it is only
    /// called through ?. .
    /// </summary>
    private Cards m_destination;
    private Card m_selectedCard;

    /// <summary>
    /// Cards to play in this run. Run sets it to the whole hand when the caller passes zero or
    /// less; BendCard compares it with m_cardsPlayedCount to decide whether to deal again.
    /// </summary>
    private int m_cardsToPlayCount;
    private int m_cardsPlayedCount;
    
    public override string TechniqueName => "Bend Card";

    public bool LimboVersion
    {
        get => limboVersion;
        set => limboVersion = value;
    }

    public bool DisplayHighAndLowConstraints
    {
        get => m_displayHighAndLowConstraints;
        set => m_displayHighAndLowConstraints = value;
    }

    public bool HideLowConstraintUIInitially
    {
        get => m_hideLowConstraintUIInitially;
        set => m_hideLowConstraintUIInitially = value;
    }

    public bool ShowLabels
    {
        get => m_showLabels;
        set => m_showLabels = value;
    }

    /// <summary>
    /// Starts at 5 because _OnEnable indexes m_staticAnim with it before Run has set it. SetupHand
    /// then overwrites it with the real hand size, and every per-size animation array is indexed
    /// from it.
    /// </summary>
    private int m_handCardCount = 5;

    /// <summary>
    /// The player's hand skin, fetched again in each SetupHand. It is merged with a card-layout
    /// skin whenever the hand skin is rebuilt.
    /// </summary>
    private Skin m_playerHand;

    /* --- Name of the hand slots --- */
    private readonly string[] m_slotName =
    {
        "Common/cardblank0",
        "Common/cardblank1",
        "Common/cardblank2",
        "Common/cardblank3",
        "Common/cardblank4",
        "Common/cardblank5",
        "TopCard"
    };

    /// <summary>
    /// Attachment names matching m_slotName entry for entry: index i is the ordinary slot for card
    /// i. The last entry, the top card, is always used for the hand's last card, so a hand of three
    /// fills slots 0, 1 and the top card.
    /// </summary>
    private readonly string[] m_attachmentName =
    {
        "Card 0",
        "Card 1",
        "Card 2",
        "Card 3",
        "Card 4",
        "Card 5",
        "TopCard"
    };

    /// <summary>
    /// Slots used while the hand is being rearranged. They start at 1, so card i after the chosen
    /// one lands in entry i-1 (cardblank{i}B). The last entry is the top card during the shuffle.
    /// </summary>
    private readonly string[] m_slotNameAlternative =
    {
        "Common/cardblank1B",
        "Common/cardblank2B",
        "Common/cardblank3B",
        "Common/cardblank4B",
        "Common/cardblank5B",
        "TopCardB"
    };

    /// <summary>
    /// Attachment names matching m_slotNameAlternative entry for entry, with the same offset of
    /// one.
    /// </summary>
    private readonly string[] m_attachmentNameAlternative =
    {
        "Card 1B",
        "Card 2B",
        "Card 3B",
        "Card 4B",
        "Card 5B",
        "TopCardB"
    };

    /// <summary>
    /// Handle returned when the drag sound starts, kept so the same sound can be stopped when the
    /// bend is undone or finished.
    /// </summary>
    private int m_bendVoice;
    /// <summary>
    /// Result of a bend. BendCard picks Big, Medium or Small when the bone angle reaches 75 %, 50 %
    /// or 25 % of 90 degrees in the bend direction, and Flat for anything smaller or when no bend
    /// is under way.
    /// </summary>
    public enum BendState
    {
        ForwardBig,
        ForwardMedium,
        ForwardSmall,
        BackwardBig,
        BackwardMedium,
        BackwardSmall,
        Flat
    }
    private BendState m_bendState;
    public BendState bendState => m_bendState;
    /// <summary>
    /// Where the hand should go. Deal and OnDrag write it; Update moves m_hand toward it each frame
    /// while input is allowed.
    /// </summary>
    private Vector3 m_targetHandPosition;

    /// <summary>
    /// Gates Deal, OnBeginDrag, OnDrag and the hand smoothing in Update. It is true only during the
    /// interactive stretch of BendCard.
    /// </summary>
    private bool m_allowInput;
    /// <summary>
    /// Set by OnEndDrag or by a controller validate. BendCard's loop checks it at the top of each
    /// frame and stops the bend there.
    /// </summary>
    private bool m_endCardSequence;
    /// <summary>
    /// True only after a press landed on the hand collider. It lets OnDrag move the hand and lets
    /// OnEndDrag end the sequence; it blocks a second OnBeginDrag.
    /// </summary>
    private bool m_hadBegunDragging;

    /// <summary>
    /// Read-through to the main hand's animation state, so it always refers to whatever state the
    /// skeleton has after Initialize.
    /// </summary>
    private AnimationState m_handAnimState => m_handSkeleton.AnimationState;

    [Space]
    [Header("SECOND PART")]
    [SerializeField] private GameObject m_partTwo;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation m_sideHandSkeleton;
    /// <summary>
    /// Shows the selected card being bent. BendCard resets it to an empty skin and then swaps in
    /// the card face for the outcome animation.
    /// </summary>
    [SerializeField] private SkeletonAnimation m_bendCardSkeleton;
    [SerializeField] private SkeletonAnimation m_sideHandShadowSkeleton;   
    
    [Header("Interactions")]
    [SerializeField] private Interaction m_handInteraction;

    [Header("Settings")]
    [SerializeField] private Transform m_hand;
    [SerializeField] private Transform m_handShadow;
    [SerializeField] private Collider2D m_handCollider;
    /// <summary>
    /// Origin of pointer drags: OnDrag measures the pointer's world offset from here, not from the
    /// hand.
    /// </summary>
    [SerializeField] private Transform m_boundaryCenter;

    /// <summary>
    /// Controller variants of the validate labels. Only their LabelUI is deactivated here;
    /// SetupHand hides them.
    /// </summary>
    [Space]
    [SerializeField] private GameObject m_highControllerValidate;
    [SerializeField] private GameObject m_lowControllerValidate;

    /// <summary>
    /// Labels shown during a bend when m_showLabels is on: a forward bend shows the low label and a
    /// backward bend shows the high label.
    /// </summary>
    [SerializeField] private GameObject m_highValidate;
    [SerializeField] private GameObject m_lowValidate;

    [Space]
    [SerializeField] private GameObject m_correctFeedback;
    [SerializeField] private GameObject m_incorrectFeedback;

    [Space]
    [SerializeField] private bool m_showLabels;
    
    /// <summary>
    /// Cleared in _OnEnable and not touched anywhere else here.
    /// </summary>
    [SerializeField] private BoolVar m_preventRightButtonVar;
    
    /// <summary>
    /// Player skin for the side-view hand. SkinSideSkeletonUpdate merges it back in on every update
    /// of that skeleton.
    /// </summary>
    private Skin m_sidePlayerHand;
    
    /// <summary>
    /// Caches the gameplay input actions, so _OnEnable and _OnDisable subscribe and unsubscribe on
    /// the same instance.
    /// </summary>
    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// D-pad state: set on performed and cleared on canceled. Update and the controller selection
    /// loop poll these flags.
    /// </summary>
    private bool m_dpadNorthButtonPress;
    private bool m_dpadSouthButtonPress;
    private bool m_dpadWestButtonPress;
    private bool m_dpadEastButtonPress;

    /// <summary>
    /// Direction built from the d-pad flags in Update. Run resets it so no old direction carries
    /// over.
    /// </summary>
    private Vector2 m_dpadMovement;
    private GameplayInputActions m_inputActions;
    
    /// <summary>
    /// Last value of the pointer interaction action: a stick-like direction in gamepad mode
    /// (compared with ±0.15 during selection) and a screen position in pointer mode.
    /// </summary>
    private Vector2 m_inputPosition;
    private bool m_inputPress;
    /// <summary>
    /// Read once in _OnEnable. It picks which handlers are subscribed, and _OnDisable reads it
    /// again so the same set is removed.
    /// </summary>
    private bool m_controllerDeviceInput;
    /// <summary>
    /// Held state of the validate binding. It confirms the controller selection and ends the bend
    /// sequence.
    /// </summary>
    private bool m_validateButtonPressed; 
    
    /// <summary>
    /// In gamepad mode the value is treated as a direction and moves the hand target through Deal.
    /// In pointer mode it is a screen position fed to OnDrag, which does nothing until a drag has
    /// begun.
    /// </summary>
    private void OnPointerInteractionPerformed(InputAction.CallbackContext ctx)
    {
        m_inputPosition = ctx.ReadValue<Vector2>();
        if (m_controllerDeviceInput)
        {
            Deal(m_inputPosition);
        }
        else
        {
            OnDrag(m_inputPosition);
        }
    }

    private void OnValidateBindingStarted(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = true;
    }
    
    /// <summary>
    /// The press callback carries no position, so the pointer position is read directly from the
    /// interaction action before the drag is started. A non-pressed value ends the drag instead.
    /// </summary>
    private void OnPointerPressStarted(InputAction.CallbackContext ctx)
    {
        m_inputPress = true; 
        
        if (ctx.ReadValueAsButton())
        {
            var pointerPosition = m_inputActions.Pointer.PointerInteraction.ReadValue<Vector2>();
            OnBeginDrag(pointerPosition);
        }   
        else
        {
            OnEndDrag();
        }         
    }
 
    private void OnValidateBindingCanceled(InputAction.CallbackContext ctx)
    {
        m_validateButtonPressed = false;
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
    /// Release always routes to OnEndDrag; that call has no effect unless the press had started a
    /// drag on the hand.
    /// </summary>
    private void OnPointerPressCanceled(InputAction.CallbackContext ctx)
    {
        m_inputPress = false;
        
        OnEndDrag();
    }

    /// <summary>
    /// Registers both action maps and subscribes to either the gamepad or the pointer set of
    /// callbacks, never both, then resets the hand to its static pose for the current card count.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        
        m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());
        
        if (m_controllerDeviceInput)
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
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed += OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started += OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerPressCanceled;
        }

        // preventRightButtonDisplayVar stays true here and in Run; BendCard lowers it only while a
        // pointer bend is active.
        preventRightButtonDisplayVar.value = true;
        m_preventRightButtonVar.value = false;
      
        // Reset back and hold the appropriate pose based on our hand choice
        m_handSkeleton.Initialize(false);
        // Uses m_handCardCount-1: the default hand of 5 on first enable, or the last hand size
        // otherwise.
        m_handAnimState.SetAnimation(0, m_bendCardSettings.m_staticAnim[m_handCardCount-1], true);
        m_handSkeleton.Update(0);
    }
   
    /// <summary>
    /// Mirrors _OnEnable with the same m_controllerDeviceInput branch, so each handler added there
    /// is removed here.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();
        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());
        
        if (m_controllerDeviceInput)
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
        else
        {
            m_inputActions.Pointer.PointerInteraction.performed -= OnPointerInteractionPerformed;
            m_inputActions.Pointer.PointerPress.started -= OnPointerPressStarted;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerPressCanceled;
        }
    }
    
    /// <summary>
    /// Builds a hand of m_debugStartGameCardAmount cards from the start of a fresh deck and runs
    /// two plays with no destination.
    /// </summary>
    public void DebugRun()
    {
        var fullDeck = new Cards();
        fullDeck.FreshDeck(true);
        m_debugHandCards.value = new Cards();
        for (int i = 0; i < m_debugStartGameCardAmount; i++)
        {
            m_debugHandCards.value.Add(fullDeck[i, false]);
        }
        Run(m_debugHandCards, null, 2);
    }
    /// <summary>
    /// Entry point. It enables the component, stores the hand and destination, and resets the play
    /// count. Example: a hand of 4 with cardsToPlay 0 gives m_cardsToPlayCount 4; with cardsToPlay
    /// 2 it stops after two bends.
    /// </summary>
    public void Run(Cards hand, Cards destination, int cardsToPlay)
    {
        enabled = true;

        m_cards = hand;
        m_destination = destination;
        m_cardsToPlayCount = cardsToPlay > 0 ? cardsToPlay : hand.Count;
        m_cardsPlayedCount = 0;
        
        m_dpadMovement = Vector2.zero;
        
        m_correctFeedback.SetActive(false);
        m_incorrectFeedback.SetActive(false);
        preventRightButtonDisplayVar.value = true;
               
        m_objectiveText.value = "";

        m_constraintUIContainer.SetActive(m_displayHighAndLowConstraints);
        if (m_displayHighAndLowConstraints)
        {
            // High slot: face cards of any suit. Low slot: two to ten of any suit.
            // UpdateConstraintUIs uses the same face constraint to route a chosen card.
            m_highConstraintUI.Initialise(new CardConstraint(CardValue.Face, Suit.All), true, true);
            m_lowConstraintUI.Initialise(new CardConstraint(CardValue.Two 
                                                            | CardValue.Three                 
                                                            | CardValue.Four                
                                                            | CardValue.Five                
                                                            | CardValue.Six            
                                                            | CardValue.Seven                   
                                                            | CardValue.Eight        
                                                            | CardValue.Nine
                                                            | CardValue.Ten, Suit.All), true, true);
        }
        
        // The hand size passed here drives slot filling and every per-size animation index until
        // the next SetupHand.
        SetupHand(hand.Count);
    }

    /// <summary>
    /// Resets both parts for a new selection round. It is called by Run and again by BendCard for
    /// each further card.
    /// </summary>
    private void SetupHand(int handCardCount)
    {
        // Stops any selection or bend coroutine still running. CardSelection is started only at
        // the end of this method, so that stop does not affect it.
        StopAllCoroutines();
        
        m_partTwo.SetActive(false);
        m_partOne.SetActive(true);

        if (m_hideLowConstraintUIInitially)
            m_lowConstraintUI.gameObject.SetActive(m_highConstraintUI.HasAssignedCard);

        m_allowInput = false;
        m_hadBegunDragging = false;
        m_handInteraction.Deactivate();

        m_hand.position = m_bendCardSettings.m_startHandPosition;
        m_handShadow.position = m_bendCardSettings.m_startHandPosition;
        // Clears the target so no previous drag target survives; Update ignores it until BendCard
        // allows input again.
        m_targetHandPosition = Vector3.zero;

        foreach (var interaction in m_interactions)
        {
            interaction.Deactivate();
        }
        
        foreach (var interaction in m_arrowControllerInteraction)
        {
            interaction.Deactivate();
        }
        
        m_highValidate.SetActive(false);
        m_highControllerValidate.SetActive(false);
        m_lowValidate.SetActive(false);
        m_lowControllerValidate.SetActive(false);

        // Set before the skins and cards are built, because SetupCards and the animation indices
        // read it.
        m_handCardCount = handCardCount;

        m_playerHand = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handSkeleton.Skeleton);
        m_sidePlayerHand = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_sideHandSkeleton.Skeleton);
        
        // A fresh empty skin is filled with the player hand and the bend-card layout skin. Setup
        // pose plus Apply then make the attachments show at once.
        m_handSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));        
        var handSkeleton = m_handSkeleton.Skeleton;
        
        handSkeleton.Skin.Clear();
        handSkeleton.Skin.AddAttachments(m_playerHand);
        handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_bendCardSettings.m_bendCardSkin));
        
        handSkeleton.SetSlotsToSetupPose();
        m_handAnimState.Apply(handSkeleton);

        // Must follow the skin rebuild, since it looks up attachments in the newly assembled skin.
        SetupCards();

        m_sideHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // Keeps the side hand reskinned on every update. BendCard removes this handler when its
        // round ends, so each SetupHand adds it only once per round.
        m_sideHandSkeleton.UpdateComplete += SkinSideSkeletonUpdate;
        m_handAnimState.SetAnimation(0, m_bendCardSettings.m_staticAnim[m_handCardCount - 1], true);

        StartCoroutine(CardSelection());
    }

    /// <summary>
    /// Rebuilds the side hand's skin after each update from the player skin and the initial card
    /// skin, then reapplies the current animation so the merged attachments take effect.
    /// </summary>
    private void SkinSideSkeletonUpdate(ISkeletonAnimation animated)
    {
        var handSkeleton = m_sideHandSkeleton.Skeleton;
        handSkeleton.Skin.Clear();
        handSkeleton.Skin.AddAttachments(m_sidePlayerHand);
        handSkeleton.Skin.AddAttachments(handSkeleton.Data.FindSkin(m_bendCardSettings.m_initialSkin));
        handSkeleton.SetSlotsToSetupPose();
        m_sideHandSkeleton.AnimationState.Apply(handSkeleton);
    }

    /// <summary>
    /// Gives each slot attachment the atlas region of its card. Card i uses slot i, except the last
    /// card, which always goes to the top card slot. With 3 cards: card 0 goes to cardblank0, card
    /// 1 to cardblank1, and card 2 to the top card.
    /// </summary>
    private void SetupCards()
    {
        var handSkeleton = m_handSkeleton.Skeleton;
        
        for (int i = 0; i < m_handCardCount; ++i)
        {
            if (i == m_handCardCount - 1)
            {
                handSkeleton.Skin.GetAttachment(m_slotName[m_slotName.Length - 1], m_attachmentName[m_attachmentName.Length - 1], handSkeleton).SetRegion(LimboVersion ? (AtlasRegion)CardAtlasRegions.instance.GetSkullCard(m_cards[i]) : CardAtlasRegions.instance[m_cards[i]]);
            }
            else
            {
                handSkeleton.Skin.GetAttachment(m_slotName[i], m_attachmentName[i], handSkeleton).SetRegion(LimboVersion ? (AtlasRegion)CardAtlasRegions.instance.GetSkullCard(m_cards[i]) : CardAtlasRegions.instance[m_cards[i]]);   
            }
        }
        handSkeleton.UpdateCache();
    }

    /// <summary>
    /// Fills the rearrangement layout. Cards up to and including the chosen one keep their ordinary
    /// slots; later cards move to the B slots, and the last card goes to the top card B. Example
    /// with 5 cards and chosen 1: cardblank0, cardblank1, cardblank2B, cardblank3B, then the top
    /// card B.
    /// </summary>
    private void SetUpShuffleCards(int chosenCard)
    {
        var handSkeleton = m_handSkeleton.Skeleton;
        
        for (int i = 0; i < m_handCardCount; ++i)
        {
            AtlasRegion atlasRegion = LimboVersion ? (AtlasRegion)CardAtlasRegions.instance.GetSkullCard(m_cards[i]) : CardAtlasRegions.instance[m_cards[i]];
            Attachment attachment;
            if (i == m_handCardCount - 1)
            {
                attachment = handSkeleton.Skin.GetAttachment(m_slotNameAlternative[m_attachmentNameAlternative.Length - 1], m_attachmentNameAlternative[m_attachmentNameAlternative.Length - 1], handSkeleton);
            }
            else if (i <= chosenCard)
            {
                attachment = handSkeleton.Skin.GetAttachment(m_slotName[i], m_attachmentName[i], handSkeleton);
            }
            else
            {
                attachment = handSkeleton.Skin.GetAttachment(m_slotNameAlternative[i - 1], m_attachmentNameAlternative[i -1], handSkeleton);
            }

            attachment.SetRegion(atlasRegion);
        }
        handSkeleton.UpdateCache();
    }
    
    /// <summary>
    /// Rotates the hand so the chosen card ends up last. Example: [A,B,C,D,E] with chosen 1 becomes
    /// [C,D,E,A,B]. This relies on m_handCardCount equalling m_cards.Count.
    /// </summary>
    private void RearrangeCards(int chosenCard)
    {
        List<Card> temp = new List<Card>();
        for (int i = chosenCard + 1; i < m_handCardCount; ++i)
        {
            temp.Add(m_cards[i]);
        }
        for (int i = 0; i <= chosenCard; ++i)
        {
            temp.Add(m_cards[i]);
        }
        for (int i = 0; i < m_cards.Count; ++i)
        {
            m_cards[i] = temp[i];
        }
    }
    
    /// <summary>
    /// Waits for the selection phase, then lets the player pick a card. If the pick is not already
    /// last, a rearrange animation plays and the data is rotated mid-animation. The last card is
    /// then taken, and control passes to SetupBendCard.
    /// </summary>
    private IEnumerator CardSelection()
    {
        yield return m_bendCardSettings.techPhaseController.CompletedPhase("start-card-selection");
        // Accounting for the last card always being a single one
        if (m_cards.Count <= 1)
        {
            // A single card needs no choice; it is assigned to a constraint slot and played
            // straight away.
            UpdateConstraintUIs(m_cards[0]);
            
            // Plays the select-and-play animation and waits for it to finish before the card is
            // taken.
            var anim = m_handAnimState.SetAnimation(0, m_bendCardSettings.m_selectAndPlayAnim[m_handCardCount - 1], false);
            yield return new WaitForSpineAnimationComplete(anim);

            // The card at the last index (shown in the top slot) becomes the selected card, goes
            // to the destination if there is one, and is published as the context card.
            m_selectedCard = m_cards.Take(m_cards.Count-1);
            m_destination?.Add(m_selectedCard);
            m_bendCardSettings.contextCard.value = m_selectedCard;
            
            SetupBendCard();
            yield break;
        }
        
        // Starts on the first card; in gamepad mode the first arrow is highlighted to match.
        int chosenCardIndex = 0;
        
        bool pressed;
        if (m_controllerDeviceInput)
        {
            for (int i = 0; i < m_arrowControllerInteraction.Length; i++)
            {
                if (i == chosenCardIndex)
                {
                    m_arrowControllerInteraction[i].Activate(InteractionType.Pressed, _contClick: false, _contDrag: false);
                }
                else
                {
                    m_arrowControllerInteraction[i].Deactivate();
                }
            }
            
            // pressed makes each stick or d-pad push move the selection by one step; it is cleared
            // only when both are back to neutral.
            pressed = false;
            while (true)
            {
                // Moving right skips the unused arrows: from index handCount-2 it jumps to the
                // last arrow (the top card), and from there it wraps to 0. With 3 cards and 6
                // arrows: 0, 1, 5, 0.
                if ((m_inputPosition.x > 0.15f && !pressed) || (!pressed && m_dpadEastButtonPress))
                {
                    pressed = true;
                    if (chosenCardIndex + 1 >= m_handCardCount)
                    {
                        chosenCardIndex = 0;
                    }
                    else if (chosenCardIndex + 1 == m_handCardCount - 1)
                    {
                        chosenCardIndex = m_arrowControllerInteraction.Length - 1;
                    }
                    else
                    {
                        chosenCardIndex++;
                    }

                    for (int i = 0; i < m_arrowControllerInteraction.Length; i++)
                    {
                        if (i == chosenCardIndex)
                        {
                            m_arrowControllerInteraction[i].Activate(InteractionType.Pressed, _contClick: false, _contDrag: false);
                        }
                        else
                        {
                            m_arrowControllerInteraction[i].Deactivate();
                        }
                    }
                }
                else if ((m_inputPosition.x < -0.15f && !pressed) || (!pressed && m_dpadWestButtonPress))
                {
                    pressed = true;
                    if (chosenCardIndex  - 1 < 0)
                    {
                        chosenCardIndex = m_arrowControllerInteraction.Length - 1;
                    }
                    else if (chosenCardIndex == m_arrowControllerInteraction.Length - 1)
                    {
                        chosenCardIndex = m_handCardCount - 2;
                    }
                    else
                    {
                        chosenCardIndex--;
                    }
                    
                    for (int i = 0; i < m_arrowControllerInteraction.Length; i++)
                    {
                        if (i == chosenCardIndex)
                        {
                            m_arrowControllerInteraction[i].Activate(InteractionType.Pressed, _contClick: false, _contDrag: false);
                        }
                        else
                        {
                            m_arrowControllerInteraction[i].Deactivate();
                        }
                    }
                }
                else if (Mathf.Abs(m_inputPosition.x) < 0.15f && !m_dpadEastButtonPress && !m_dpadWestButtonPress)
                {
                    pressed = false;
                }

                // Validate confirms whichever arrow is highlighted at that moment.
                if (m_validateButtonPressed)
                {
                    foreach (var interaction in m_arrowControllerInteraction)
                    {
                        interaction.Deactivate();
                    }
                    break;
                }
                yield return null;
            }
        }
        else
        {
            // Pointer mode: the first interaction found pressed and then released, in array order,
            // is the selection.
            foreach (var interaction in m_interactions)
            {
                interaction.Activate(InteractionType.Pressed);
            }
            
            pressed = false;
            while (true)
            {
                for (var i = 0; i < m_interactions.Length; i++)
                {
                    if (!m_interactions[i].hasReleasedAfterHavingBeenPressed) continue;
                    pressed = true;

                    // When the hand has fewer cards than interactions, the last interaction stands
                    // for the top card. With 6 interactions and 3 cards, a tap on interaction 5
                    // selects index 2.
                    if (m_handCardCount != m_interactions.Length && i == m_interactions.Length - 1)
                        chosenCardIndex = m_handCardCount - 1;
                    else
                        chosenCardIndex = i;
                    break;
                }

                if (pressed)
                {
                    foreach (var interaction in m_interactions)
                    {
                        interaction.Deactivate();
                    }
                    break;
                }
                yield return null;
            }
        }

        // Maps the top-card arrow back onto the last card. With 3 cards, arrow 5 becomes index 2.
        chosenCardIndex = Mathf.Clamp(chosenCardIndex, 0, m_handCardCount - 1);
        UpdateConstraintUIs(m_cards[chosenCardIndex]);

        // A card that is already last needs no rearranging and goes straight to the play
        // animation.
        if (chosenCardIndex < m_handCardCount - 1)
        {     
            var handSkeleton = m_handSkeleton.Skeleton;
           
            handSkeleton.Skin.Clear();
            handSkeleton.Skin.AddAttachments(m_playerHand);
            // The rearrange skin and the rearrange animation are indexed differently: the skin by
            // the chosen position, the animation by hand size minus two.
            handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_bendCardSettings.m_handRearrangeSkins[chosenCardIndex]));
            
            handSkeleton.SetSlotsToSetupPose();
            handSkeleton.UpdateCache();

            m_handAnimState.Apply(handSkeleton);
            SetUpShuffleCards(chosenCardIndex);
            var handEntry = m_handAnimState.SetAnimation(0, m_bendCardSettings.m_rearrangeAnim[m_handCardCount - 2], false);
            
            m_handSkeleton.Update(0);
            m_handSkeleton.Skeleton.UpdateCache();
            

            // Swaps the data at the animation's event, so the slots switch to the rotated order
            // while the motion hides the change.
            yield return new WaitForSpineEvent(m_handAnimState, m_bendCardSettings.m_rearrangeEvent);
            
            RearrangeCards(chosenCardIndex);
            // Same chosen index, but m_cards is now rotated, so the B layout shows the new order.
            SetUpShuffleCards(chosenCardIndex);
            
            yield return new WaitForSpineAnimationComplete(handEntry);
            
            // After the rearrange finishes, the normal bend layout comes back and SetupCards
            // refills it from the rotated hand.
            handSkeleton.Skin.Clear();
            handSkeleton.Skin.AddAttachments(m_playerHand);
            handSkeleton.Skin.AddAttachments(m_handSkeleton.Skeleton.Data.FindSkin(m_bendCardSettings.m_bendCardSkin));
            
            handSkeleton.SetSlotsToSetupPose();
            handSkeleton.UpdateCache();

            m_handAnimState.Apply(handSkeleton);
            SetupCards();
        }
        
        var playAnim = m_handAnimState.SetAnimation(0, m_bendCardSettings.m_selectAndPlayAnim[m_handCardCount - 1], false);
        yield return new WaitForSpineAnimationComplete(playAnim);

        m_selectedCard = m_cards.Take(m_cards.Count-1);
        m_destination?.Add(m_selectedCard);
        m_bendCardSettings.contextCard.value = m_selectedCard;

        // The bend part starts only after the selection phase completes.
        yield return m_bendCardSettings.techPhaseController.CompletedPhase("card-selection");
        
        SetupBendCard();
    }

    /// <summary>
    /// A slot is open when it is shown and has no card yet. If only one slot is open, the card goes
    /// there whatever its value; if both are open, face cards go high and every other card goes
    /// low. If neither is open, nothing changes.
    /// </summary>
    private void UpdateConstraintUIs(Card chosenCard)
    {
        if (!m_displayHighAndLowConstraints)
        {
            return;
        }
        
        bool activeHigh = m_highConstraintUI.isActiveAndEnabled && !m_highConstraintUI.HasAssignedCard;
        bool activeLow = m_lowConstraintUI.isActiveAndEnabled && !m_lowConstraintUI.HasAssignedCard;

        if (!activeHigh && !activeLow)
        {
            return;
        }
        if (!activeHigh)
        {
            m_lowConstraintUI.UpdateCardUI(chosenCard, false, limboVersion);
            return;
        }
        if (!activeLow)
        {
            m_highConstraintUI.UpdateCardUI(chosenCard, false, limboVersion);
            return;
        }

        var highConstraint = new CardConstraint(CardValue.Face, Suit.All);
        if (highConstraint.IsSatisfiedByCard(chosenCard))
        {
            m_highConstraintUI.UpdateCardUI(chosenCard, false, limboVersion);
        }
        else
        {
            m_lowConstraintUI.UpdateCardUI(chosenCard, false, limboVersion);
        }
    }

    /// <summary>
    /// In the limbo version, the card that would complete the play count ends the run here without
    /// a bend. Example: with 2 to play, the first card is bent; at the second, 1+1 &gt;= 2, so the
    /// component is disabled.
    /// </summary>
    private void SetupBendCard()
    {
        if (LimboVersion && m_cardsPlayedCount + 1 >= m_cardsToPlayCount)
        {
            enabled = false;
            return;
        }
        
        m_partOne.SetActive(false);
        m_partTwo.SetActive(true);

        StartCoroutine(BendCard());
    }

    /// <summary>
    /// The d-pad flags become a unit direction: east wins over west and north over south.
    /// Directions over 0.15 in length move the target. The hand eases toward the target with a
    /// sensitivity that depends on the device.
    /// </summary>
    private void Update()
    {
        if(m_allowInput)
        {
            m_dpadMovement = new Vector2(m_dpadEastButtonPress ? 1 : m_dpadWestButtonPress ? -1 : 0,
                                                      m_dpadNorthButtonPress ? 1 : m_dpadSouthButtonPress ? -1 : 0);
            if(m_dpadMovement.magnitude > 0.15f)
                Deal(m_dpadMovement);

            m_hand.position = m_controllerDeviceInput 
                ? Util.DampenTo(m_hand.position, m_targetHandPosition, m_bendCardSettings.m_joystickSensitivity)
                : Util.DampenTo(m_hand.position, m_targetHandPosition, m_bendCardSettings.m_handSmoothingRate);
        }
        
        // The shadow follows the hand's x every frame, even while input is off, so it keeps up
        // with tweened moves such as the return home.
        m_handShadow.DOMoveX(m_hand.position.x, 0.01f);
    }

    /// <summary>
    /// Places the target at the start position plus the direction scaled by the soft boundary
    /// range, then clamps x and y to the axis boundaries. Example: start (0,0), range 3, direction
    /// (0,-1) gives (0,-3), which is then raised to the lower y boundary if it lies below it.
    /// </summary>
    private void Deal(Vector2 position)
    {
        if (!m_allowInput) return;

        var targetPos = m_bendCardSettings.m_startHandPosition + m_bendCardSettings.m_tableSoftBoundaryRange * new Vector3(position.x,position.y);
        if (targetPos.x < m_bendCardSettings.m_leftXAxisBoundary)
            targetPos.x = m_bendCardSettings.m_leftXAxisBoundary;
        else if (targetPos.x > m_bendCardSettings.m_rightXAxisBoundary)
            targetPos.x = m_bendCardSettings.m_rightXAxisBoundary;
        if (targetPos.y < m_bendCardSettings.m_lowerYAxisBoundary)
            targetPos.y = m_bendCardSettings.m_lowerYAxisBoundary;
        if (targetPos.y > m_bendCardSettings.m_upperYAxisBoundary)
            targetPos.y = m_bendCardSettings.m_upperYAxisBoundary;

        m_targetHandPosition = targetPos;
    }

    /// <summary>
    /// A drag starts only while input is allowed, only once per bend, and only when the press lands
    /// on the hand collider. The collider stays off until BendCard's next round turns it on again.
    /// </summary>
    private void OnBeginDrag(Vector2 position)
    {
        if (!m_allowInput || m_hadBegunDragging) return;

        var worldPosition = Camera.main.ScreenToWorldPoint(position);
        var hit = m_handCollider.OverlapPoint(worldPosition);
        if (!hit) return;

        m_handInteraction.Deactivate();
        m_hadBegunDragging = true;
        m_handCollider.enabled = false;
    }

    /// <summary>
    /// The hand target follows the pointer's world offset from the boundary centre with z dropped.
    /// The offset length is divided by the range and remapped through the curve, then used along
    /// the offset direction. Example: range 2 and a pointer 1 unit away give curve(0.5) × 2 along
    /// that direction, which is then clamped like Deal.
    /// </summary>
    private void OnDrag(Vector2 position)
    {
        if (!m_allowInput || !m_hadBegunDragging) return;

        var worldPosition = Camera.main.ScreenToWorldPoint(position);
        var position2D = m_boundaryCenter.position;

        var screenOrigin = worldPosition - position2D;
        screenOrigin = screenOrigin.NewZ(0);
        var diff = screenOrigin.magnitude / m_bendCardSettings.m_tableSoftBoundaryRange;
        var diff2 = m_bendCardSettings.m_pointerToHandCurve.Evaluate(diff);

        var targetPos = m_bendCardSettings.m_startHandPosition + m_bendCardSettings.m_tableSoftBoundaryRange * diff2 * screenOrigin.normalized;
        if (targetPos.x < m_bendCardSettings.m_leftXAxisBoundary)
            targetPos.x = m_bendCardSettings.m_leftXAxisBoundary;
        else if (targetPos.x > m_bendCardSettings.m_rightXAxisBoundary)
            targetPos.x = m_bendCardSettings.m_rightXAxisBoundary;
        if (targetPos.y < m_bendCardSettings.m_lowerYAxisBoundary)
            targetPos.y = m_bendCardSettings.m_lowerYAxisBoundary;
        if (targetPos.y > m_bendCardSettings.m_upperYAxisBoundary)
            targetPos.y = m_bendCardSettings.m_upperYAxisBoundary;

        m_targetHandPosition = targetPos;
    }

    /// <summary>
    /// Ends the bend loop only if a drag had begun, so a release elsewhere is ignored.
    /// </summary>
    private void OnEndDrag()
    {
        if (!m_hadBegunDragging) return;

        m_allowInput = false;
        m_hadBegunDragging = false;
        m_endCardSequence = true;
    }

    /// <summary>
    /// Resets the bend card and the bone, plays the entry animation and then the looping bend
    /// animation, and runs the interactive loop until release or validate. It then turns the bone
    /// angle into a BendState, plays the outcome, scores it, and decides whether to deal again.
    /// </summary>
    private IEnumerator BendCard()
    {
        m_objectiveText.value = "scroll";
        m_sideHandSkeleton.Initialize(true);
        m_bendCardSkeleton.Skeleton.SetSkin(m_bendCardSkeleton.Skeleton.Data.FindSkin(m_bendCardSettings.m_emptyCardSkin));
        m_bendCardSkeleton.AnimationState.AddEmptyAnimation(0,0,0);
        m_bendCardSkeleton.Skeleton.SetSlotsToSetupPose();
        m_bendCardSkeleton.AnimationState.Apply(m_bendCardSkeleton.Skeleton);

        var cardBone = m_sideHandSkeleton.Skeleton.FindBone(m_bendCardSettings.m_bendBoneName);
        // A missing bone is only logged here; the loop's own null check keeps it from being
        // rotated.
        if (cardBone == null)
            Debug.Log("Card bone to bend card was not found!");
        
        if(cardBone != null)
            cardBone.Rotation = 0;
        
        
        var handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_bendEntryAnim, false);
        m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_bendEntryShadowAnim, false);
        
        yield return new WaitForSpineAnimationComplete(handTrack);

        handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_bendAnim, true);
        m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_bendShadowAnim, true);
        yield return m_bendCardSettings.techPhaseController.CompletedPhase("start-bending");
        
        // Hand interaction
        if (!m_controllerDeviceInput)
        {
            m_handInteraction.Activate(InteractionType.Pressed);
        }
        // Drag the card towards each corner
        m_allowInput = true;
        m_handCollider.enabled = true;
        m_endCardSequence = false;
        // Previous frame's hand position; the bend direction is chosen from it when the trigger
        // line is crossed.
        var lastHandPosiion = Vector3.zero;
        // The bend starts once the hand's world y drops to this line or below.
        var bendTriggerPoint = -1f;
        var bending = false;
        var forwardBend = false;
        // Degrees per unit below the trigger line, so the lower boundary gives exactly 90 degrees.
        // Example: lower boundary -4 gives 90/3 = 30, so a hand at y -2.5 rotates the bone 45
        // degrees.
        var bendStep = 90f / Mathf.Abs(m_bendCardSettings.m_lowerYAxisBoundary - bendTriggerPoint);
        
        // Timing covers only the interactive bend and stops right after the angle is classified.
        suspicionSystem.StartTiming();
        preventRightButtonDisplayVar.value = !m_controllerDeviceInput;

        while (true)
        {
            // Checked first, so a release ends the loop before that frame's position is applied to
            // the bone.
            if (m_endCardSequence) break;

            if (m_controllerDeviceInput && m_validateButtonPressed)
            {
                m_objectiveText.value = "";
                m_allowInput = false;
                m_endCardSequence = true;
            }
            
            if (m_hand.position.y <= bendTriggerPoint && !bending)
            {
                m_objectiveText.value = "";
                bending = true;
                m_bendVoice = m_bendCardSettings.m_bendDragSfx.Ref()?.Play() ?? 0;

                // The direction of travel at the crossing decides the bend: moving right or not at
                // all means forward, moving left means backward. The choice holds until the hand
                // rises back over the line.
                if (lastHandPosiion.x <= m_hand.position.x)
                {
                    if (m_showLabels)
                    {
                        m_highValidate.SetActive(false);
                        m_lowValidate.SetActive(true);
                    }

                    forwardBend = true;
                }
                else
                {
                    if (m_showLabels)
                    {
                        m_highValidate.SetActive(true);
                        m_lowValidate.SetActive(false);
                    }

                    forwardBend = false;
                }
            }
            else if (m_hand.position.y > bendTriggerPoint & bending)
            {
                m_objectiveText.value = "";
                m_highValidate.GetComponent<LabelUI>()?.Deactivate();
                m_highControllerValidate.GetComponent<LabelUI>()?.Deactivate();
                m_lowValidate.GetComponent<LabelUI>()?.Deactivate();
                m_lowControllerValidate.GetComponent<LabelUI>()?.Deactivate();
                
                bending = false;
                cardBone.Rotation = 0;

                AudioManager.Sfx?.Stop(m_bendVoice, 0.2f);
            }

            if (bending)
            {
                var yDist = bendStep * Mathf.Abs(m_hand.position.y - bendTriggerPoint);
                if (cardBone != null)
                {
                    // Forward bends rotate the bone negatively and backward bends positively; the
                    // classification below relies on this sign.
                    cardBone.Rotation = forwardBend ? -yDist : yDist;
                }   
            }
            
            lastHandPosiion = m_hand.position;
            yield return null;
        }
        
        preventRightButtonDisplayVar.value = true;
        AudioManager.Sfx?.Stop(m_bendVoice, 0.2f);

        // Forward thresholds are -67.5, -45 and -22.5 degrees; backward thresholds are the same
        // values positive. Example: a forward angle of -50 is at most -45 but above -67.5, so
        // ForwardMedium. If no bend was active at release, the result is Flat.
        if(bending)
        {
            var angle = cardBone.Rotation;
            if (forwardBend)
            {
                if (angle <= -90f * 0.75f)
                {
                    m_bendState = BendState.ForwardBig;
                }
                else if (angle <= -90f * 0.5f)
                {
                    m_bendState = BendState.ForwardMedium;
                }

                else if (angle <= -90f * 0.25f)
                {
                    m_bendState = BendState.ForwardSmall;
                }
                else
                {
                    m_bendState = BendState.Flat;
                }
            }
            else
            {
                if (angle >= 90f * 0.75f)
                {
                    m_bendState = BendState.BackwardBig;
                }
                else if (angle >= 90f * 0.5f)
                {
                    m_bendState = BendState.BackwardMedium;
                }
                else if (angle >= 90f * 0.25f)
                {
                    m_bendState = BendState.BackwardSmall;
                }
                else
                {
                    m_bendState = BendState.Flat;
                }
            }
        }
        else
        {
            m_bendState = BendState.Flat;
        }
        
        suspicionSystem.StopTiming();
        
        // The bend card gets a fresh skin with the card layout, and its blank attachment shows the
        // selected card's face.
        m_bendCardSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));      
        m_bendCardSkeleton.Skeleton.Skin.AddAttachments(m_bendCardSkeleton.Skeleton.Data.FindSkin(m_bendCardSettings.m_cardSkin));
        m_bendCardSkeleton.Skeleton.SetSlotsToSetupPose();
        var bendCardAttachment = m_bendCardSkeleton.Skeleton.Skin.GetAttachment("Common/cardblank", "Common/cardblank", m_bendCardSkeleton.Skeleton);
        
        var atlasRegion = LimboVersion ? (AtlasRegion)CardAtlasRegions.instance.GetSkullCard(m_selectedCard) : CardAtlasRegions.instance[m_selectedCard];
        bendCardAttachment.SetRegion(atlasRegion);
        
        // Each non-flat state marks the card's bend direction, drops the side hand, and plays the
        // card animation for that size. handTrack is kept so the drop can be awaited below.
        switch (m_bendState)
        {
            case BendState.ForwardBig:
                m_selectedCard.BendForwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropShadowAnim, false);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardHighAnim, false);
                break;
            case BendState.ForwardMedium:
                m_selectedCard.BendForwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropShadowAnim, false);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardMediumAnim, false);
                break;
            case BendState.ForwardSmall:
                m_selectedCard.BendForwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropShadowAnim, false);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardLowAnim, false);
                break;
            case BendState.BackwardBig:
                m_selectedCard.BendBackwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropShadowAnim, false);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardHighAnim, false);
                break;
            case BendState.BackwardMedium:
                m_selectedCard.BendBackwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropShadowAnim, false);


                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardMediumAnim, false);
                break;
            case BendState.BackwardSmall:
                m_selectedCard.BendBackwards();
                // Drop hand first
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardDropShadowAnim, false);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_backwardLowAnim, false);
                break;
            
            // Flat: the hand tweens home, and the card fall animation is awaited here before the
            // flat pose, so no hand wait follows below.
            default:
                // flat case hand returns home
                m_hand.DOMove(m_bendCardSettings.m_startHandPosition, 0.6f);
                handTrack = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropAnim, false);
                m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_forwardDropShadowAnim, false);

                var cardFlatTrack = m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_cardFallAnim, false);
                yield return new WaitForSpineAnimationComplete(cardFlatTrack);

                m_bendCardSkeleton.AnimationState.SetAnimation(0, m_bendCardSettings.m_cardFlatAnim, false);

                break;
        }
        
        bool showFeedback = !LimboVersion;
        // The technique fails when the card stays flat, when a forward bend is made on a card with
        // the ace or face flag, or when a backward bend is made on a card without the face flag.
        bool failedTechnique = m_bendState == BendState.Flat
                               || (m_selectedCard.value & (CardValue.Ace | CardValue.Face)) > 0 & forwardBend
                               || (m_selectedCard.value & CardValue.Face) == 0 && !forwardBend;
        
        if (showFeedback)
        {
            (failedTechnique ? m_incorrectFeedback : m_correctFeedback).SetActive(true);
        }
        
        // Only non-flat outcomes wait for the hand drop; the flat case has already waited on the
        // card fall.
        if(m_bendState != BendState.Flat)
            yield return new WaitForSpineAnimationComplete(handTrack);

        yield return new WaitForSeconds(0.5f);
        
        m_highValidate.GetComponent<LabelUI>()?.Deactivate();
        m_highControllerValidate.GetComponent<LabelUI>()?.Deactivate();
        m_lowValidate.GetComponent<LabelUI>()?.Deactivate();
        m_lowControllerValidate.GetComponent<LabelUI>()?.Deactivate();
        
        // Counted after every bend, including flat ones; SetupBendCard and the deal-again check
        // below compare against it.
        m_cardsPlayedCount += 1;
        
        // The shared failure flag is only ever raised here, never cleared.
        if (failedTechnique && failedTechniqueVar != null && !failedTechniqueVar.value)
        {
            failedTechniqueVar.value = true;
        }
        
        if (showFeedback)
        {
            yield return new WaitForSeconds(m_bendCardSettings.m_feedbackDisplayTime);
            m_incorrectFeedback.SetActive(false);
            m_correctFeedback.SetActive(false);
        }

        yield return m_bendCardSettings.techPhaseController.CompletedPhase("bending");
        
        // Removes the side-hand handler that SetupHand added, before any new SetupHand adds it
        // again.
        m_sideHandSkeleton.UpdateComplete -= SkinSideSkeletonUpdate;

        // Deals again while plays remain and cards are left. The hand skeleton is reset to the
        // static pose for the new count before SetupHand rebuilds it.
        if (m_cardsPlayedCount < m_cardsToPlayCount && m_cards.Count > 0)
        {
            m_handSkeleton.Initialize(false);
            m_handAnimState.SetAnimation(0, m_bendCardSettings.m_staticAnim[m_cards.Count - 1], true);
            m_handSkeleton.Update(0);
            
            SetupHand(m_cards.Count);
        }
        else
        {
            enabled = false;
        }
    }

   
}
